/*
 * Draws an IMGUI control panel in the top-left corner every frame and uses it to drive the sibling
 * ReachStand and two cameras. The main camera's view is switched by buttons, while the inset
 * camera is placed and set to the side view once in Awake and can then be re-aimed or hidden.
 * Time.timeScale is set through a log slider or presets, and is put back to 1 when the panel is
 * destroyed.
 */
using UnityEngine;

namespace Durak.Sandbox
{
    /// <summary>
    /// Guarantees the ReachStand that Awake fetches with GetComponent is present on the same
    /// object.
    /// </summary>
    [RequireComponent(typeof(ReachStand))]
    public sealed class ReachStandPanel : MonoBehaviour
    {
        [SerializeField]
        [Tooltip("Шрифт панели: во встроенном нет кириллицы.")]
        private Font _font;

        [SerializeField]
        private ReachStandCamera _camera;

        [SerializeField]
        [Tooltip("Окно со второй камерой: своя рука видна со стороны, пока мышь ведёт её из основного вида.")]
        private ReachStandCamera _inset;

        private const float Width = 330f;
        private const float Height = 410f;
        /// <summary>
        /// Every preset lies within MinTimeScale..MaxTimeScale, so the slider can show each one.
        /// </summary>
        private static readonly float[] SpeedPresets = { 1f, 0.25f, 0.1f, 0.03f, 0.01f };
        /// <summary>
        /// Normalized viewport rect with its origin at the bottom left: it starts 57% across and
        /// halfway up, and spans 42% by 48%, which puts it in the upper right.
        /// </summary>
        private static readonly Rect InsetRect = new Rect(0.57f, 0.5f, 0.42f, 0.48f);
        private const float MinTimeScale = 0.01f;
        private const float MaxTimeScale = 2f;

        private const string Hint =
            "Наведи на карту в левой руке — рука потянется.\n" +
            "Клик — возьмёт и бросит на стол.\n" +
            "Наведи на колоду справа, клик — возьмёт карту.";

        private ReachStand _stand;
        private GUIStyle _hintStyle;

        private void Awake()
        {
            _stand = GetComponent<ReachStand>();
            _inset.GetComponent<Camera>().rect = InsetRect;
            _inset.View = ReachView.Side;
        }

        private void OnGUI()
        {
            // Runs first so that every control below is drawn with the Cyrillic-capable font.
            ApplyFont();

            GUILayout.BeginArea(new Rect(8f, 8f, Width, Height), GUI.skin.box);

            GUILayout.Label(Hint, _hintStyle);
            DrawViews();
            DrawInsetViews();
            DrawSpeed();

            _stand.PureClip = GUILayout.Toggle(_stand.PureClip, " Чистый клип: клик играет бросок как есть");

            DrawActions();
            GUILayout.Label(_stand.Status, _hintStyle);

            GUILayout.EndArea();
        }

        private void ApplyFont()
        {
            GUI.skin.font = _font;

            // The style is built lazily here because GUI.skin can only be read inside OnGUI.
            if (_hintStyle == null)
            {
                // A wrapping copy of the label style, so the hint and the status text fold within
                // Width.
                _hintStyle = new GUIStyle(GUI.skin.label) { wordWrap = true };
            }
        }

        private void DrawViews()
        {
            GUILayout.BeginHorizontal();
            DrawViewButton("Глаза", ReachView.Eyes);
            DrawViewButton("Сбоку", ReachView.Side);
            DrawViewButton("Лицо", ReachView.Face);
            GUILayout.EndHorizontal();
        }

        private void DrawViewButton(string label, ReachView view)
        {
            if (GUILayout.Button(label))
            {
                _camera.View = view;
            }
        }

        private void DrawInsetViews()
        {
            GUILayout.Label("Окно со стороны:");
            GUILayout.BeginHorizontal();
            DrawInsetButton("Сбоку", ReachView.Side);
            DrawInsetButton("Напротив", ReachView.Opposite);

            if (GUILayout.Button("Выкл"))
            {
                // Deactivating the object switches the camera off; either inset button turns it
                // back on.
                _inset.gameObject.SetActive(false);
            }

            GUILayout.EndHorizontal();
        }

        private void DrawInsetButton(string label, ReachView view)
        {
            if (GUILayout.Button(label))
            {
                _inset.View = view;
                _inset.gameObject.SetActive(true);
            }
        }

        private void DrawSpeed()
        {
            GUILayout.Label($"Скорость времени: ×{Time.timeScale:0.###}");

            // A log slider keeps the slowest setting on the same scale as the rest.
            float position = Mathf.Log(Time.timeScale / MinTimeScale) / Mathf.Log(MaxTimeScale / MinTimeScale);
            // Worked example: timeScale 0.1 gives ln(10)/ln(200) ≈ 0.435, and the slider's right
            // end maps back to 0.01·200 = 2.
            float next = GUILayout.HorizontalSlider(position, 0f, 1f);
            // Writes only when the slider actually moved, so the log/pow round trip does not
            // rewrite timeScale every frame or nudge a preset value.
            if (!Mathf.Approximately(next, position))
            {
                Time.timeScale = MinTimeScale * Mathf.Pow(MaxTimeScale / MinTimeScale, next);
            }

            DrawSpeedPresets();
            GUILayout.Space(6f);
        }

        private void DrawSpeedPresets()
        {
            GUILayout.BeginHorizontal();
            foreach (float preset in SpeedPresets)
            {
                if (GUILayout.Button($"×{preset}"))
                {
                    Time.timeScale = preset;
                }
            }
            GUILayout.EndHorizontal();
        }

        private void OnDestroy()
        {
            // Time.timeScale is global and outlives this component, so leaving it slowed would
            // affect whatever runs next.
            Time.timeScale = 1f;
        }

        private void DrawActions()
        {
            GUILayout.BeginHorizontal();

            if (GUILayout.Button("Сброс"))
            {
                _stand.ResetTable();
            }

            if (GUILayout.Button("Моргнуть"))
            {
                _stand.Blink();
            }

            GUILayout.EndHorizontal();
        }
    }
}
