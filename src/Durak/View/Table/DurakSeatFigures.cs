namespace Durak.View.Table
{
    using System.Collections.Generic;
    using Durak.Core.Bouts;
    using Durak.Core.Client;
    using Durak.Core.Game;
    using Platform.Core.Seats;
    using Platform.View.Avatars;
    using UnityEngine;

    /// <summary>
    /// Персонажи за местами стола: ставит их по схеме мест, прячет на незанятых местах и
    /// отдаёт их аватар, взгляд и позу с картами.
    /// </summary>
    [RequireComponent(typeof(DurakTableView))]
    public sealed class DurakSeatFigures : MonoBehaviour
    {
        [Tooltip("Сдвиг корня персонажа от кресла: Y вверх от пола, Z к столу; подобран под сиденье кресла.")]
        [SerializeField] private Vector3 _offsetFromChair = new Vector3(0f, 0.133f, 0.146f);

        [Tooltip("Персонаж места.")]
        [SerializeField] private GameObject? _characterPrefab = null;

        [Tooltip("Что стоит на столе перед местом — бокал; ставится от персонажа места и гаснет вместе с ним. Пусто — ничего.")]
        [SerializeField] private GameObject? _seatProp = null;

        [Tooltip("Где этот предмет относительно корня персонажа места, в метрах: X вправо, Y до столешницы, Z к столу.")]
        [SerializeField] private Vector3 _seatPropOffset = new Vector3(0.22f, 0.64f, 0.394f);

        private DurakTableView? _table = null;
        private ITableSeating? _seating = null;
        private IDurakTableSource? _source = null;
        private Transform? _root = null;
        private readonly List<Transform> _figures = new List<Transform>();
        private readonly List<ISeatAvatar> _avatars = new List<ISeatAvatar>();
        private readonly List<AvatarGaze> _gazes = new List<AvatarGaze>();
        private readonly List<CardHoldPose> _holdPoses = new List<CardHoldPose>();
        private readonly List<SeatReach> _reaches = new List<SeatReach>();
        private int _seatsInLayout = 0;

        /// <summary>
        /// Корень персонажа места или <c>null</c>, если такого места нет.
        /// </summary>
        public Transform? FigureAt(int seat)
        {
            // Out-of-range seats, including negatives, give null instead of throwing, so callers
            // can ask for any seat number.
            return seat < 0 || seat >= _figures.Count ? null : _figures[seat];
        }

        /// <summary>
        /// Сдвиг корня персонажа от его кресла.
        /// </summary>
        public Vector3 OffsetFromChair => _offsetFromChair;

        public ISeatAvatar? AvatarAt(int seat)
        {
            return seat < 0 || seat >= _avatars.Count ? null : _avatars[seat];
        }

        /// <summary>
        /// Взгляд персонажа места или <c>null</c>, если такого места нет.
        /// </summary>
        public AvatarGaze? GazeAt(int seat)
        {
            return seat < 0 || seat >= _gazes.Count ? null : _gazes[seat];
        }

        /// <summary>
        /// Есть ли у места карты на руках — для позы с картами.
        /// </summary>
        public void SetHasCards(int seat, bool hasCards)
        {
            // A figure without CardHoldPose has a null entry here, so it is skipped.
            if (seat >= 0 && seat < _holdPoses.Count && _holdPoses[seat] != null)
            {
                _holdPoses[seat]!.HasCards = hasCards;
            }
        }

        /// <summary>
        /// Где у места сходится веер карт; <c>null</c> — у места нет позы с картами.
        /// </summary>
        public Transform? FanAnchorAt(int seat)
        {
            return seat < 0 || seat >= _holdPoses.Count || _holdPoses[seat] == null
                ? null
                : _holdPoses[seat]!.FanAnchor;
        }

        /// <summary>
        /// Рука места, готовая тянуться к столу; <c>null</c> — такого места или руки нет или персонаж скрыт.
        /// </summary>
        public SeatReach? ReachAt(int seat)
        {
            var reach = seat < 0 || seat >= _reaches.Count ? null : _reaches[seat];
            return reach != null && reach.IsReady ? reach : null;
        }

        /// <summary>
        /// Темп рук всех мест: очередь показа ускоряет их вместе с картами.
        /// </summary>
        public void SetReachSpeed(float speed)
        {
            foreach (var reach in _reaches)
            {
                if (reach != null)
                {
                    reach.Speed = speed;
                }
            }
        }

        private void Awake()
        {
            _table = GetComponent<DurakTableView>();
            _seating = GetComponent<ITableSeating>();
            _source = GetComponent<IDurakTableSource>();

            if (_characterPrefab == null)
            {
                Debug.LogError(
                    $"{nameof(DurakSeatFigures)}: персонаж места не задан — за столом никого не будет.",
                    this);
            }
        }

        private void OnEnable()
        {
            // Subscriptions are made in OnEnable and the matching unsubscriptions in OnDisable, so
            // a disabled component gets no layout or seating events.
            _table!.LayoutChanged += Rebuild;
            _seating!.SeatsChanged += RefreshPresence;
            _source!.ClientStateChanged += RefreshPresence;

            // Rebuilding on enable catches any layout change that happened while the component was
            // disabled.
            Rebuild();
        }

        private void OnDisable()
        {
            _table!.LayoutChanged -= Rebuild;
            _seating!.SeatsChanged -= RefreshPresence;
            _source!.ClientStateChanged -= RefreshPresence;
        }

        private void Rebuild()
        {
            if (_characterPrefab == null)
            {
                return;
            }

            // At most 6 seats are laid out; with 8 seats on the table, seats 6 and 7 get no
            // figure.
            _seatsInLayout = Mathf.Min(_table!.SeatCount, 6);
            // Figures are only ever added, never destroyed, so shrinking the layout leaves the
            // extra figures in place; RefreshPresence hides them.
            EnsureFigures(_seatsInLayout);

            for (var i = 0; i < _seatsInLayout; i++)
            {
                SeatFigure(i, _seatsInLayout);
            }

            RefreshPresence();
        }

        /// <summary>
        /// Персонаж виден только на месте из схемы, за которым кто-то есть.
        /// </summary>
        private void RefreshPresence()
        {
            var state = _source!.ClientState;
            for (var i = 0; i < _figures.Count; i++)
            {
                // Figures beyond the current layout stay hidden even if their seat is taken.
                var shown = i < _seatsInLayout
                    && DurakSeatNames.IsAtTable(_seating!, state, i);

                // SetActive is called only on a real change, to avoid needless activation
                // callbacks.
                if (_figures[i].gameObject.activeSelf != shown)
                {
                    _figures[i].gameObject.SetActive(shown);
                }
            }
        }

        private void SeatFigure(int seat, int seats)
        {
            // Poses are relative to the viewer, so the viewer's seat is placed as the near one.
            var pose = DurakTableLayout.SeatedPose(seat, _table!.Viewer, seats, _table.ChairRadius, _offsetFromChair);
            _figures[seat].SetLocalPositionAndRotation(pose.position, pose.rotation);
            if (_holdPoses[seat] != null)
            {
                // Игрок держит карты веером, остальные — перед собой.
                _holdPoses[seat]!.Mode = seat == _table!.Viewer ? CardHoldMode.View : CardHoldMode.Hold;
            }
        }

        private void ReportMissingParts(int seat)
        {
            // A missing component is reported once, when the figure is created; the null entry
            // stays so the lists keep their seat indices.
            if (_avatars[seat] == null || _gazes[seat] == null || _holdPoses[seat] == null)
            {
                Debug.LogError(
                    $"{nameof(DurakSeatFigures)}: у персонажа места {seat} нет ISeatAvatar, AvatarGaze или CardHoldPose — жестов, взглядов или позы с картами не будет.",
                    _figures[seat]);
            }
        }

        /// <summary>
        /// Предмет ставится дочерним к персонажу места и гаснет вместе с ним.
        /// </summary>
        private void PlaceSeatProp(Transform figure)
        {
            if (_seatProp == null)
            {
                return;
            }

            // Because it is a child of the figure, the prop is hidden and shown together with it.
            var prop = Instantiate(_seatProp, figure);
            prop.transform.SetLocalPositionAndRotation(_seatPropOffset, Quaternion.identity);
        }

        private void EnsureFigures(int count)
        {
            if (_root == null)
            {
                _root = new GameObject("Figures").transform;
                _root.SetParent(transform, false);
            }

            // The five lists grow together, so index i in each always belongs to figure i.
            while (_figures.Count < count)
            {
                var figure = Instantiate(_characterPrefab, _root);
                // Figures are numbered by their index, which is also their seat.
                figure!.transform.name = $"Figure {_figures.Count}";
                PlaceSeatProp(figure.transform);
                _figures.Add(figure.transform);
                _avatars.Add(figure.GetComponent<ISeatAvatar>());
                _gazes.Add(figure.GetComponent<AvatarGaze>());
                _holdPoses.Add(figure.GetComponent<CardHoldPose>());
                _reaches.Add(figure.GetComponent<SeatReach>());
                ReportMissingParts(_figures.Count - 1);
            }
        }
    }
}
