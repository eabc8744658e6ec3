/*
 * Places the occupant figure at each seat and at the dealer, plus a chair at seats, as children of
 * the given anchor named "Figure" and "Chair". They are created on the first call and found again
 * by name afterwards, so repeated calls move existing objects instead of duplicating them. With a
 * character prefab, the figure is instantiated and set by offset and yaw. Without one, a mesh with
 * the shared material stands on the floor behind the anchor.
 */
using System;
using UnityEngine;

namespace Blackjack.View.Table
{
    /// <summary>
    /// Фигуры у мест и у дилера: персонаж из префаба или, без него,
    /// меш-болванка, а у мест ещё и кресло. Всё создаётся дочерними объектами
    /// якоря и поворачивается вместе с ним; доворот персонажа только добавляется
    /// к повороту якоря.
    /// </summary>
    [Serializable]
    public sealed class TableFigures
    {
        [Tooltip("Персонаж, садящийся за место. Не задан — встанет меш-болванка.")]
        [SerializeField]
        private GameObject _characterPrefab;

        [Tooltip("Доворот персонажа вокруг вертикали, градусы.")]
        [SerializeField]
        private float _characterYaw;

        [Tooltip("Смещение персонажа от якоря места: X вбок, Y вниз к полу, Z назад от стола.")]
        [SerializeField]
        private Vector3 _characterOffset = new Vector3(0f, -0.77f, -0.55f);

        [Tooltip("Смещение дилера от его якоря.")]
        [SerializeField]
        private Vector3 _dealerOffset = new Vector3(0f, -0.77f, -0.6f);

        [Tooltip("Цвет дилера: он один за столом не игрок, и это должно быть видно сразу.")]
        [SerializeField]
        private Color _dealerTint = new Color(0.45f, 0.6f, 1f);

        [SerializeField]
        private Mesh _playerMesh;

        [SerializeField]
        private Mesh _chairMesh;

        [SerializeField]
        private Mesh _dealerMesh;

        [SerializeField]
        private Material _material;

        [Tooltip("Насколько болванка игрока стоит позади якоря места.")]
        [SerializeField]
        private float _seatDistance = 0.55f;

        [Tooltip("Насколько болванка дилера стоит позади его якоря.")]
        [SerializeField]
        private float _dealerDistance = 0.6f;

        [Tooltip("Высота столешницы: якоря лежат на ней, а болванки стоят на полу.")]
        [SerializeField]
        private float _tableHeight = 0.77f;

        public void PlaceAtSeat(Transform seat)
        {
            PlaceOccupant(seat, _playerMesh, _characterOffset, _seatDistance);
            // The chair is always the mesh version, with or without a character prefab.
            Place(seat, _chairMesh, "Chair", _seatDistance);
        }

        public void PlaceAtDealer(Transform dealer)
        {
            PlaceOccupant(dealer, _dealerMesh, _dealerOffset, _dealerDistance);
            // The tint goes to whichever Figure child exists, prefab instance or fallback mesh.
            FigureTint.Apply(dealer.Find("Figure"), _dealerTint);
        }

        /// <summary>
        /// Переставляет уже созданные фигуру и кресло по текущим смещениям,
        /// ничего не создавая заново. Фигуру двигает, только если задан префаб.
        /// </summary>
        public void Reposition(Transform anchor, bool isDealer)
        {
            if (anchor == null)
            {
                return;
            }

            var figure = anchor.Find("Figure");

            // A mesh-based figure keeps the position it was placed at; only prefab figures take
            // the current offset and yaw.
            if (figure != null && _characterPrefab != null)
            {
                figure.localPosition = isDealer ? _dealerOffset : _characterOffset;
                figure.localRotation = Quaternion.Euler(0f, _characterYaw, 0f);
            }

            var chair = anchor.Find("Chair");

            if (chair != null)
            {
                // Same formula as Place, so the chair lands where PlaceAtSeat would put it with
                // the current values.
                chair.localPosition = new Vector3(0f, -_tableHeight, -_seatDistance);
            }
        }

        private void PlaceOccupant(
            Transform anchor,
            Mesh fallbackMesh,
            Vector3 offset,
            float fallbackDistance)
        {
            // Without a prefab, the offset and yaw are ignored and the figure uses the fallback
            // mesh and distance.
            if (_characterPrefab == null)
            {
                Place(anchor, fallbackMesh, "Figure", fallbackDistance);
                return;
            }

            Transform figure = anchor.Find("Figure");

            // Any existing child named Figure is reused as it is, whichever way it was made.
            if (figure == null)
            {
                figure = UnityEngine.Object.Instantiate(_characterPrefab, anchor).transform;
                figure.name = "Figure";
            }

            figure.localPosition = offset;
            figure.localRotation = Quaternion.Euler(0f, _characterYaw, 0f);
        }

        private void Place(Transform anchor, Mesh mesh, string childName, float distance)
        {
            // A missing mesh or material creates nothing and reports nothing.
            if (mesh == null || _material == null)
            {
                return;
            }

            Transform figure = anchor.Find(childName) ?? CreateFigure(anchor, mesh, childName);
            // With the defaults, height 0.77 and seat distance 0.55 give a local position of (0,
            // -0.77, -0.55): down from the tabletop to the floor and back from the table.
            figure.localPosition = new Vector3(0f, -_tableHeight, -distance);
            figure.localRotation = Quaternion.identity;
        }

        private Transform CreateFigure(Transform anchor, Mesh mesh, string childName)
        {
            var figure = new GameObject(childName);
            figure.transform.SetParent(anchor, false);

            var filter = figure.AddComponent<MeshFilter>();
            // Mesh and material are assigned as shared assets, not per-figure copies.
            filter.sharedMesh = mesh;

            var renderer = figure.AddComponent<MeshRenderer>();
            renderer.sharedMaterial = _material;

            return figure.transform;
        }
    }
}
