/*
 * Runs game after game at one table on each Tick. A new DurakGame starts with the taken seats'
 * deciders when two or more seats are taken and either there is no game yet or the last one has
 * finished and the pause has passed. The running game then advances a bounded number of steps per
 * tick, and each new entry of Game.Events is raised once through EventRaised.
 */
using System;
using Durak.Core.Game;
using Durak.Core.Rules;
using Platform.Cards;

namespace Durak.Net.Table
{
    /// <summary>Стол без Unity и без сети: идёт партия за партией, и серверный автомат её ведёт. Тик на сервере.</summary>
    public sealed class DurakTableSession
    {
        /// <summary>Страховка от бесконечного цикла, если бы уязвимый бот вдруг стал валить на каждом шагу.</summary>
        public const int MaxStepsPerTick = 64;

        private readonly DurakRules _rules;
        private readonly IDurakDecider[] _deciders;
        private readonly bool[] _taken;
        private readonly Func<double> _clock;
        private readonly double _pauseSeconds;
        private readonly Func<IRandomSource> _newRandom;

        /// <summary>
        /// Index in Game.Events of the next event to raise; it is reset to zero for each new game.
        /// </summary>
        private int _published;
        /// <summary>
        /// Clock time when the current game was first seen finished; it is read only while
        /// Game.IsFinished.
        /// </summary>
        private double _finishedAt;

        public DurakTableSession(
            DurakRules rules,
            System.Collections.Generic.IReadOnlyList<IDurakDecider> deciders,
            Func<double> clock,
            double pauseSeconds,
            Func<IRandomSource> newRandom)
        {
            if (deciders == null)
                throw new ArgumentNullException(nameof(deciders));

            _rules = rules ?? throw new ArgumentNullException(nameof(rules));
            _clock = clock ?? throw new ArgumentNullException(nameof(clock));
            _newRandom = newRandom ?? throw new ArgumentNullException(nameof(newRandom));
            rules.Validate(deciders.Count);
            _deciders = CopyDeciders(deciders);
            _taken = new bool[_deciders.Length];
            for (var seat = 0; seat < _taken.Length; seat++)
                _taken[seat] = true;
            _pauseSeconds = pauseSeconds;
        }

        /// <summary>Номер начавшейся партии.</summary>
        public event Action<int> GameStarted;

        /// <summary>Любое событие партии — для протокола болельщиков.</summary>
        public event Action<DurakEvent> EventRaised;

        public DurakGame Game { get; private set; }

        public int GameNumber { get; private set; }

        public void Tick()
        {
            // Example: with four seats of which three were freed, the count is 1, so no game
            // starts and a finished game simply stays as Game.
            if (IsTimeForNewGame() && CountTaken() >= 2)
                StartGame();
            if (Game != null)
                AdvanceGame();
        }

        /// <summary>Занято ли место; учитывается при начале следующей партии.</summary>
        public void SetSeatTaken(int seat, bool taken)
        {
            _taken[seat] = taken;
        }

        private bool IsTimeForNewGame()
        {
            // Example: for a game finished at 100.0 with a 5-second pause, this is false at 104.9
            // and true at 105.0.
            return Game == null || (Game.IsFinished && _clock() - _finishedAt >= _pauseSeconds);
        }

        private int CountTaken()
        {
            var taken = 0;
            foreach (var isTaken in _taken)
                taken += isTaken ? 1 : 0;
            return taken;
        }

        /// <summary>
        /// Подменяет решающего места — и в текущей партии, и в следующих.
        /// </summary>
        public void SetDecider(int seat, IDurakDecider decider)
        {
            _deciders[seat] = decider ?? throw new ArgumentNullException(nameof(decider));
            Game?.SetDecider(seat, decider);
        }

        private void StartGame()
        {
            Game = new DurakGame(_rules, _newRandom());
            // It is incremented before GameStarted and Start, so listeners get 1 for the first
            // game and learn the number before any of its events.
            GameNumber++;
            _published = 0;
            GameStarted?.Invoke(GameNumber);
            Game.Start(DecidersOfTakenSeats());
            PublishNewEvents();
        }

        private IDurakDecider[] DecidersOfTakenSeats()
        {
            var current = new IDurakDecider[_deciders.Length];
            for (var seat = 0; seat < current.Length; seat++)
                current[seat] = _taken[seat] ? _deciders[seat] : null;
            return current;
        }

        private void AdvanceGame()
        {
            // Returning here also keeps _finishedAt at the first finish time; otherwise each tick
            // would reset it and the pause would never pass.
            if (Game.IsFinished)
                return;   // автомат не надо дёргать, когда сыграно

            // Each Advance that returns true is one step; after 64 steps the rest waits for the
            // next tick.
            for (var step = 0; step < MaxStepsPerTick; step++)
            {
                if (!Game.Advance())
                    break;
                PublishNewEvents();
            }

            // This catches events added by an Advance that returned false, which the break skips.
            PublishNewEvents();

            if (Game.IsFinished)
                _finishedAt = _clock();
        }

        private void PublishNewEvents()
        {
            var events = Game.Events;
            while (_published < events.Count)
            {
                EventRaised?.Invoke(events[_published]);
                _published++;
            }
        }

        private static IDurakDecider[] CopyDeciders(System.Collections.Generic.IReadOnlyList<IDurakDecider> deciders)
        {
            var copy = new IDurakDecider[deciders.Count];
            for (var seat = 0; seat < copy.Length; seat++)
                copy[seat] = deciders[seat] ?? throw new ArgumentNullException(nameof(deciders), $"Место {seat} без решающего.");
            return copy;
        }
    }
}
