/*
 * Draws a toggle that opens a row of emote buttons just above a given bar, sends the clicked emote
 * and greys the row out until the sender's cooldown has passed. DrawToggle and DrawStrip run in
 * the same IMGUI pass. DrawStrip records the strip's rectangle, which Contains then uses to tell
 * clicks on the strip from clicks elsewhere, and Close hides the strip and clears that rectangle.
 */
using Durak.Core;
using Durak.Core.Client;
using UnityEngine;

namespace Durak.View.Table
{
    /// <summary>The "Эмоции" toggle and its strip above the bar.</summary>
    internal sealed class DurakEmoteStrip
    {
        private const float StripHeight = 40f;
        private const float Gap = 4f;
        private static readonly DurakEmote[] Emotes = { DurakEmote.Nose, DurakEmote.Pistol, DurakEmote.MiddleFinger, DurakEmote.MiddleFingerToAll };
        /// <summary>
        /// Matched to Emotes by index, so both arrays must keep the same order and length.
        /// </summary>
        private static readonly string[] Labels = { "Нос", "Пистолет", "Палец", "Палец всем" };
        private bool _open;
        /// <summary>
        /// Unscaled time at which the buttons become clickable again; it starts at zero, so the
        /// buttons begin enabled.
        /// </summary>
        private float _readyAt;
        private Rect _rect;

        public void DrawToggle()
        {
            _open = GUILayout.Toggle(_open, "Эмоции", GUI.skin.button, GUILayout.Width(90f));
        }

        public void DrawStrip(Rect bar, IDurakEmotes emotes)
        {
            // The strip sits StripHeight plus Gap above the bar: for a bar at y=500 it spans y=456
            // to 496.
            _rect = _open ? new Rect(bar.x, bar.y - StripHeight - Gap, bar.width, StripHeight) : Rect.zero;
            if (!_open) return;
            GUILayout.BeginArea(_rect, GUI.skin.box);
            GUILayout.BeginHorizontal();
            var prev = GUI.enabled;
            GUI.enabled = Time.unscaledTime >= _readyAt;
            for (var i = 0; i < Emotes.Length; i++)
            {
                if (!GUILayout.Button(Labels[i])) continue;
                emotes.SendEmote(Emotes[i]);
                _readyAt = Time.unscaledTime + emotes.CooldownSeconds;
            }

            GUI.enabled = prev;
            GUILayout.EndHorizontal();
            GUILayout.EndArea();
        }

        /// <summary>The strip is a second clickable bar above its toggle.</summary>
        public bool Contains(Vector2 guiPoint)
        {
            return _open && _rect.Contains(guiPoint);
        }

        public void Close()
        {
            _open = false;
            _rect = Rect.zero;
        }
    }
}
