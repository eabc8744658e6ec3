/*
 * Every Update adds a frame and its unscaled time to running counters. Once the time reaches the
 * update interval, the counters become an averaged frames-per-second and milliseconds-per-frame
 * string and are reset. The toggle key only flips visibility, so counting continues while the
 * counter is hidden, and OnGUI draws the last string.
 */
using UnityEngine;
using UnityEngine.InputSystem;
namespace Platform.View
{
    /// <summary>Счётчик кадров в секунду, включается клавишей.</summary>
    public sealed class FrameRateHud : MonoBehaviour
    {
        [Tooltip("Видно ли счётчик при запуске.")]
        [SerializeField]
        private bool _visible;

        [Tooltip("Клавиша показа и скрытия.")]
        [SerializeField]
        private Key _toggleKey = Key.F3;

        [Tooltip("Как часто обновлять показания, в секундах. Чаще - мельтешит, реже - запаздывает.")]
        [SerializeField]
        private float _updateInterval = 0.25f;

        [Tooltip("Где рисовать. Левый край занят панелями личности и комнат, правый - панелью стола.")]
        [SerializeField]
        private Vector2 _position = new Vector2(340f, 10f);

        private int _frames;
        private float _elapsed;
        private GUIStyle _style;
        private string _text = "-";

        private void Update()
        {
            if (Keyboard.current != null && Keyboard.current[_toggleKey].wasPressedThisFrame)
            {
                _visible = !_visible;
            }

            Accumulate();
        }

        private void Accumulate()
        {
            _frames++;
            // Unscaled time keeps the reading independent of Time.timeScale, so pausing by setting
            // the scale to zero does not stall the counter.
            _elapsed += Time.unscaledDeltaTime;
            if (_elapsed < _updateInterval)
            {
                return;
            }

            // For example, 15 frames over 0.25 s gives 60 fps and 0.25 / 15 * 1000 ≈ 16.7 ms, both
            // averaged over the whole window.
            float fps = _frames / _elapsed;
            float milliseconds = _elapsed / _frames * 1000f;
            _text = string.Format("{0:0} fps   {1:0.0} ms", fps, milliseconds);
            _frames = 0;
            _elapsed = 0f;
        }

        private void OnGUI()
        {
            if (!_visible)
            {
                return;
            }

            if (_style == null)
            {
                // The style is built here because GUI.skin may only be read inside OnGUI, and it
                // is cached so later calls reuse it.
                _style = new GUIStyle(GUI.skin.label) { fontSize = 16, normal = { textColor = Color.white } };
            }

            GUI.Label(new Rect(_position.x, _position.y, 220f, 24f), _text, _style);
        }
    }
}
