/*
 * Caches one caption per seat and draws it above that seat each GUI pass. Rebuild recomputes every
 * caption whenever the layout, client state or seating raises its event, so OnGUI only reads the
 * cached strings and does not rebuild them every frame. Describe and RoleOf put together the name,
 * hand size and current role. The GUI style is built lazily on the first draw, since GUI.skin can
 * only be read inside OnGUI.
 */
namespace Durak.View.Table
{
    using Durak.Core.Client;
    using Durak.Core.Game;
    using Platform.Core.Seats;
    using UnityEngine;

    /// <summary>
    /// Таблички над занятыми местами: кто сидит, сколько карт у него на руках и что с ним
    /// происходит прямо сейчас — ходит, отбивается, берёт, вышел.
    /// </summary>
    [RequireComponent(typeof(DurakTableView))]
    public sealed class DurakSeatLabels : MonoBehaviour
    {
        private const float LabelWidth = 180f;
        private const float LabelHeight = 44f;

        [Tooltip("Высота табличек над полом, в метрах.")]
        [SerializeField, Min(0.5f)] private float _height = 1.55f;

        /// <summary>
        /// Fixed at six entries: seats numbered six or higher never get a caption, however large
        /// SeatCount is.
        /// </summary>
        private readonly string[] _labels = new string[6];

        private DurakTableView? _table = null;
        private ITableSeating? _seating = null;
        private IDurakTableSource? _source = null;
        private GUIStyle? _style = null;

        private void Awake()
        {
            _table = GetComponent<DurakTableView>();
            _seating = GetComponent<ITableSeating>();
            _source = GetComponent<IDurakTableSource>();
        }

        private void OnEnable()
        {
            _table!.LayoutChanged += Rebuild;
            _source!.ClientStateChanged += Rebuild;
            _seating!.SeatsChanged += Rebuild;
            // Changes missed while disabled are caught up at once.
            Rebuild();
        }

        private void OnDisable()
        {
            _table!.LayoutChanged -= Rebuild;
            _source!.ClientStateChanged -= Rebuild;
            _seating!.SeatsChanged -= Rebuild;
        }

        /// <summary>
        /// Шрифт табличек: во встроенном нет кириллицы.
        /// </summary>
        [Tooltip("Шрифт табличек: во встроенном нет кириллицы.")]
        [SerializeField] private Font? _font = null;

        private void OnGUI()
        {
            // Camera.main is null when no camera is tagged MainCamera, and then nothing is drawn.
            var view = Camera.main;
            if (_source!.ClientState == null || view == null)
            {
                return;
            }

            ApplyStyle();
            // Bounded by both counts, so a layout with more seats than the array cannot index past
            // it.
            for (var seat = 0; seat < _table!.SeatCount && seat < _labels.Length; seat++)
            {
                DrawLabel(view, seat);
            }
        }

        private void DrawLabel(Camera view, int seat)
        {
            var anchor = _table!.SeatPoint(seat, _table.ChairRadius) + Vector3.up * _height;
            // The z of the result is depth along the camera's view, so a non-positive value means
            // the point is behind the camera.
            var screen = view.WorldToScreenPoint(anchor);
            if (screen.z <= 0f || string.IsNullOrEmpty(_labels[seat])) // за камерой или пусто
            {
                return;
            }

            // Screen points count y up from the bottom, but GUI rects count down from the top. For
            // example, at a height of 1080 with screen.y 800, the top edge is 1080 − 800 − 22 =
            // 258.
            GUI.Label(
                new Rect(
                    screen.x - LabelWidth * 0.5f,
                    Screen.height - screen.y - LabelHeight * 0.5f,
                    LabelWidth,
                    LabelHeight),
                _labels[seat],
                _style!);
        }

        private void Rebuild()
        {
            var state = _source!.ClientState;
            for (var i = 0; i < _labels.Length; i++)
            {
                // Seats past SeatCount are blanked, so captions from an earlier, larger layout are
                // not drawn.
                _labels[i] = state != null && i < _table!.SeatCount
                    ? Describe(state, i)
                    : string.Empty;
            }
        }

        /// <summary>
        /// Кто сидит за местом (<see cref="DurakSeatNames.Who"/>), сколько у него карт и какая
        /// у него роль; пустая строка — за местом никого нет.
        /// </summary>
        private string Describe(DurakClientState state, int seat)
        {
            if (!DurakSeatNames.IsAtTable(_seating!, state, seat))
            {
                return string.Empty;
            }

            var who = DurakSeatNames.Who(_seating!, seat);
            var you = seat == _table!.Viewer ? " (вы)" : string.Empty;
            // Rich text is on in the style, so the bold tag renders. An example result is
            // "<b>игрок (вы)</b>\nкарт: 5 · ходит".
            return $"<b>{who}{you}</b>\nкарт: {state.HandCount(seat)}{RoleOf(state, seat)}";
        }

        private static string RoleOf(DurakClientState state, int seat)
        {
            // Being out is checked first, so it wins over any role the seat still holds.
            for (var i = 0; i < state.OutSeats.Count; i++)
            {
                if (state.OutSeats[i] == seat)
                {
                    return " · вышел";
                }
            }

            // The defender is checked before the attacker, so a seat matching both shows the
            // defence role.
            if (seat == state.Defender)
            {
                return state.DefenderTook ? " · берёт" : " · отбивается";
            }

            return seat == state.Attacker ? " · ходит" : string.Empty;
        }

        private void ApplyStyle()
        {
            // The style is built once, so a font assigned after the first draw is not picked up.
            if (_style != null)
            {
                return;
            }

            if (_font == null)
            {
                Debug.LogError(
                    $"{nameof(DurakSeatLabels)}: шрифт не задан, кириллица в браузере не покажется.",
                    this);
            }

            _style = new GUIStyle(GUI.skin.box)
            {
                font = _font,
                richText = true,
                alignment = TextAnchor.MiddleCenter,
                fontSize = 14
            };
        }
    }
}
