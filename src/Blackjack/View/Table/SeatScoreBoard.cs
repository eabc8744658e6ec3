/*
 * Keeps a floating text label above every seat and above the dealer, showing the occupant's name
 * and the hand totals. Round events arrive through the presentation component's EventReceived, so
 * totals change only as the table shows each event. Each event is folded into a local
 * ClientTableState, and then every label is rebuilt from that state. A seating change triggers the
 * same rebuild so that names are picked up. Labels are created lazily under the seat or dealer
 * anchor, cached by seat index with -1 for the dealer, written only when their text changes, and
 * turned toward the main camera every frame.
 */
using System.Collections.Generic;
using Blackjack.Core.Hands;
using Blackjack.Core.Round;
using Platform.Cards;
using Platform.Core.Seats;
using UnityEngine;

namespace Blackjack.View.Table
{
[RequireComponent(typeof(TableView))]
public sealed class SeatScoreBoard: MonoBehaviour
{
 /// <summary>
 /// Mirror of the round, built only from the events passed in by Apply; it is the sole source of
 /// the label text.
 /// </summary>
 private readonly ClientTableState _state = new ClientTableState();
 private readonly Dictionary<int, TextMesh> _labels = new Dictionary<int, TextMesh>();
 /// <summary>
 /// Last text written for each seat index, so that SetText can skip labels whose text has not
 /// changed.
 /// </summary>
 private readonly Dictionary<int, string> _shown = new Dictionary<int, string>();
 /// <summary>
 /// Reused buffer for DescribeSeat, so a refresh does not allocate a new list.
 /// </summary>
 private readonly List<int> _totals = new List<int>(4);
 [Tooltip("Шрифт надписи; без него в браузере пропадут все символы кроме ASCII.")]
 [SerializeField] private Font _font;
 [Tooltip("Где висит надпись относительно якоря: вверх и назад, за затылок сидящего.")]
 [SerializeField] private Vector3 _offset = new Vector3(0, 0.75f, -0.75f);
 [Tooltip("Размер символа в мире.")]
 [SerializeField] private float _characterSize = 0.02f;
 [SerializeField] private Color _color = new Color(1, 0.95f, 0.6f);
 private TableView _table;
 private IRoundPresentation _presentation;
 private ITableSeating _seating;
 private Camera _camera;

 /// <summary>
 /// Both interfaces are looked up on this same GameObject. Seating is optional, but without a
 /// presentation component the board receives no events at all.
 /// </summary>
 private void Awake()
 {
  _table = GetComponent<TableView>();
  _presentation = GetComponent<IRoundPresentation>();
  _seating = GetComponent<ITableSeating>();
  if (_presentation == null)
   Debug.LogError("SeatScoreBoard: рядом нет очереди показа, суммы обгонят стол.",this);
 }
 private void OnEnable()
 {
  if (_presentation!=null)
   _presentation.EventReceived += Apply;
  if (_seating!=null)
   _seating.SeatsChanged += RefreshLabels;
 }

 private void OnDisable()
 {
  if (_presentation!=null)
   _presentation.EventReceived -= Apply;
  if (_seating!=null)
   _seating.SeatsChanged -= RefreshLabels;
 }
 /// <summary>
 /// Copies the camera's rotation instead of aiming at the camera, so all labels stay parallel to
 /// the screen. Camera.main is retried every frame until one exists.
 /// </summary>
 private void LateUpdate()
 {
  if (_camera==null)
   _camera=Camera.main;
  if (_camera==null)
   return;
  foreach (KeyValuePair<int,TextMesh> pair in _labels)
   pair.Value.transform.rotation=_camera.transform.rotation;
 }

