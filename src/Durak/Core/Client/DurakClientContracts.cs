/*
 * Declares client-facing contracts: sending emotes with a cooldown, reporting and reading a
 * pointing value per seat, and a table source that exposes the client state along with start,
 * change and event notifications.
 */
using Durak.Core.Game;

namespace Durak.Core.Client
{
    public interface IDurakEmotes
    {
        float CooldownSeconds { get; }

        void SendEmote(DurakEmote emote);

        event System.Action<int, DurakEmote> EmoteShown;
    }

    public interface IDurakPointing
    {
        void ReportPointing(short pointing);
        short PointingOf(int seat);
    }

    public interface IDurakTableSource
    {
        DurakClientState ClientState { get; }
        int ClientPlayerCount { get; }

        event System.Action ClientStateChanged;
        event System.Action<DurakGameStart> GameStarted;
        event System.Action<DurakEvent, bool> EventReceived;
    }
}
