/*
 * Drives the seated avatars from the card presenter's event stream and the optional emote source.
 * For each live event it first turns every face by the mapped gaze, then plays the actor's gesture
 * and any reaction at the other seats. Emotes play at the sender's seat. When a game starts, every
 * face looks forward.
 */
using Durak.Core.Client;
using Durak.Core.Game;
using Platform.View.Avatars;
using UnityEngine;

namespace Durak.View.Table
{
    /// <summary>
    /// Жесты и взгляды сидящих за столом.
    ///
    /// Жест играет тот, кто действует; остальные отзываются жестом-реакцией
    /// в тот же миг, если событие её предусматривает. Эмоции игроков
    /// играются на их местах.
    ///
    /// При каждом событии хода лица поворачиваются: к центру стола, к месту
    /// действующего или вперёд. Восстановление партии ничего не исполняет.
    /// </summary>
    [RequireComponent(typeof(DurakTableView), typeof(DurakCardPresenter), typeof(DurakSeatFigures))]
    public sealed class DurakAvatarPresenter : MonoBehaviour
    {
        // На сколько метров над опорой смотрят лица: примерно на глаза.
        private const float FaceHeight = 1.12f;

        private DurakTableView _table;
        private DurakCardPresenter _cards;
        private DurakSeatFigures _figures;
        /// <summary>
        /// Optional: GetComponent returns null when no emote source is on this object, and the
        /// subscriptions below then skip it.
        /// </summary>
        private IDurakEmotes _emotes;

        // Кто атакует сейчас — не каждое событие это несёт.
        private int _attacker = -1; // -1 — ещё не было события раунда

        private void Awake()
        {
            _table = GetComponent<DurakTableView>();
            _cards = GetComponent<DurakCardPresenter>();
            _figures = GetComponent<DurakSeatFigures>();
            _emotes = GetComponent<IDurakEmotes>();
        }

        private void OnEnable()
        {
            _cards.GameShown += LookForwardAtStart;
            _cards.EventShown += Show;
            if (_emotes != null) _emotes.EmoteShown += ShowEmote;
        }

        private void OnDisable()
        {
            _cards.GameShown -= LookForwardAtStart;
            _cards.EventShown -= Show;
            if (_emotes != null) _emotes.EmoteShown -= ShowEmote;
        }

        private void ShowEmote(int seat, DurakEmote emote) => PlayAt(seat, DurakAvatarMap.GestureOf(emote));

        private void Show(DurakEvent gameEvent, bool live)
        {
            // The attacker is recorded before the live check. Events replayed during a restore
            // therefore still leave it correct for the next live BeatOff.
            if (gameEvent.Type == DurakEventType.BoutStarted) _attacker = gameEvent.Seat;
            if (live == false) return; // восстановление ничего не исполняет

            LookAt(DurakAvatarMap.GazeOf(gameEvent));
            PlayGesture(gameEvent);
        }

        // Жест — того, кто действует. Остальные — реакцией на то же
        // событие и в тот же миг, если она есть.
        private void PlayGesture(DurakEvent gameEvent)
        {
            var actor = DurakAvatarMap.ActorOf(gameEvent, _attacker);
            PlayAt(actor, DurakAvatarMap.GestureOf(gameEvent));

            var reaction = DurakAvatarMap.ReactionOf(gameEvent);
            // The reaction check sits in the loop condition, so a None reaction plays nothing.
            // For a game over lost by seat 2 at a table of four, seat 2 plays Despair and seats 0,
            // 1 and 3 play Cheer.
            for (var seat = 0; seat < _table.SeatCount && reaction != SeatGesture.None; seat++)
                if (seat != actor) PlayAt(seat, reaction);
        }

        private void PlayAt(int seat, SeatGesture gesture)
        {
            var avatar = _figures.AvatarAt(seat);
            // A None gesture plays nothing, and seats without an avatar are skipped.
            if (gesture != SeatGesture.None && avatar != null) avatar.Play(gesture);
        }

        private void LookAt(DurakGaze gaze)
        {
            switch (gaze.Kind)
            {
                // Watched is -1 here, so no seat is exempt and every face turns to the table
                // centre. A Keep gaze matches no case and leaves the faces as they are.
                case DurakGazeKind.TableCenter: LookEveryoneAt(_table.TableCenter, -1); break;
                case DurakGazeKind.Seat: LookEveryoneAtSeat(gaze.Seat); break;
                case DurakGazeKind.Forward: LookEveryoneForward(); break;
            }
        }

        private void LookEveryoneAtSeat(int watched)
        {
            var figure = _figures.FigureAt(watched);
            // A seat without a figure leaves every face where it was.
            if (figure == null) return;

            LookEveryoneAt(figure.position + Vector3.up * FaceHeight, watched);
        }

        // Смотрит каждый; тот, на кого смотрят, сам смотрит в центр стола.
        private void LookEveryoneAt(Vector3 point, int watched)
        {
            for (var seat = 0; seat < _table.SeatCount; seat++)
            {
                var gaze = _figures.GazeAt(seat);
                // Otherwise the watched seat would look at its own head, so it looks at the table
                // centre instead.
                if (gaze != null) gaze.LookAt(seat == watched ? _table.TableCenter : point);
            }
        }

        // В начале партии все смотрят ВПЕРЁД, а не «в центр стола».
        private void LookForwardAtStart(DurakGameStart start) => LookEveryoneForward();

        private void LookEveryoneForward()
        {
            for (var seat = 0; seat < _table.SeatCount; seat++)
            {
                var gaze = _figures.GazeAt(seat);
                if (gaze != null) gaze.LookForward();
            }
        }
    }
}