 private void Apply(RoundEvent roundEvent)
 {
  _state.Apply(roundEvent);
  RefreshLabels();
 }
 /// <summary>
 /// Rebuilds seats 0 to SeatCount-1 and then the dealer, and leaves it to SetText to skip the
 /// labels that did not change.
 /// </summary>
 private void RefreshLabels()
 {
  for (int seat=0;seat<_table.SeatCount;seat++)
   SetText(seat,DescribeSeat(seat));
  SetText(RoundEvent.DealerSeatIndex,DescribeDealer());
 }
 /// <summary>
 /// Produces one total per non-empty hand, in hand order. For example, after a split into hands
 /// worth 18 and 21 the line reads "18 / 21", and an empty seat yields an empty string.
 /// </summary>
 private string DescribeSeat(int seatIndex)
 {
  _totals.Clear();
  for (int hand=0;hand<_state.GetHandCount(seatIndex);hand++)
  {
   IReadOnlyList<Card> cards=_state.GetHandCards(seatIndex,hand);
   if (cards.Count>0)
    _totals.Add(HandValue.GetBestValue(cards));
  }
  return WithName(seatIndex,Join(_totals));
 }
 /// <summary>
 /// The name goes on its own line above the totals; if only one part is present, it is returned
 /// without the line break.
 /// </summary>
 private string WithName(int seatIndex,string totals)
 {
  string occupant=_seating==null ? string.Empty : _seating.GetOccupantName(seatIndex);
  if (string.IsNullOrEmpty(occupant))
   return totals;
  if (string.IsNullOrEmpty(totals))
   return occupant;
  return occupant+"\n"+totals;
 }
 /// <summary>
 /// A visible dealer total of 10 with one face-down card reads "10+?". With no dealer cards the
 /// label is empty.
 /// </summary>
 private string DescribeDealer()
 {
  if (_state.DealerCards.Count==0)
   return string.Empty;
  int total=_state.GetVisibleDealerTotal();
  return _state.HiddenDealerCards>0 ? total+"+?" : total.ToString();
 }
 private static string Join(List<int> totals)
 {
  if (totals.Count==0)
   return string.Empty;
  if (totals.Count!=1)
   return string.Join(" / ",totals);
  return totals[0].ToString();
 }
 /// <summary>
 /// The label is null when the seat has no anchor. In that case the text is not recorded, so a
 /// later refresh tries again.
 /// </summary>
 private void SetText(int seatIndex,string text)
 {
  string shown;
  if (_shown.TryGetValue(seatIndex,out shown) && shown==text)
   return;
  TextMesh label=GetLabel(seatIndex);
  if (label==null)
   return;
  label.text=text;
  _shown[seatIndex]=text;
 }
 private TextMesh GetLabel(int seatIndex)
 {
  TextMesh label;
  if (_labels.TryGetValue(seatIndex,out label))
   return label;
  Transform anchor=GetAnchor(seatIndex);
  if (anchor==null)
   return null;
  label=CreateLabel(anchor);
  _labels[seatIndex]=label;
  return label;
 }
 private TextMesh CreateLabel(Transform anchor)
 {
  GameObject host=new GameObject("Score");
  host.transform.SetParent(anchor,false);
  host.transform.localPosition=_offset;
  TextMesh label=host.AddComponent<TextMesh>();
  label.characterSize=_characterSize;
  // A large font size combined with a small character size keeps the glyphs sharp in world space.
  label.fontSize=96;
  label.anchor=TextAnchor.MiddleCenter;
  label.alignment=TextAlignment.Center;
  label.color=_color;
  label.font=GetFont();
  // The renderer draws with the font's own material, which holds the glyph texture for the chosen
  // font.
  host.GetComponent<MeshRenderer>().sharedMaterial=label.font.material;
  return label;
 }
 private Font GetFont()
 {
  if (_font!=null)
   return _font;
  Debug.LogError("SeatScoreBoard: шрифт не задан, взят встроенный - он умеет только ASCII.",this);
  return Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
 }
 /// <summary>
 /// -1 maps to the dealer anchor; any other index outside the table gives null, and that seat gets
 /// no label.
 /// </summary>
 private Transform GetAnchor(int seatIndex)
 {
  if (seatIndex==RoundEvent.DealerSeatIndex)
   return _table.DealerAnchor;
  if (seatIndex<0 || seatIndex>=_table.SeatCount)
   return null;
  return _table.GetSeat(seatIndex).transform;
 }
}
}
