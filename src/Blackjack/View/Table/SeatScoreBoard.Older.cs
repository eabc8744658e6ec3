/*
 * Keeps a score label above every seat and the dealer. Round events come from the
 * IRoundPresentation on the same object. Each one is applied to a private ClientTableState, and
 * then every label's text is rebuilt from that state; a seating change from ITableSeating rebuilds
 * them too. Labels are TextMesh objects, created under the seat or dealer anchor when first needed
 * and rewritten only when their text changes.
 */
using System.Collections.Generic;
using Blackjack.Core.Hands;
using Blackjack.Core.Round;
using Platform.Core.Seats;
using UnityEngine;

namespace Blackjack.View.Table
{
    /// <summary>
    /// Суммы очков у мест и у дилера. Стол — общий: видят все места и зритель.
    /// Читает события из той же очереди показа, что и <see cref="TableCardPresenter"/>,
    /// поэтому суммы меняются вместе с картами на столе, а не раньше них.
    /// </summary>
    [RequireComponent(typeof(TableView))]
    public sealed class SeatScoreBoard : MonoBehaviour
    {
        /// <summary>
        /// Key for the dealer's label in _labels and _shown. Seat keys run from 0 to SeatCount - 1,
        /// so -1 cannot collide with a seat.
        /// </summary>
        private const int DealerSeatIndex = -1;

        [Tooltip("Шрифт надписи; без него в браузере пропадут все символы кроме ASCII.")]
        [SerializeField] private Font _font;

        [Tooltip("Где висит надпись относительно якоря: вверх и назад, за затылок сидящего.")]
        [SerializeField] private Vector3 _offset = new Vector3(0f, 0.75f, -0.75f);

        [Tooltip("Размер символа в мире.")]
        [SerializeField] private float _characterSize = 0.02f;

        [SerializeField] private Color _color = new Color(1f, 0.95f, 0.6f);

        /// <summary>
        /// Fed only by events that have passed through the presentation queue, so its totals
        /// describe the cards already on the table.
        /// </summary>
        private readonly ClientTableState _state = new ClientTableState();
        private readonly Dictionary<int, TextMesh> _labels = new Dictionary<int, TextMesh>();
        /// <summary>
        /// Last text written to each label, so SetText can skip a TextMesh update when a refresh
        /// produces the same string.
        /// </summary>
        private readonly Dictionary<int, string> _shown = new Dictionary<int, string>();
        private readonly List<int> _totals = new List<int>(4);
        private TableView _table;
        private IRoundPresentation _presentation;
        private ITableSeating _seating;
        private Camera _camera;

        private void Awake()
        {
            _table = GetComponent<TableView>();
            _presentation = GetComponent<IRoundPresentation>();
            _seating = GetComponent<ITableSeating>();

            // Without the queue, Apply is never subscribed and the state stays empty, so labels
            // show at most occupant names.
            if (_presentation == null)
            {
                Debug.LogError("SeatScoreBoard: рядом нет очереди показа, суммы обгонят стол.", this);
            }
        }

        private void OnEnable()
        {
            if (_presentation != null)
            {
                _presentation.EventReceived += Apply;
            }

            if (_seating != null)
            {
                _seating.SeatsChanged += RefreshLabels;
            }
        }

        private void OnDisable()
        {
            if (_presentation != null)
            {
                _presentation.EventReceived -= Apply;
            }

            if (_seating != null)
            {
                _seating.SeatsChanged -= RefreshLabels;
            }
        }

        /// <summary>
        /// Copying the camera's rotation turns every label to face the viewer, so the text reads
        /// correctly from any seat. Camera.main is looked up again each frame until one exists.
        /// LateUpdate runs after camera moves made in Update.
        /// </summary>
        private void LateUpdate()
        {
            if (_camera == null)
            {
                _camera = Camera.main;
            }

            if (_camera == null)
            {
                return;
            }

            foreach (KeyValuePair<int, TextMesh> pair in _labels)
            {
                pair.Value.transform.rotation = _camera.transform.rotation;
            }
        }

        private void Apply(RoundEvent roundEvent)
        {
            _state.Apply(roundEvent);
            RefreshLabels();
        }

        private void RefreshLabels()
        {
            // Rebuilds every seat and the dealer on each call. SetText drops unchanged strings, so
            // only labels whose text differs are touched.
            for (int seatIndex = 0; seatIndex < _table.SeatCount; seatIndex++)
            {
                SetText(seatIndex, DescribeSeat(seatIndex));
            }

            SetText(DealerSeatIndex, DescribeDealer());
        }

