using FishNet.Broadcast;

namespace Platform.Net
{
    /// <summary>
    /// What a client tells the server about himself.
    /// </summary>
    public struct PlayerIntroduction : IBroadcast
    {
        /// <summary>
        /// Not checked against other players' nicknames here.
        /// </summary>
        public string Nickname;
    }
}
