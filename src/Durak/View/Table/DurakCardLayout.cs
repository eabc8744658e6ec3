/*
 * Computes table-space poses for every card position: attack and defence cards in rows of pairs,
 * the face-down deck with the trump beneath it, the discard pile, and cards fanned in a hand.
 * Heights rise in small steps above the cloth so stacked cards never share a plane. The two fan
 * presets are meant for HeldCard.
 */
using UnityEngine;

namespace Durak.View.Table
{
    /// <summary>
    /// Где лежит карта на сукне. Чистая математика, без UnityEngine.Object.
    /// Координаты — в системе стола: центр стола — начало, стол на высоте tableHeight.
    /// </summary>
    public static class DurakCardLayout
    {
        /// <summary>Ширина карты, в метрах.</summary>
        public const float CardWidth = 0.126f;

        /// <summary>Длина карты, в метрах.</summary>
        public const float CardLength = 0.18f;

        /// <summary>Пар в одном ряду на столе.</summary>
        public const int PairsPerRow = 3;

        /// <summary>Насколько колода и отбой отстоят от центра стола, в метрах.</summary>
        public const float PileOffset = 0.45f;

        /// <summary>Насколько карта в руке уходит в хват, в метрах.</summary>
        public const float HeldGrip = 0.015f;

        // Шаг по высоте между картами, лежащими одна на другой.
        private const float Layer = 0.002f;
        // Шаг между картами в руке.
        private const float HeldLayer = 0.001f;

        private const float PairColumn = 0.16f;
        private const float PairRow = 0.25f;

        /// <summary>Рубашкой вверх.</summary>
        private static readonly Quaternion FaceDown = Quaternion.Euler(0f, 0f, 180f);

        /// <summary>Веер соперника.</summary>
        public static readonly FanSpread OpponentFan = new FanSpread(8f, 60f, 0f, 0f, 0f);

        /// <summary>Свой веер.</summary>
        public static readonly FanSpread OwnFan = new FanSpread(14f, 110f, 15f, 0.04f, 0.018f);

        // Пары — рядами по PairsPerRow; при нескольких рядах они сдвинуты
        // так, чтобы стол был занят поровну спереди и сзади.
        public static Pose PairAttack(int pair, int pairCount, float tableHeight)
        {
            // For pairCount 4, pair 0 is in row 0 of three columns, so across is -0.16 and along
            // is +0.125. Pair 3 is alone in row 1, so across is 0 and along is -0.125. With three
            // pairs or fewer, the single row sits at along 0.
            var row = pair / PairsPerRow;
            var columns = Mathf.Min(PairsPerRow, pairCount - row * PairsPerRow);
            var across = (pair % PairsPerRow - (columns - 1) / 2f) * PairColumn;
            var along = (pairCount > PairsPerRow ? PairRow / 2f : 0f) - row * PairRow;

            return new Pose(new Vector3(across, tableHeight + Layer, along), Quaternion.identity);
        }

        /// <summary>Закрывает свою атакующую карту: чуть сдвинута и развёрнута.</summary>
        public static Pose PairDefense(int pair, int pairCount, float tableHeight)
        {
            var beat = PairAttack(pair, pairCount, tableHeight).position;
            // The defence card lies one layer above its attack card, shifted 2.5 cm across and 3.5
            // cm back and turned 12 degrees, so both cards stay visible.
            return new Pose(beat + new Vector3(0.025f, Layer, -0.035f), Quaternion.Euler(0f, 12f, 0f));
        }

        /// <summary>Карта колоды на заданном слое.</summary>
        public static Pose DeckCard(int layer, float tableHeight) =>
            new Pose(new Vector3(PileOffset, tableHeight + Layer * (layer + 2), 0f), FaceDown);

        /// <summary>Козырь — под колодой, поперёк неё.</summary>
        public static Pose TrumpCard(float tableHeight) =>
            new Pose(new Vector3(PileOffset - 0.06f, tableHeight + Layer, 0f),
                Quaternion.Euler(0f, 90f, 0f));

        /// <summary>Карта отбоя на заданном слое, чуть развёрнута.</summary>
        public static Pose DiscardCard(int layer, float tableHeight)
        {
            // The yaw cycles within -15 to 14 degrees: layer 0 gives -15, layer 1 gives -8, and
            // layer 2 gives -1.
            var yaw = (layer * 37) % 30 - 15f;

            return new Pose(new Vector3(-PileOffset, tableHeight + Layer * (layer + 1), 0f),
                Quaternion.Euler(0f, yaw, 0f) * FaceDown);
        }

        // Карта в руке — в веере вокруг точки ниже хвата.
        public static Pose HeldCard(int index, int count, float cardLength, FanSpread spread) =>
            HeldCard(index, count, cardLength, spread, 0f);

        /// <summary>
        /// Карта в веере со сдвигом всего веера на shiftDegrees градусов.
        /// </summary>
        public static Pose HeldCard(int index, int count, float cardLength, FanSpread spread, float shiftDegrees)
        {
            var step = spread.StepFor(count);
            // Cards are centred on the fan. With five cards, index 0 sits two steps before the
            // tilt and index 4 two steps after it.
            var angle = spread.Tilt + (index - (count - 1) / 2f) * step + shiftDegrees;
            var radius = spread.PivotDropFor(step, cardLength - HeldGrip);
            var direction = Quaternion.AngleAxis(angle, Vector3.forward) * Vector3.up;
            // Each card starts from a pivot one radius below the origin and reaches outward along
            // its direction. An upright card's centre lands at half a length minus HeldGrip above
            // the origin, so its lower end sits HeldGrip below the origin, in the grip. Each later
            // index moves HeldLayer forward so overlapping cards keep their order.
            var position = Vector3.down * radius
                         + direction * (radius + cardLength / 2f - HeldGrip)
                         + Vector3.forward * (HeldLayer * index);

            // The card's forward axis points along the fan direction, with its up hint toward +z.
            return new Pose(position, Quaternion.LookRotation(direction, Vector3.forward));
        }
    }
}
