/*
 * Moves the table's overview camera into the local player's avatar eyes and back, toggled by a
 * key. Awake saves the camera's parent and world pose. Entering first person finds the eye mount
 * under the seat's figure and hands the avatar's gaze to the player, and LateUpdate then copies
 * that mount's pose onto the camera every frame. Leaving, disabling, or the end of a viewpoint
 * tour puts the saved pose back, and in first person the cursor is locked by clicks and freed by
 * Esc.
 */
using Platform.Core.Seats;
using Blackjack.View.Table;
using Platform.View.Avatars;
using Platform.View.Viewpoints;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Blackjack.View.Avatars
{
    /// <summary>
    /// От первого лица на месте локального игрока. Перед переходом
    /// запоминаются родитель, позиция и поворот камеры обзора; выход
    /// возвращает камеру туда. Глаза едут в LateUpdate, после остальных
    /// скриптов.
    /// </summary>
    [DefaultExecutionOrder(1000)]
    public sealed class SeatCameraRig : MonoBehaviour
    {
        /// <summary>
        /// If this is left empty in the inspector, Awake falls back to Camera.main; if both are
        /// missing, every camera move is skipped.
        /// </summary>
        [Tooltip("Камера обзора стола; она же переезжает в глаза персонажу.")]
        [SerializeField] private Camera _camera;

        [Tooltip("Клавиша переключения вида.")]
        [SerializeField] private Key _toggleKey = Key.F;

        /// <summary>
        /// Both strips are in screen pixels: on a 1920-pixel-wide screen with the defaults, only
        /// clicks with x strictly between 340 and 1480 lock the cursor.
        /// </summary>
        [Tooltip("Ширина правой полосы экрана, отданной панели: клик по ней не забирает курсор.")]
        [SerializeField] private float _uiStripWidth = 440f;

        [Tooltip("Ширина левой полосы экрана — лобби и имя игрока: клик по ней не забирает курсор.")]
        [SerializeField] private float _leftUiStripWidth = 340f;

        private TableView _table;
        private ILocalSeat _localSeat;

        // Обзор стола: позиция и поворот, куда камера возвращается при выходе.
        private Vector3 _overviewPosition;
        private Quaternion _overviewRotation;
        private Transform _overviewParent;

        private Transform _eyeMount;
        /// <summary>
        /// -1 means no seat is mounted; Update compares it with the local seat index each frame to
        /// notice a seat change.
        /// </summary>
        private int _mountedSeat = -1;
        private AvatarGaze _controlledGaze;

        /// <summary>От первого лица.</summary>
        public bool IsFirstPerson { get; private set; }

        private void Awake()
        {
            _table = GetComponent<TableView>();
            _localSeat = GetComponent<ILocalSeat>();

            if (_camera == null)
            {
                _camera = Camera.main;
            }

            // The pose is saved only here, so every return to the overview goes to wherever the
            // camera stood at Awake.
            if (_camera != null)
            {
                _overviewParent = _camera.transform.parent;
                _overviewPosition = _camera.transform.position;
                _overviewRotation = _camera.transform.rotation;
            }
        }

        private void OnEnable()
        {
            ViewpointTour.Ended += ShowOverviewAfterTour;
        }

        private void Update()
        {
            // Место локального игрока сменилось: глаза остались на старом.
            if (IsFirstPerson && LocalSeat() != _mountedSeat)
            {
                // This check runs before the tour check, so a seat change drops first person even
                // while a tour runs; a missing local seat reads as -1 and also counts as a change.
                LeaveFirstPerson();
                return;
            }

            // Во время тура камера занята им.
            if (ViewpointTour.IsActive)
            {
                return;
            }

            if (Keyboard.current != null && Keyboard.current[_toggleKey].wasPressedThisFrame)
            {
                if (IsFirstPerson)
                {
                    LeaveFirstPerson();
                }
                else
                {
                    EnterFirstPerson();
                }

                // Returning skips cursor handling for this frame, so the lock set by
                // EnterFirstPerson or the release by LeaveFirstPerson stays as it is until the
                // next frame.
                return;
            }

            if (IsFirstPerson)
            {
                UpdateCursorCapture();
            }
        }

        // После всех Update: камера встаёт в глаза в конце кадра.
        private void LateUpdate()
        {
            if (_eyeMount != null && _camera != null)
            {
                // The camera is never parented to the mount, so this copy each frame is what makes
                // it follow the avatar's head; it stops as soon as _eyeMount is cleared.
                _camera.transform.SetPositionAndRotation(_eyeMount.position, _eyeMount.rotation);
            }
        }

        private void OnDisable()
        {
            ViewpointTour.Ended -= ShowOverviewAfterTour;

            if (IsFirstPerson)
            {
                LeaveFirstPerson();
            }
            else
            {
                // Outside first person the camera is still put back on the saved pose, undoing any
                // pose it was given while this component was active.
                MoveToOverview();
            }
        }

        /// <summary>Тур кончился — обзор возвращается сам.</summary>
        private void ShowOverviewAfterTour()
        {
            if (!IsFirstPerson)
            {
                MoveToOverview();
            }
        }

        /// <summary>
        /// Курсор: Esc отпускает, клик по полю стола между полосами панелей
        /// забирает.
        /// </summary>
        private void UpdateCursorCapture()
        {
            if (Keyboard.current != null && Keyboard.current.escapeKey.wasPressedThisFrame)
            {
                ReleaseCursor();
                return;
            }

            // While the cursor is locked, clicks are ignored and only Esc above can free it.
            if (Cursor.lockState == CursorLockMode.Locked || Mouse.current == null)
            {
                return;
            }

            float x = Mouse.current.position.ReadValue().x;
            if (Mouse.current.leftButton.wasPressedThisFrame &&
                x > _leftUiStripWidth && x < Screen.width - _uiStripWidth)
            {
                CaptureCursor();
            }
        }

        private void CaptureCursor()
        {
            Cursor.lockState = CursorLockMode.Locked;
            Cursor.visible = false;
        }

        private void ReleaseCursor()
        {
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
        }

        private void EnterFirstPerson()
        {
            int seat = LocalSeat();
            Transform mount = FindMount(seat);
            // With no mount (no local seat, an index out of range, or a figure without the
            // expected child path), the view stays unchanged and IsFirstPerson stays false.
            if (mount == null || _camera == null)
            {
                return;
            }

            _mountedSeat = seat;
            _eyeMount = mount;

            // The camera snaps to the mount at once, so no frame shows the overview pose before
            // LateUpdate takes over.
            _camera.transform.SetPositionAndRotation(mount.position, mount.rotation);

            // Взгляд аватара переходит под управление игрока.
            _controlledGaze = mount.GetComponentInParent<AvatarGaze>();
            if (_controlledGaze != null)
            {
                _controlledGaze.IsControlled = true;
            }

            CaptureCursor();
            IsFirstPerson = true;
        }

        private void LeaveFirstPerson()
        {
            if (_controlledGaze != null)
            {
                _controlledGaze.IsControlled = false;
                _controlledGaze = null;
            }

            // Clearing the mount stops LateUpdate from pulling the camera back into the eyes after
            // MoveToOverview below.
            _eyeMount = null;
            _mountedSeat = -1;

            MoveToOverview();
            ReleaseCursor();
            IsFirstPerson = false;
        }

        private void MoveToOverview()
        {
            if (_camera == null)
            {
                return;
            }

            // worldPositionStays true keeps the world pose through the reparent; the next line
            // then sets the saved world pose directly.
            _camera.transform.SetParent(_overviewParent, true);
            _camera.transform.SetPositionAndRotation(_overviewPosition, _overviewRotation);
        }

        private int LocalSeat()
        {
            return _localSeat != null ? _localSeat.LocalSeatIndex : -1;
        }

        private Transform FindMount(int seat)
        {
            if (seat < 0 || seat >= _table.SeatCount)
            {
                return null;
            }

            Transform figure = _table.GetSeat(seat).transform.Find("Figure");
            // The eye mount is Figure/BodyYaw/CameraPitch under the seat; if either step is
            // missing, the result is null.
            return figure == null ? null : figure.Find("BodyYaw/CameraPitch");
        }
    }
}
