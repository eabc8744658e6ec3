/*
 * Turns round events into card movement on the table. Events from the neighbouring
 * IRoundEventSource are queued in a PresentationQueue. Each Update first advances the single card
 * in flight and then ticks the queue, which calls Show for each event it releases and also raises
 * the EventReceived that this class forwards to other components. Cards come from a CardPool and
 * are tracked per seat and hand, with the dealer at seat index -1. Only one card flies at a time:
 * starting a new flight snaps the previous card to its target, and while the queue is catching up,
 * cards are placed directly. A placed bet is stacked as chips from a ChipPool on the seat's bet
 * box, and the seat's figure plays the gesture SeatAnimationMap gives for an action or an outcome.
 */
using System;
using System.Collections.Generic;
using Blackjack.Core.Round;
using Blackjack.View.Avatars;
using Blackjack.View.Chips;
using Platform.Cards;
using Platform.View.Avatars;
using Platform.View.Cards;
using UnityEngine;

namespace Blackjack.View.Table
{
[RequireComponent(typeof(TableView))]
public sealed class TableCardPresenter: MonoBehaviour,IRoundPresentation
{
 /// <summary>
 /// Cards on the table, keyed by MakeKey(seat, hand) and kept in deal order; a card's list index is
 /// the slot used to place it.
 /// </summary>
 private readonly Dictionary<int,List<CardView>> _cardsInHand=new Dictionary<int,List<CardView>>();
 [SerializeField] private CardPool _pool;
 /// <summary>Chips of the bets, stacked on each seat's bet box.</summary>
 [SerializeField] private ChipPool _chips;
 private readonly List<int> _chipStack=new List<int>();
 [SerializeField] private float _flightSeconds=0.35f;
 [SerializeField] private float _cardStep=0.03f;
 [SerializeField] private float _cardLift=0.003f;
 private TableView _table;
 private IRoundEventSource _source;
 private PresentationQueue _queue;
 private CardView _flying;
 /// <summary>
 /// The last card dealt face down, waiting for HoleCardRevealed; it is cleared on reveal or when
 /// a new game starts.
 /// </summary>
 private CardView _holeCard;
 private Vector3 _flightFrom;
 private Vector3 _flightTo;
 private Quaternion _flightRotation;
 private float _flightProgress;

 /// <summary>
 /// Subscribers are attached to the queue, so they see each event when it is shown rather than when
 /// it arrives.
 /// </summary>
 public event Action<RoundEvent> EventReceived
 {
  add { Queue.EventShown+=value; }
  remove { Queue.EventShown-=value; }
 }

 public bool IsAnimating { get { return _flying!=null; } }
 public int PendingCount { get { return Queue.PendingCount; } }
 /// <summary>
 /// The queue is created on first use, so OnEnable, or a subscriber added before Awake, still finds
 /// it.
 /// </summary>
 private PresentationQueue Queue { get { return _queue ?? (_queue=CreateQueue()); } }

 private void Awake()
 {
  _table=GetComponent<TableView>();
  _source=GetComponent<IRoundEventSource>();
  if (_source==null)
   Debug.LogError("TableCardPresenter: рядом нет источника событий раунда.",this);
 }
 private void OnEnable()
 {
  if (_source!=null)
   _source.EventReceived+=Queue.Enqueue;
 }

