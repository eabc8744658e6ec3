/*
 * Shows the final standings over the table when a game ends and keeps them until the next deal. It
 * listens to the card presenter: each PlayerOut event appends its seat to the finishing order, and
 * a GameEnded event turns that order into text through DurakGameOverText. The next GameShown clears
 * both. OnGUI draws the text as a centred label, building its style lazily and caching its height.
 */
using System;
using System.Collections.Generic;
using Durak.Core.Client;
using Durak.Core.Game;
using Platform.Core.Seats;
using UnityEngine;

namespace Durak.View.Table
{
    /// <summary>
    /// The standing result, announced over the table: who durak is and the places.
    /// <para>
    /// It is the one place the game stands still to say so, and it stands until the hands are
    /// dealt for the next one (<see cref="DurakCardPresenter.GameShown"/>).
    /// </para>
    /// <para>
    /// It sits on the screen — an <c>OnGUI</c> label above the table on a dark backing, in the
    /// panel's own font, which has to carry the Cyrillic of the standings.
    /// </para>
    /// </summary>
    [RequireComponent(typeof(DurakTableView))]
    [RequireComponent(typeof(DurakCardPresenter))]
    public sealed class DurakGameOverPanel : MonoBehaviour
    {
        private const float PanelWidth = 640f;
        private const int HeadlineSize = 26;
        /// <summary>The mark between two standings.</summary>
        private const string Separator = " · ";

        [Tooltip("Шрифт панели: во встроенном нет кириллицы.")] [SerializeField]
        private Font _font;

        /// <summary>
        /// Seats in the order they left the game, with index 0 taking first place. Only Hide resets
        /// it, so it spans exactly one game.
        /// </summary>
        private readonly List<int> _outOrder = new List<int>(6);
        private DurakTableView _table;
        private DurakCardPresenter _cards;
        private ITableSeating _seating;
        private Func<int, string> _nameOf;
        private string _text = string.Empty;
        /// <summary>
        /// The plain text plus rich-text size and bold tags and no-break spaces; OnGUI draws this,
        /// while _text stays plain.
        /// </summary>
        private string _shownText = string.Empty;
        private GUIStyle _style;
        private Texture2D _background;
        /// <summary>
        /// A negative value means the label height must be measured again for the current
        /// _shownText.
        /// </summary>
        private float _height = -1f;

        /// <summary>Без шрифта кириллица не покажется — об этом громко пишется в лог.</summary>
        private void ApplyStyle()
        {
            // Built once, inside OnGUI, because GUI.skin can only be read during a GUI call.
            if (_style != null) return;
            if (_font == null)
                Debug.LogError("DurakGameOverPanel: шрифт не задан, кириллица в браузере не покажется.", this);
            // A 1×1 texture of 80% opaque black, stretched by the style as the panel's backing;
            // OnDestroy destroys it.
            _background = new Texture2D(1, 1);
            _background.SetPixel(0, 0, new Color(0f, 0f, 0f, 0.8f));
            _background.Apply();
            _style = new GUIStyle(GUI.skin.label)
            {
                font = _font, richText = true, alignment = TextAnchor.MiddleCenter, fontSize = 20,
                wordWrap = true, padding = new RectOffset(18, 18, 12, 12),
            };
            _style.normal.background = _background;
            _style.normal.textColor = Color.white;
        }

        /// <summary>
        /// True while the standings stand: from the game's end until the hands are dealt again.
        /// </summary>
        public bool IsShown => _text.Length > 0;

        /// <summary>
        /// The standings exactly as drawn, minus the richtext markup: the table's records
        /// (<see cref="DurakGameOverText.Describe"/>). Empty while it does not stand.
        /// </summary>
        public string Text => _text;

        private void Awake()
        {
            _table = GetComponent<DurakTableView>();
            _cards = GetComponent<DurakCardPresenter>();
            _seating = GetComponent<ITableSeating>();
            // The lambda reads _seating when the text is built, not when Awake runs.
            _nameOf = seat => DurakSeatNames.InList(_seating, seat);
        }

        private void OnEnable()
        {
            // Paired with the unsubscribes in OnDisable, so a disabled panel collects nothing.
            _cards.GameShown += Hide;
            _cards.EventShown += Collect;
        }

        private void OnDisable()
        {
            _cards.GameShown -= Hide;
            _cards.EventShown -= Collect;
        }

        private void OnDestroy()
        {
            if (_background != null) Destroy(_background);
        }

        private void OnGUI()
        {
            if (!IsShown) return;
            ApplyStyle();
            // Measured once per text at the fixed width, because word wrapping makes the height
            // depend on both.
            if (_height < 0f) _height = _style.CalcHeight(new GUIContent(_shownText), PanelWidth);
            // Centred horizontally, with its top at 30% of the screen height: on 1920×1080 that
            // gives x=640 and y=324.
            GUI.Label(new Rect((Screen.width - PanelWidth) / 2f, Screen.height * 0.3f, PanelWidth, _height), _shownText, _style);
        }

        private void Hide(DurakGameStart start)
        {
            _outOrder.Clear();
            _text = string.Empty;
            _shownText = string.Empty;
        }

        private void Collect(DurakEvent gameEvent, bool live)
        {
            if (gameEvent.Type == DurakEventType.PlayerOut)
                _outOrder.Add(gameEvent.Seat);
            else if (gameEvent.Type == DurakEventType.GameEnded)
            {
                _text = DurakGameOverText.Describe(gameEvent.Seat, _outOrder, _table.Viewer, _nameOf);
                _shownText = Emphasize(_text);
                // Forces OnGUI to measure the height again for the new text.
                _height = -1f;
            }
        }

        /// <summary>
        /// The headline big, what came out of the game after it. The standings are joined by
        /// <see cref="Separator"/> ("2. Джек · 3. Боб"); the spaces inside each standing become
        /// no-break ones so the list breaks only between them.
        /// </summary>
        private static string Emphasize(string text)
        {
            var line = text.IndexOf('\n');
            var headline = line < 0 ? text : text.Substring(0, line);
            // Substring(line) keeps the newline itself, so the standings stay on their own line
            // below the headline.
            var standings = line < 0 ? string.Empty : KeepEntriesWhole(text.Substring(line));
            return $"<size={HeadlineSize}><b>{headline}</b></size>{standings}";
        }

        /// <summary>Marks the separators, changes the rest to no-break spaces, puts the separators back.</summary>
        private static string KeepEntriesWhole(string list)
        {
            // The placeholder keeps the separator's own spaces breakable. Every other space
            // becomes a no-break space, including those inside each numbered entry and after the
            // list's label.
            return list.Replace(Separator, "\u0001").Replace(' ', '\u00A0').Replace("\u0001", Separator);
        }
    }
}
