/*
 * Moves the object it sits on, usually a camera, in free flight. Each frame it changes speed with
 * the wheel, turns the view with the mouse while the right button is held, and moves with keys.
 * Yaw and pitch are kept as fields rather than read back from the transform, and are seeded from
 * the current rotation on enable. While ViewpointTour is active it does nothing except release a
 * locked cursor, because ClubViewpoints drives the camera.
 */
using Platform.View.Avatars;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;

namespace Platform.View.Viewpoints
{
    /// <summary>
    /// Свободный облёт камеры: правая кнопка мыши — поворот взгляда, WASD — ходьба,
    /// Q/E — вверх/вниз, колесо — скорость, Shift — ускорение. Пока включён ракурс,
    /// облёт камерой не управляет.
    /// </summary>
    public sealed class FlyCamera : MonoBehaviour
    {
        [Tooltip("Скорость полёта, в метрах в секунду.")]
        [SerializeField, Min(0.01f)] private float _speed = 2f;
        [Tooltip("Наименьшая скорость, задаваемая колесом, в метрах в секунду.")]
        [SerializeField, Min(0.01f)] private float _minSpeed = 0.2f;
        [Tooltip("Наибольшая скорость, задаваемая колесом, в метрах в секунду.")]
        [SerializeField, Min(0.01f)] private float _maxSpeed = 10f;
        [Tooltip("Во сколько раз одно деление колеса меняет скорость.")]
        [SerializeField, Min(1.01f)] private float _wheelStep = 1.2f;
        [Tooltip("Во сколько раз Shift ускоряет полёт.")]
        [SerializeField, Min(1f)] private float _fastMultiplier = 3f;
        [Tooltip("Градусов поворота на пиксель движения мыши.")]
        [SerializeField, Min(0.01f)] private float _sensitivity = 0.15f;
        [Tooltip("На сколько градусов можно поднять и опустить взгляд.")]
        [SerializeField, Range(10f, 89f)] private float _pitchLimit = 85f;

        private float _yaw;
        private float _pitch;
        private bool _lockedCursor;

        private void OnEnable()
        {
            // Seeding from the current rotation means enabling the component never makes the view
            // jump; roll is dropped.
            ViewpointLook.FromRotation(transform.rotation, out _yaw, out _pitch);
        }

        private void OnDisable()
        {
            ReleaseCursor();
        }

        private void Update()
        {
            if (Keyboard.current == null || Mouse.current == null)
            {
                return;
            }

            // На ракурсе камерой управляет режим ракурсов.
            if (ViewpointTour.IsActive)
            {
                ReleaseCursor();
                return;
            }

            ChangeSpeedWithWheel();
            LookWithMouse();
            MoveWithKeys();
        }

        private void ChangeSpeedWithWheel()
        {
            float scroll = Mouse.current.scroll.ReadValue().y;
            if (Mathf.Approximately(scroll, 0f))
            {
                return;
            }

            // Each wheel notch multiplies or divides the speed: 2 m/s becomes 2.4 scrolling up or
            // about 1.67 scrolling down, always within [_minSpeed, _maxSpeed]. Any non-zero scroll
            // counts as one step, whatever its size.
            float step = scroll > 0 ? _wheelStep : 1f / _wheelStep;
            _speed = Mathf.Clamp(_speed * step, _minSpeed, _maxSpeed);
        }

        private void LookWithMouse()
        {
            if (!Mouse.current.rightButton.isPressed)
            {
                ReleaseCursor();
                return;
            }

            // Курсор прячется и закрепляется только пока действует поворот: по
            // уходу правой кнопки — или выключении объекта — он возвращается.
            Cursor.lockState = CursorLockMode.Locked;
            Cursor.visible = false;
            _lockedCursor = true;

            Vector2 delta = Mouse.current.delta.ReadValue();
            _yaw += delta.x * _sensitivity;
            _pitch = LookPitch.Add(_pitch, -delta.y * _sensitivity, _pitchLimit, _pitchLimit);
            transform.rotation = ViewpointLook.ToRotation(_yaw, _pitch);
        }

        private void MoveWithKeys()
        {
            Keyboard kb = Keyboard.current;
            // Forward and right follow the camera, so W climbs when looking up, while Q/E move
            // along world up.
            Vector3 input = transform.forward * ReadAxis(kb.wKey, kb.sKey)
                            + transform.right * ReadAxis(kb.dKey, kb.aKey)
                            + Vector3.up * ReadAxis(kb.eKey, kb.qKey);

            float speed = kb.leftShiftKey.isPressed ? _speed * _fastMultiplier : _speed;
            // ClampMagnitude keeps diagonals from being faster: W+D gives length √2 and is cut to
            // 1. Unscaled delta time keeps flight working when Time.timeScale is 0.
            transform.position += Vector3.ClampMagnitude(input, 1f) * (speed * Time.unscaledDeltaTime);
        }

        private static float ReadAxis(KeyControl positive, KeyControl negative)
            => (positive.isPressed ? 1f : 0f) - (negative.isPressed ? 1f : 0f);

        private void ReleaseCursor()
        {
            // The cursor is touched only when this locked it, so a cursor that ClubViewpoints or the
            // UI set to free, or that a table's look mode locked, is left alone.
            if (_lockedCursor)
            {
                _lockedCursor = false;
                Cursor.lockState = CursorLockMode.None;
                Cursor.visible = true;
            }
        }
    }
}
