/*
 * Awake reads a room code from the page URL once. After that, each Update waits until the room
 * browser on the same object is available and idle, then asks it to join that room.
 */
using Platform.Core.Rooms;
using UnityEngine;
namespace Platform.View
{
    /// <summary>Вход в комнату по коду из ссылки-приглашения.</summary>
    public sealed class InviteJoiner : MonoBehaviour
    {
        private IRoomBrowser _browser;
        private RoomCode _invited;

        private void Awake()
        {
            _browser = GetComponent<IRoomBrowser>();
            if (_browser == null)
            {
                Debug.LogError("InviteJoiner: рядом нет списка комнат — по ссылке не войти.", this);
                return;
            }

            InviteLink.TryRead(Application.absoluteURL, out _invited);
        }

        private void Update()
        {
            if (!_invited.Exists || _browser == null || !_browser.IsAvailable || _browser.State != LobbyState.Idle)
            {
                return;
            }

            string code = _invited.ToString();
            // The code is cleared before the request, so the join is asked for only once even if
            // the browser stays idle afterwards.
            _invited = default(RoomCode);
            _browser.AskToJoinRoom(code);
        }
    }
}
