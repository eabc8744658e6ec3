/*
 * Builds and exposes the child anchors of one seat: a bet box in front of it and a row of hand
 * anchors for split hands. Build can be called repeatedly; it reuses the serialized children that
 * already exist and only adds what is missing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Blackjack.View.Table
{
public sealed class SeatView: MonoBehaviour
{
 [SerializeField, HideInInspector] private Transform _betBox;
 [SerializeField, HideInInspector] private List<Transform> _handAnchors=new List<Transform>();
 [SerializeField, HideInInspector] private int _index;
 public int Index { get { return _index; } }
 public Transform BetBox { get { return _betBox; } }
 public IReadOnlyList<Transform> HandAnchors { get { return _handAnchors; } }
 /// <summary>
 /// A maxHands below 1 is rejected before anything is changed.
 /// </summary>
 public void Build(int index,int maxHands,float betBoxDistance,float handSpacing)
 {
  if (maxHands<1)
   throw new ArgumentOutOfRangeException("maxHands",maxHands,"У места должна быть хотя бы одна рука.");
  _index=index;
  name=string.Format("Seat_{0}",index);
  EnsureBetBox(betBoxDistance);
  EnsureHandAnchors(maxHands,handSpacing);
 }
 public Transform GetHandAnchor(int handIndex)
 {
  if (handIndex<0 || handIndex>=_handAnchors.Count)
   throw new ArgumentOutOfRangeException("handIndex",handIndex,string.Format("У места {0} точек раздачи {1}.",Index,_handAnchors.Count));
  return _handAnchors[handIndex];
 }
 private void EnsureBetBox(float betBoxDistance)
 {
  if (_betBox==null)
   _betBox=CreateAnchor("BetBox");
  _betBox.localPosition=Vector3.forward*betBoxDistance;
 }
 /// <summary>
 /// Anchors beyond maxHands are deactivated rather than destroyed, so a later Build with a larger
 /// count reactivates them. Each anchor sits handSpacing further along local X; for example, a
 /// spacing of 0.2 puts Hand_2 at x 0.4.
 /// </summary>
 private void EnsureHandAnchors(int maxHands,float handSpacing)
 {
  while (_handAnchors.Count<maxHands)
   _handAnchors.Add(CreateAnchor(string.Format("Hand_{0}",_handAnchors.Count)));
  for (int i=0;i<_handAnchors.Count;i++)
  {
   _handAnchors[i].gameObject.SetActive(i<maxHands);
   _handAnchors[i].localPosition=GetHandOffset(i,handSpacing);
  }
 }
 private static Vector3 GetHandOffset(int handIndex,float handSpacing)
 {
  return new Vector3(handIndex*handSpacing,0f,0f);
 }
 /// <summary>
 /// The anchor is parented with worldPositionStays false, so it starts at the seat's own origin.
 /// </summary>
 private Transform CreateAnchor(string anchorName)
 {
  Transform anchor=new GameObject(anchorName).transform;
  anchor.SetParent(transform,false);
  return anchor;
 }
}
}
