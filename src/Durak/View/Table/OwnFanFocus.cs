/*
 * Tracks, for each card of the player's own fan, a focus amount between 0 and 1 that eases towards
 * 1 for the focused card and towards 0 for the rest. Ease must run each frame. PoseOf, ScaleOf and
 * Paint then read the same amounts to lift, enlarge and shade a card, and to turn its neighbours
 * aside by an angle passed to DurakCardLayout.HeldCard. Reset must be called whenever the card
 * count changes, because every lookup indexes the per-card lists directly.
 */
using System;
using System.Collections.Generic;
using Platform.View.Cards;
using UnityEngine;

namespace Durak.View.Table
{
    /// <summary>
    /// Фокус в веере своих карт: карта в фокусе плавно выдвигается из веера, увеличивается
    /// и подсвечивается, а соседи расступаются, чтобы её было видно.
    /// </summary>
    [Serializable]
    public sealed class OwnFanFocus
    {
        /// <summary>
        /// With this as the focus, Ease takes every amount to 0.
        /// </summary>
        public const int None = -1;

        /// <summary>Ниже этого амплитуда считается уложившейся — анимация гаснет и точная поза цела.</summary>
        private const float Settled = 0.002f;

        [Tooltip("Насколько карта в фокусе выдвигается вверх из веера, в метрах.")]
        [SerializeField, Min(0f)] private float _lift = 0.035f;

        [Tooltip("Насколько карта в фокусе больше остальных: 0,05 — на 5 %.")]
        [SerializeField, Min(0f)] private float _grow = 0.05f;

        [Tooltip("Наименьший угол до соседей карты в фокусе, в градусах: меньше — соседи расступаются, "
               + "чтобы достоинство и масть читались.")]
        [SerializeField, Min(0f)] private float _openDegrees = 14f;

        [Tooltip("Какую долю расступания проходят соседи слева: открывают карту в фокусе соседи справа, они "
               + "лежат поверх.")]
        [SerializeField, Range(0f, 1f)] private float _leftShare = 0.5f;

        [Tooltip("Скорость фокуса: доля оставшегося пути за секунду, по экспоненте.")]
        [SerializeField, Min(1f)] private float _speed = 14f;

        [Tooltip("Насколько светлее карта в фокусе: доля собственного свечения лица.")]
        [SerializeField, Min(0f)] private float _glow = 0.12f;

        [Tooltip("Толщина обводки карты в фокусе, в метрах меша карты; цвет — в материале карты.")]
        [SerializeField, Min(0f)] private float _outline = 0.0022f;

        /// <summary>
        /// One entry per card, kept parallel to _playable and sized only by Reset.
        /// </summary>
        private readonly List<float> _amounts = new List<float>();
        private readonly List<bool>  _playable = new List<bool>();
        private int _focused = None;

        public int Focused => _focused;
        public int Count   => _amounts.Count;

        /// <summary>Сбросить фокус под новое число карт: все карты без фокуса и доступны для хода.</summary>
        public void Reset(int count)
        {
            _focused = None;
            _amounts.Clear();
            _playable.Clear();
            for (int a = 0; a < count; a++)
            {
                _amounts.Add(0f);
                _playable.Add(true);
            }
        }

        /// <summary>
        /// The index is not checked; an index that matches no card leaves every amount easing to 0.
        /// </summary>
        public void Focus(int card) => _focused = card;
        public bool IsPlayable(int card)              => _playable[card];
        public void SetPlayable(int card, bool playable) => _playable[card] = playable;

        public void Ease(float deltaTime)
        {
            // Smoothing that does not depend on frame rate: at speed 14 and 1/60 s the factor is
            // about 0.21, so roughly a fifth of the remaining distance is covered each frame.
            float factor = 1f - Mathf.Exp(-_speed * deltaTime);
            for (int a = 0; a < _amounts.Count; a++)
            {
                float target  = a == _focused ? 1f : 0f;
                float current = Mathf.Lerp(_amounts[a], target, factor);
                // Snapping within Settled cuts off the long tail of the curve, so a settled card's
                // pose equals the exact focused or unfocused pose.
                _amounts[a] = Mathf.Abs(current - target) < Settled ? target : current;
            }
        }

        /// <summary>Поза карты в веере с учётом фокуса.</summary>
        public Pose PoseOf(int card, float cardLength, FanSpread spread)
        {
            float     shift = ShiftDegrees(card, spread);
            Pose      pose  = DurakCardLayout.HeldCard(card, _amounts.Count, cardLength, spread, shift);
            // The lift runs along the card's own forward axis and scales with its amount: 0.035 m
            // at full focus, half that midway.
            Vector3   lift  = pose.rotation * Vector3.forward * (_lift * _amounts[card]);
            return new Pose(pose.position + lift, pose.rotation);
        }

        /// <summary>Множитель размера карты фокуса.</summary>
        public float ScaleOf(int card) => 1f + _grow * _amounts[card];

        /// <summary>Свечение лица и обводка карты по степени её фокуса.</summary>
        public void Paint(int card, CardView view)
        {
            float amount = _amounts[card];
            // With the defaults, an amount of 0.5 passes a glow of 0.06 and an outline of 0.0011.
            view.SetShade(1f, _glow * amount, _outline * amount);
        }

        private float ShiftDegrees(int card, FanSpread spread)
        {
            // Neighbours move only when the fan's own step is below _openDegrees: with a step of 8
            // and 14 degrees to open, room is 6.
            float room = Mathf.Max(0f, _openDegrees - spread.StepFor(_amounts.Count));
            if (room <= 0f) return 0f;

            float left = 0f, right = 0f;
            for (int a = 0; a < _amounts.Count; a++)
            {
                if (a < card) left += _amounts[a];
                else if (a > card) right += _amounts[a];
            }
            // With room 6 and a share of 0.5, a card right of a fully focused card gets +6 and a
            // card left of it gets −3; the card's own amount counts on neither side.
            return room * (left - _leftShare * right);
        }
    }
}
