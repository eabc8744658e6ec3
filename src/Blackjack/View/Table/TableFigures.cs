/*
 * Places a figure and a chair behind a seat or dealer anchor, as children named "Figure" and
 * "Chair". Existing children are found by name and reused, so placement can be repeated safely.
 * With a character prefab set, one instance is spawned and positioned by the configured offset and
 * yaw. Without a prefab, a mesh figure is built from the player or dealer mesh and the shared
 * material. Reposition reapplies offsets and scale to children that already exist.
 */
using System;
using UnityEngine;

namespace Blackjack.View.Table
{
[Serializable]
public sealed class TableFigures
{
 [Tooltip("Смещение персонажа от якоря места: X вбок, Y вниз к полу, Z назад от стола.")]
 [SerializeField] private Vector3 _characterOffset=new Vector3(0, -0.77f, -0.55f);
 [Tooltip("Смещение дилера от его якоря.")]
 [SerializeField] private Vector3 _dealerOffset=new Vector3(0, -0.77f, -0.6f);
 [Tooltip("Персонаж, садящийся за место. Не задан — встанет меш-болванка.")]
 [SerializeField] private GameObject _characterPrefab;
 [Tooltip("Цвет дилера: он один за столом не игрок, и это должно быть видно сразу.")]
 [SerializeField] private Color _dealerTint=new Color(0.45f, 0.6f, 1f);
 [Tooltip("Масштаб кресла: сиденье подогнано под низ таза сидящего персонажа.")]
 [SerializeField, Min(0.1f)] private float _chairScale=1f;
 [Tooltip("Доворот персонажа вокруг вертикали, градусы.")]
 [SerializeField] private float _characterYaw;
 [SerializeField] private Mesh _playerMesh;
 [SerializeField] private Mesh _chairMesh;
 [SerializeField] private Mesh _dealerMesh;
 [SerializeField] private Material _material;
 [Tooltip("Насколько болванка игрока стоит позади якоря места.")]
 [SerializeField] private float _seatDistance=0.55f;
 [Tooltip("Насколько болванка дилера стоит позади его якоря.")]
 [SerializeField] private float _dealerDistance=0.6f;
 [Tooltip("Высота столешницы: якоря лежат на ней, а болванки стоят на полу.")]
 [SerializeField] private float _tableHeight=0.77f;
 [Tooltip("Материал кресла: у него своя текстура, не общая с болванками.")]
 [SerializeField] private Material _chairMaterial;

 public void PlaceAtSeat(Transform seat)
 {
  PlaceOccupant(seat,_playerMesh,_characterOffset,_seatDistance);
  PlaceChair(seat,_seatDistance);
 }
 /// <summary>
 /// The dealer is tinted after placement; the tint goes to whatever child is named Figure.
 /// </summary>
 public void PlaceAtDealer(Transform dealer)
 {
  PlaceOccupant(dealer,_dealerMesh,_dealerOffset,_dealerDistance);
  PlaceChair(dealer,_dealerDistance);
  FigureTint.Apply(dealer.Find("Figure"),_dealerTint);
 }
 /// <summary>
 /// A fallback mesh figure is left where it is; only a prefab figure and the chair are moved.
 /// </summary>
 public void Reposition(Transform anchor,bool isDealer)
 {
  if (anchor==null)
   return;
  Transform occupant=anchor.Find("Figure");
  if (occupant!=null && _characterPrefab!=null)
  {
   occupant.localPosition=isDealer ? _dealerOffset : _characterOffset;
   occupant.localRotation=Quaternion.Euler(0f,_characterYaw,0f);
  }
  Transform chair=anchor.Find("Chair");
  if (chair!=null)
  {
   chair.localPosition=new Vector3(0f,-_tableHeight,-(isDealer ? _dealerDistance : _seatDistance));
   chair.localScale=Vector3.one*_chairScale;
  }
 }
 private void PlaceChair(Transform anchor,float distance)
 {
  Place(anchor,_chairMesh,_chairMaterial,"Chair",distance);
  Transform chair=anchor.Find("Chair");
  if (chair!=null)
   chair.localScale=Vector3.one*_chairScale;
 }
 /// <summary>
 /// With no prefab, the fallback mesh stands fallbackDistance behind the anchor, and offset is not
 /// used.
 /// </summary>
 private void PlaceOccupant(Transform anchor,Mesh fallbackMesh,Vector3 offset,float fallbackDistance)
 {
  if (_characterPrefab==null)
  {
   Place(anchor,fallbackMesh,_material,"Figure",fallbackDistance);
   return;
  }
  Transform occupant=anchor.Find("Figure");
  if (occupant==null)
  {
   // The prefab is instantiated as a child of the anchor and renamed, so that later calls find it.
   occupant=UnityEngine.Object.Instantiate(_characterPrefab,anchor).transform;
   occupant.name="Figure";
  }
  occupant.localPosition=offset;
  occupant.localRotation=Quaternion.Euler(0f,_characterYaw,0f);
 }
 /// <summary>
 /// Nothing is created when the mesh or the material is missing. Otherwise the child is placed at
 /// (0, -_tableHeight, -distance) with no rotation; for example, a seat with the defaults gets (0,
 /// -0.77, -0.55).
 /// </summary>
 private void Place(Transform anchor,Mesh mesh,Material material,string childName,float distance)
 {
  if (mesh==null || material==null)
   return;
  Transform figure=anchor.Find(childName) ?? CreateFigure(anchor,mesh,material,childName);
  figure.localPosition=new Vector3(0f,-_tableHeight,-distance);
  figure.localRotation=Quaternion.identity;
 }
 /// <summary>
 /// SetParent with false keeps the local placement, and the mesh and material are assigned through
 /// the shared properties.
 /// </summary>
 private Transform CreateFigure(Transform anchor,Mesh mesh,Material material,string childName)
 {
  GameObject host=new GameObject(childName);
  Transform transform=host.transform;
  transform.SetParent(anchor,false);
  host.AddComponent<MeshFilter>().sharedMesh=mesh;
  host.AddComponent<MeshRenderer>().sharedMaterial=material;
  return transform;
 }
}
}