 private void OnDisable()
 {
  if (_source!=null)
   _source.EventReceived-=Queue.Enqueue;
 }
 private void Update()
 {
  if (_flying!=null)
   AdvanceFlight();
  Queue.Tick(Time.deltaTime);
 }
 private PresentationQueue CreateQueue()
 {
  PresentationQueue queue=new PresentationQueue(0f,0f);
  queue.EventShown+=Show;
  return queue;
 }
 private void Show(RoundEvent roundEvent)
 {
  PlayGesture(roundEvent);
  switch (roundEvent.Type)
  {
  case RoundEventType.RoundStarted:
   ClearTable();
   break;
  case RoundEventType.BetPlaced:
   StackChips(roundEvent.SeatIndex,roundEvent.Amount);
   break;
  case RoundEventType.CardDealt:
   DealCard(roundEvent);
   break;
  case RoundEventType.HoleCardRevealed:
   RevealHoleCard(roundEvent.Card);
   break;
  case RoundEventType.HandSplit:
   SplitHand(roundEvent.SeatIndex,roundEvent.HandIndex);
   break;
  }
 }
 /// <summary>
 /// The last card of the source hand becomes the first card of the next free hand, as found by
 /// CountHands. For example, a seat with only hand 0, holding two cards, moves its second card to
 /// hand 1, slot 0. The card is moved at once, without a flight.
 /// </summary>
 private void SplitHand(int seatIndex,int sourceHandIndex)
 {
  List<CardView> source=GetHandCards(seatIndex,sourceHandIndex);
  if (source.Count==0)
   return;
  CardView card=source[source.Count-1];
  source.RemoveAt(source.Count-1);
  int newHand=CountHands(seatIndex);
  GetHandCards(seatIndex,newHand).Add(card);
  Transform anchor=GetAnchor(seatIndex,newHand);
  if (anchor!=null)
   card.transform.SetPositionAndRotation(GetCardPosition(anchor,0),anchor.rotation);
 }
 /// <summary>
 /// Counts consecutive non-empty hands from 0 upward and stops at the first hand that is missing or
 /// empty.
 /// </summary>
 private int CountHands(int seatIndex)
 {
  int count=0;
  List<CardView> cards;
  while (_cardsInHand.TryGetValue(MakeKey(seatIndex,count),out cards) && cards.Count>0)
   count++;
  return count;
 }
 private void ClearTable()
 {
  // The flying card is dropped without calling FinishFlight, because it is about to go back to the
  // pool.
  _flying=null;
  _pool.ReturnAll();
  _chips.ReturnAll();
  _cardsInHand.Clear();
  _holeCard=null;
 }
 /// <summary>
 /// The bet is laid on the seat's bet box as chips, largest at the bottom.
 /// </summary>
 private void StackChips(int seatIndex,int amount)
 {
  if (seatIndex<0 || seatIndex>=_table.SeatCount)
   return;
  Transform box=_table.GetSeat(seatIndex).BetBox;
  ChipDenominations.Split(amount,ChipDenominations.Default,_chipStack);
  for (int i=0;i<_chipStack.Count;i++)
  {
   ChipView chip=_chips.Take();
   chip.SetDenomination(_chipStack[i],ChipColor(_chipStack[i]));
   chip.transform.SetPositionAndRotation(box.position+Vector3.up*(i*_chips.ChipHeight),box.rotation);
  }
 }
 private static Color ChipColor(int denomination)
 {
  switch (denomination)
  {
  case 100: return Color.black;
  case 25: return new Color(0.1f,0.6f,0.2f);
  case 10: return new Color(0.1f,0.3f,0.9f);
  case 5: return new Color(0.8f,0.1f,0.1f);
  default: return Color.white;
  }
 }
 /// <summary>
 /// The figure on the seat plays the gesture of an action or a hand outcome.
 /// </summary>
 private void PlayGesture(RoundEvent roundEvent)
 {
  SeatGesture gesture=SeatAnimationMap.GetGesture(roundEvent);
  if (gesture==SeatGesture.None || roundEvent.SeatIndex<0 || roundEvent.SeatIndex>=_table.SeatCount)
   return;
  Transform figure=_table.GetSeat(roundEvent.SeatIndex).transform.Find("Figure");
  ISeatAvatar avatar=figure==null ? null : figure.GetComponentInChildren<ISeatAvatar>();
  if (avatar!=null)
   avatar.Play(gesture);
 }
 private void DealCard(RoundEvent roundEvent)
 {
  Transform anchor=GetAnchor(roundEvent.SeatIndex,roundEvent.HandIndex);
  if (anchor==null)
   return;
  List<CardView> hand=GetHandCards(roundEvent.SeatIndex,roundEvent.HandIndex);
  int slot=hand.Count;
  CardView card=_pool.Take();
  hand.Add(card);
  if (roundEvent.HasCard)
   card.SetCard(roundEvent.Card.Rank,roundEvent.Card.Suit);
  else
   _holeCard=card;
  // A face-down card is flipped 180 degrees around the anchor's X axis.
  Quaternion rotation=roundEvent.HasCard ? anchor.rotation : anchor.rotation*Quaternion.Euler(180f,0f,0f);
  StartFlight(card,anchor,slot,rotation);
 }
 private void RevealHoleCard(Card card)
 {
  if (_holeCard==null)
   return;
  _holeCard.SetCard(card.Rank,card.Suit);
  _holeCard.transform.rotation=_table.DealerAnchor.rotation;
  // A hole card still in flight lands face up too.
  if (_flying==_holeCard)
   _flightRotation=_table.DealerAnchor.rotation;
  _holeCard=null;
 }
 private void StartFlight(CardView view,Transform anchor,int slot,Quaternion rotation)
 {
  FinishFlight();
  _flightFrom=_table.ShoeAnchor.position;
  _flightTo=GetCardPosition(anchor,slot);
  _flightRotation=rotation;
  // While the queue replays a backlog, the card is put straight on its spot and no flight starts.
  if (_queue.IsCatchingUp)
  {
   view.transform.SetPositionAndRotation(_flightTo,_flightRotation);
   return;
  }
  view.transform.SetPositionAndRotation(_flightFrom,_flightRotation);
  _flying=view;
  _flightProgress=0f;
 }
 private Vector3 GetCardPosition(Transform anchor,int slot)
 {
  // Each slot shifts along the anchor's right and rises slightly, so later cards lie above earlier
  // ones. With the defaults, slot 2 sits 0.06 to the right and 0.009 up.
  return anchor.position+anchor.right*(slot*_cardStep)+Vector3.up*((slot+1)*_cardLift);
 }
 private void AdvanceFlight()
 {
  // Progress grows by frame time divided by the flight length, which is held to at least 0.01 s to
  // avoid dividing by zero; the default 0.35 s takes about 21 frames at 60 fps. Only the position
  // is interpolated, because the rotation was set when the flight started.
  _flightProgress+=Time.deltaTime/Mathf.Max(0.01f,_flightSeconds);
  if (_flightProgress>=1f)
  {
   FinishFlight();
   return;
  }
  _flying.transform.position=Vector3.Lerp(_flightFrom,_flightTo,_flightProgress);
 }
 private void FinishFlight()
 {
  if (_flying==null)
   return;
  _flying.transform.SetPositionAndRotation(_flightTo,_flightRotation);
  _flying=null;
 }
 private Transform GetAnchor(int seatIndex,int handIndex)
 {
  if (seatIndex==RoundEvent.DealerSeatIndex)
   return _table.DealerAnchor;
  if (seatIndex<0 || seatIndex>=_table.SeatCount)
   return null;
  SeatView seat=_table.GetSeat(seatIndex);
  // Hand indices beyond the seat's anchors all share its last anchor.
  int clamped=Mathf.Clamp(handIndex,0,seat.HandAnchors.Count-1);
  return seat.GetHandAnchor(clamped);
 }
 private List<CardView> GetHandCards(int seatIndex,int handIndex)
 {
  int key=MakeKey(seatIndex,handIndex);
  List<CardView> cards;
  if (!_cardsInHand.TryGetValue(key,out cards))
  {
   cards=new List<CardView>(4);
   _cardsInHand[key]=cards;
  }
  return cards;
 }
 private static int MakeKey(int seatIndex,int handIndex)
 {
  // Keys stay distinct while a seat has fewer than 16 hands. For example, seat 2 hand 1 gives 33,
  // and the dealer's hand 0 gives -16.
  const int maximumHandsPerSeat=16;
  return seatIndex*maximumHandsPerSeat+handIndex;
 }
}
}
