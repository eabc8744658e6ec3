/*
 * A panel in the top-left corner shows the current nickname of the ILocalPlayer found on the same
 * object, with a field for a new name. A rename is tried when Enter is pressed in the field, when
 * the button is clicked or when the field loses focus. The outcome of the last try is kept and
 * explained under the field until the next one. Without the player component or the font, nothing
 * is drawn.
 */
using Platform.Core.Identity;
using UnityEngine;
namespace Platform.View
{
    /// <summary>Панель личности игрока: текущее имя и его смена.</summary>
    public sealed class IdentityHud : MonoBehaviour
    {
        private const string FieldName = "nickname";

        [Tooltip("Шрифт панели: во встроенном нет кириллицы, и в браузере надписи пропадут.")]
        [SerializeField]
        private Font _font;

        [Tooltip("Ширина панели.")]
        [SerializeField]
        private float _width = 320f;

        private ILocalPlayer _player;
        private NicknameProblem _problem;
        private bool _fieldFocused;
        private string _entered = string.Empty;

        private void Awake()
        {
            _player = GetComponent<ILocalPlayer>();
            if (_player == null)
            {
                Debug.LogError("IdentityHud: рядом нет личности игрока, показывать нечего.", this);
                return;
            }

            // The field starts with the current nickname, so applying it unchanged only clears the
            // problem and does not call TryRename.
            _entered = _player.Identity.Nickname;
        }

        private void OnGUI()
        {
            if (_player == null)
            {
                return;
            }

            if (_font == null)
            {
                Debug.LogError("IdentityHud: шрифт не задан, кириллица в браузере не покажется.", this);
                return;
            }

            GUI.skin.font = _font;
            GUILayout.BeginArea(new Rect(10f, 10f, _width, 84f), GUI.skin.box);
            GUILayout.Label("Ты играешь как <b>" + _player.Identity.Nickname + "</b>", RichLabel());
            DrawRename();
            GUILayout.EndArea();
        }

        private void DrawRename()
        {
            // This check runs before the text field is laid out, so the Enter key event is used up
            // before the field can handle it.
            bool apply = IsEnterInField();
            GUILayout.BeginHorizontal();
            GUI.SetNextControlName(FieldName);
            _entered = GUILayout.TextField(_entered, GUILayout.Width(_width - 110f));
            apply |= GUILayout.Button("Сменить", GUILayout.Width(80f));
            GUILayout.EndHorizontal();
            bool focused = GUI.GetNameOfFocusedControl() == FieldName;
            // Focus loss shows up as the field being focused on the previous OnGUI call and not on
            // this one. IsEnterInField clears that flag, so Enter is not also counted as a focus
            // loss.
            apply |= _fieldFocused && !focused;
            _fieldFocused = focused;
            if (apply)
            {
                Apply();
            }

            DrawProblem();
        }

        private bool IsEnterInField()
        {
            Event current = Event.current;
            bool enter = current.type == EventType.KeyDown && (current.keyCode == KeyCode.Return || current.keyCode == KeyCode.KeypadEnter);
            if (!enter || GUI.GetNameOfFocusedControl() != FieldName)
            {
                return false;
            }

            current.Use();
            GUI.FocusControl(null);
            _fieldFocused = false;
            return true;
        }

        private void Apply()
        {
            // Trimmed input equal to the current nickname is not a change, so any shown problem is
            // cleared and nothing else happens.
            if (_entered.Trim() == _player.Identity.Nickname)
            {
                _problem = NicknameProblem.None;
                return;
            }

            // On success the field is reset to the nickname the identity now holds. On failure the
            // typed text stays so it can be corrected, and _problem holds the reason reported by
            // TryRename.
            if (_player.TryRename(_entered, out _problem))
            {
                _entered = _player.Identity.Nickname;
            }
        }

        private void DrawProblem()
        {
            if (_problem == NicknameProblem.None)
            {
                return;
            }

            GUILayout.Label(Explain(_problem));
        }

        private static string Explain(NicknameProblem problem)
        {
            switch (problem)
            {
                case NicknameProblem.Empty:
                    return "Имя пустое.";
                case NicknameProblem.TooShort:
                    return string.Format("Слишком коротко, нужно хотя бы {0} символа.", NicknameRules.MinLength);
                case NicknameProblem.TooLong:
                    return string.Format("Слишком длинно, не больше {0} символов.", NicknameRules.MaxLength);
                case NicknameProblem.ForbiddenCharacter:
                    return "Разрешены буквы, цифры, пробел, дефис и подчёркивание.";
                // None and any other value give an empty string.
                default:
                    return string.Empty;
            }
        }

        private static GUIStyle RichLabel()
        {
            // Rich text is enabled only for this label, so the bold tags around the nickname
            // render as formatting.
            return new GUIStyle(GUI.skin.label) { richText = true };
        }
    }
}
