/*
 * Runs a series of games at one table. Each Tick starts a new game once there is none, or the last
 * one has been finished for at least the pause, provided two or more seats are taken. It then
 * advances the current game by a bounded number of steps. Every event the game appends is raised
 * once through EventRaised, tracked by a counter that resets with each game. Deciders and seat
 * occupancy live in the session and are handed to each game at its start, and replacing a decider
 * also reaches the running game.
 */
using System;
using System.Collections.Generic;
using Durak.Core.Game;
using Durak.Core.Rules;
using Platform.Cards;

namespace Durak.Net.Table
{
    /// <summary>
    /// Партии за одним столом: когда одна кончилась, сеанс считает паузу и
    /// начинает следующую — новой колодой и теми, кто сидит в этот момент.
    /// Сетевой обвес сидит в <see cref="DurakTable"/>, и так это поведение
    /// тестируется напрямую.
    /// </summary>
    public sealed class DurakTableSession
    {
        /// <summary>
        /// Предохранитель: сколько шагов партии делается самое большее за один
        /// вызов <see cref="Tick"/>.
        /// </summary>
        public const int   MaxStepsPerTick = 64;

        readonly DurakRules       _rules;
        readonly IDurakDecider[]  _deciders;
        /// <summary>
        /// Per-seat occupancy: a taken seat gets its decider in the next game and a free seat gets
        /// null.
        /// </summary>
        readonly bool[]           _taken;
        readonly Func<double>     _clock;
        readonly double           _pauseSeconds;
        readonly Func<IRandomSource> _newRandom;

        /// <summary>
        /// Number of the current game's events already raised; PublishNewEvents resumes from it.
        /// </summary>
        int    _published;
        /// <summary>
        /// Clock time at which the current game was seen finished, where the pause starts.
        /// </summary>
        double _finishedAt;

        /// <param name="pauseSeconds">
        /// Сколько показывать итог перед тем, как сдавать заново.
        /// </param>
        /// <param name="newRandom">Источник случайности для очередной колоды.</param>
        public DurakTableSession(
            DurakRules rules,
            IReadOnlyList<IDurakDecider> deciders,
            Func<double> clock,
            double pauseSeconds,
            Func<IRandomSource> newRandom)
        {
            if (deciders == null) throw new ArgumentNullException(nameof(deciders));

            _rules        = rules     ?? throw new ArgumentNullException(nameof(rules));
            _clock        = clock     ?? throw new ArgumentNullException(nameof(clock));
            _newRandom    = newRandom ?? throw new ArgumentNullException(nameof(newRandom));

            // The seat count is checked against the rules before any array is sized from it.
            rules.Validate(deciders.Count);

            // Copied, so later changes to the caller's list do not reach the session; SetDecider
            // writes only this array.
            _deciders = CopyDeciders(deciders);
            _taken    = new bool[_deciders.Length];

            // Поначалу заняты все места: за пустые играют боты, так что партия
            // начинается сразу.
            for (var i = 0; i < _taken.Length; i++) _taken[i] = true;

            _pauseSeconds = pauseSeconds;
        }

        /// <summary>
        /// Игра уже на столе: та, к которой привязывается отображение.
        /// null, пока не началась первая партия.
        /// </summary>
        public DurakGame Game         { get; private set; }
        public int       GameNumber   { get; private set; }

        /// <summary>Началась новая партия; аргумент — её номер.</summary>
        public event Action<int>      GameStarted;
        public event Action<DurakEvent> EventRaised;

        /// <summary>
        /// Один шаг времени: начать партию, если за столом снова могут играть,
        /// и дать текущей возможность сделать своё.
        /// </summary>
        public void Tick()
        {
            // Example: with a 2 s pause, a game finished at t = 10 allows a new one from t = 12,
            // and only with two or more seats taken; otherwise the finished game stays on the
            // table.
            if (IsTimeForNewGame() && CountTaken() >= 2)
                StartGame();

            // A game started in this Tick also gets its first steps in the same call.
            if (Game != null) AdvanceGame();
        }

        /// <summary>
        /// Affects only the next game start; the running game keeps the deciders it began with.
        /// </summary>
        public void SetSeatTaken(int seat, bool taken) => _taken[seat] = taken;
        bool IsTimeForNewGame() => Game == null ||
            (Game.IsFinished && _clock() - _finishedAt >= _pauseSeconds);

        int CountTaken()
        {
            var count = 0;
            foreach (var taken in _taken) count += taken ? 1 : 0;
            return count;
        }

        /// <summary>
        /// Заменяет решателя места, включая партию, которая уже идёт.
        /// </summary>
        public void SetDecider(int seat, IDurakDecider decider)
        {
            _deciders[seat] = decider ?? throw new ArgumentNullException(nameof(decider));
            Game?.SetDecider(seat, decider);
        }

        void StartGame()
        {
            Game = new DurakGame(_rules, _newRandom());
            // Numbering starts at 1 because the counter begins at 0 and is raised before
            // GameStarted fires.
            GameNumber++;
            _published = 0; // история начинается заново вместе с колодой
            // Raised before Start, so listeners bind to the new game before its first events are
            // published.
            GameStarted?.Invoke(GameNumber);
            Game.Start(DecidersOfTakenSeats());
            PublishNewEvents();
        }

        /// <summary>
        /// Только здесь, на входе, игра видит свободные места: у них нет
        /// решателя.
        /// </summary>
        IDurakDecider[] DecidersOfTakenSeats()
        {
            var current = new IDurakDecider[_deciders.Length];
            for (var i = 0; i < current.Length; i++) current[i] = _taken[i] ? _deciders[i] : null;
            return current;
        }

        void AdvanceGame()
        {
            if (Game.IsFinished) return;

            // Publishing after each successful Advance keeps listeners in step with the game. The
            // loop ends when Advance returns false or after 64 steps.
            for (var steps = 0; steps < MaxStepsPerTick && Game.Advance(); steps++)
                PublishNewEvents();

            // MaxStepsPerTick мог кончиться посреди партии: остаток пойдёт
            // следующим вызовом.
            PublishNewEvents();

            // Recorded once, because the next AdvanceGame returns early on a finished game and
            // never overwrites it.
            if (Game.IsFinished) _finishedAt = _clock();
        }

        void PublishNewEvents()
        {
            var events = Game.Events;
            while (_published < events.Count)
            {
                EventRaised?.Invoke(events[_published]);
                _published++;
            }
        }

        static IDurakDecider[] CopyDeciders(IReadOnlyList<IDurakDecider> deciders)
        {
            var copy = new IDurakDecider[deciders.Count];
            for (var i = 0; i < copy.Length; i++)
            {
                // A null entry fails with its seat index in the message.
                copy[i] = deciders[i] ?? throw new ArgumentNullException(
                    nameof(deciders), $"Место {i} без решающего.");
            }
            return copy;
        }
    }
}