        private string DescribeSeat(int seatIndex)
        {
            _totals.Clear();

            // Hands are read in index order and empty ones are skipped. A seat with split hands of
            // 18 and 20 shows "18 / 20", and a seat with no cards gives an empty string.
            for (int handIndex = 0; handIndex < _state.GetHandCount(seatIndex); handIndex++)
            {
                IReadOnlyList<Platform.Cards.Card> cards = _state.GetHandCards(seatIndex, handIndex);

                if (cards.Count > 0)
                {
                    _totals.Add(HandValue.GetBestValue(cards));
                }
            }

            return WithName(seatIndex, Join(_totals));
        }

        private string WithName(int seatIndex, string totals)
        {
            // Name and totals go on separate lines. An empty name leaves just the totals, empty
            // totals leave just the name, and both empty give an empty label.
            string name = _seating == null ? string.Empty : _seating.GetOccupantName(seatIndex);

            if (string.IsNullOrEmpty(name))
            {
                return totals;
            }

            return string.IsNullOrEmpty(totals) ? name : name + "\n" + totals;
        }

        /// <summary>
        /// Пока дилер не раскрыл вторую карту, его сумма была бы заниженной.
        /// Поэтому пишем сумму открытых карт и знак вопроса рядом:
        /// «14+?» честнее, чем молчаливые «14».
        /// </summary>
        private string DescribeDealer()
        {
            if (_state.DealerCards.Count == 0)
            {
                return string.Empty;
            }

            int total = _state.GetVisibleDealerTotal();

            // Any hidden count above zero adds "+?" after the visible total; zero or below prints
            // the total alone.
            return _state.HiddenDealerCards <= 0
                ? total.ToString()
                : total.ToString() + "+?";
        }

        /// <summary>
        /// One total prints as is and several are joined with " / ", so [12, 21] becomes "12 / 21";
        /// an empty list gives an empty string.
        /// </summary>
        private static string Join(List<int> totals)
        {
            if (totals.Count == 0)
            {
                return string.Empty;
            }

            return totals.Count == 1 ? totals[0].ToString() : string.Join(" / ", totals);
        }

        private void SetText(int seatIndex, string text)
        {
            string current;

            if (_shown.TryGetValue(seatIndex, out current) && current == text)
            {
                return;
            }

            TextMesh label = GetLabel(seatIndex);

            // No anchor means no label. Since _shown is not updated, the same text is tried again
            // on the next refresh.
            if (label == null)
            {
                return;
            }

            label.text = text;
            _shown[seatIndex] = text;
        }

        private TextMesh GetLabel(int seatIndex)
        {
            TextMesh label;

            if (_labels.TryGetValue(seatIndex, out label))
            {
                return label;
            }

            // Labels are created on first use. A null anchor is not cached, so a seat that gains
            // an anchor later still gets its label.
            Transform anchor = GetAnchor(seatIndex);

            if (anchor == null)
            {
                return null;
            }

            TextMesh created = CreateLabel(anchor);
            _labels[seatIndex] = created;
            return created;
        }

        private TextMesh CreateLabel(Transform anchor)
        {
            var holder = new GameObject("Score");
            holder.transform.SetParent(anchor, false);
            holder.transform.localPosition = _offset;

            TextMesh label = holder.AddComponent<TextMesh>();
            label.characterSize = _characterSize;
            label.fontSize = 96;
            label.anchor = TextAnchor.MiddleCenter;
            label.alignment = TextAlignment.Center;
            label.color = _color;
            label.font = GetFont();

            // A TextMesh draws with the font's own material, which holds the glyph texture;
            // without it the letters do not render.
            holder.GetComponent<MeshRenderer>().sharedMaterial = label.font.material;
            return label;
        }

        private Font GetFont()
        {
            if (_font != null)
            {
                return _font;
            }

            Debug.LogError(
                "SeatScoreBoard: шрифт не задан, взят встроенный - он умеет только ASCII.",
                this);

            return Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
        }

        private Transform GetAnchor(int seatIndex)
        {
            if (seatIndex == DealerSeatIndex)
            {
                return _table.DealerAnchor;
            }

            if (seatIndex < 0 || seatIndex >= _table.SeatCount)
            {
                return null;
            }

            return _table.GetSeat(seatIndex).transform;
        }
    }
}
