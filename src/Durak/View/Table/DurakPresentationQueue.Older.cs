namespace Durak.View.Table
{
    using Durak.Core.Client;
    using Durak.Core.Game;
    using System;

    /// <summary>
    /// Чем занять следующий кадр: пришедшим событием или началом новой партии.
    ///
    /// Видимое лежит в очереди, пока не выдержана пауза после прежнего, чтобы ходы не сливались
    /// в один кадр. Воспроизведение и всё, что стоит до живого начала партии, показывается
    /// сразу, без пауз.
    /// </summary>
    public sealed class DurakPresentationQueue
    {
        /// <summary>Пауза после раздачи карт, в секундах.</summary>
        public const float DrawHold = 0.12f;

        /// <summary>Пауза после карты, сыгранной на стол, в секундах.</summary>
        public const float PlayHold = 0.35f;

        /// <summary>Пауза после того, как карты забраны или ушли в отбой, в секундах.</summary>
        public const float CollectHold = 0.45f;

        /// <summary>Сколько ещё ждать после последнего показанного события, в секундах.</summary>
        private float _holdLeft;

        /// <summary>
        /// Живые начала партий в очереди — счётчик, а не перебор очереди на каждом кадре.
        /// </summary>
        private int _pendingLiveStarts = 0;

        private readonly System.Collections.Generic.Queue<Item> _pending =
            new System.Collections.Generic.Queue<Item>();

        /// <summary>
        /// Показывает очередь подряд без пауз, пока в ней есть живое начало партии или первым
        /// стоит воспроизведение.
        /// </summary>
        private void ShowAtOnce()
        {
            // Listeners can read IsCatchingUp during this loop to skip their own animations.
            IsCatchingUp = true;
            while (MustShowAtOnce())
            {
                ShowNext();
            }

            IsCatchingUp = false;
            // No hold is carried over after catching up, so the next live event may be shown on
            // the next Tick.
            _holdLeft = 0f;
        }

        private bool MustShowAtOnce()
        {
            if (_pending.Count == 0)
            {
                return false;
            }

            // A pending live start forces everything before it to show at once, since that state
            // is stale once the new game begins.
            return _pendingLiveStarts > 0 || _pending.Peek().IsReplay;
        }

        private void ShowNext()
        {
            var item = _pending.Dequeue();
            if (item.IsStart)
            {
                // Only live starts were counted when enqueued, so only they are uncounted here;
                // the counter stays in step with the queue.
                _pendingLiveStarts -= item.IsReplay ? 0 : 1;
                GameShown?.Invoke(item.Start);
                return;
            }

            EventShown?.Invoke(item.Event);
            // Only events set a hold; a game start leaves the previous hold as it was.
            _holdLeft = HoldOf(item.Event.Type);
        }

        public event Action<DurakGameStart>? GameShown;

        public event Action<DurakEvent>? EventShown;

        /// <summary>
        /// Идёт ли сейчас показ без пауз.
        /// </summary>
        public bool IsCatchingUp { get; private set; }

        public bool IsIdle => _pending.Count == 0 && _holdLeft <= 0f;

        public void Enqueue(DurakGameStart start)
        {
            _pendingLiveStarts += start.IsReplay ? 0 : 1;
            _pending.Enqueue(new Item(start));
        }

        public void Enqueue(DurakEvent gameEvent, bool isReplay)
        {
            _pending.Enqueue(new Item(gameEvent, isReplay));
        }

        public void Tick(float deltaTime)
        {
            // The hold never goes below zero, so a long frame does not build up credit that shows
            // several events at once.
            _holdLeft = Math.Max(0f, _holdLeft - deltaTime);

            if (MustShowAtOnce())
            {
                ShowAtOnce();
                return;
            }

            // At most one event is shown per Tick, so two events separated by a 0.35 s hold need
            // at least two frames.
            if (_pending.Count > 0 && _holdLeft <= 0f)
            {
                ShowNext();
            }
        }

        public void Clear()
        {
            _pending.Clear();
            _pendingLiveStarts = 0;
            _holdLeft = 0f;
        }

        /// <summary>Сколько секунд очереди нужно удержать, прежде чем ставить ход.</summary>
        public static float HoldOf(DurakEventType type)
        {
            switch (type)
            {
                case DurakEventType.CardsDrawn:
                    return DrawHold;

                case DurakEventType.AttackPlayed:
                case DurakEventType.ThrowInPlayed:
                case DurakEventType.Defended:
                case DurakEventType.TransferPassed:
                    return PlayHold;

                case DurakEventType.CardsTaken:
                case DurakEventType.BoutEnded:
                    return CollectHold;
                // Unlisted event types get no hold and the next item may follow on the next Tick.
                default:
                    return 0f;
            }
        }

        private readonly struct Item
        {
            private readonly bool _isStart;
            private readonly bool _isReplay;
            private readonly DurakGameStart _start;
            private readonly DurakEvent _event;

            public Item(DurakGameStart start)
            {
                _isStart = true;
                _isReplay = start.IsReplay;
                _start = start;
                _event = default;
            }

            public Item(DurakEvent gameEvent, bool isReplay)
            {
                _isStart = false;
                _isReplay = isReplay;
                _start = default;
                _event = gameEvent;
            }

            public bool IsStart => _isStart;

            public bool IsReplay => _isReplay;

            public DurakGameStart Start => _start;

            public DurakEvent Event => _event;
        }
    }
}
