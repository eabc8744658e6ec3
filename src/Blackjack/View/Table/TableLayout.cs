/*
 * Lays seats out on an arc around the table centre and turns each seat to face that centre.
 */
using System;
using UnityEngine;

namespace Blackjack.View.Table
{
public static class TableLayout
{
 public const float DefaultArcDegrees=160f;
 /// <summary>
 /// Seats are spread evenly over the arc, centred on forward. For example, 5 seats over 160 degrees
 /// get -80, -40, 0, 40 and 80, and a single seat sits at 0.
 /// </summary>
 public static float GetSeatAngle(int seatIndex,int seatCount,float arcDegrees=DefaultArcDegrees)
 {
  RequireValidSeat(seatIndex,seatCount);
  if (seatCount==1)
   return 0f;
  float step=arcDegrees/(seatCount-1);
  return -arcDegrees*0.5f+step*seatIndex;
 }

 /// <summary>
 /// Neighbouring seats one angular step apart are separated by a chord of 2r·sin(step/2), so r is
 /// solved from the minimum spacing. For example, 5 seats with a step of 40 degrees and a spacing
 /// of 0.7 give about 1.02, which is raised to minRadius if that is larger.
 /// </summary>
 public static float GetRadius(int seatCount,float minSeatSpacing,float minRadius,float arcDegrees=DefaultArcDegrees)
 {
  if (seatCount<1)
   throw new ArgumentOutOfRangeException("seatCount",seatCount,"Мест должно быть хотя бы одно.");
  if (seatCount==1)
   return minRadius;
  float halfStep=arcDegrees/(seatCount-1)*0.5f*Mathf.Deg2Rad;
  float byGap=minSeatSpacing/(2f*Mathf.Sin(halfStep));
  return Mathf.Max(minRadius,byGap);
 }

 public static Vector3 GetSeatOffset(int seatIndex,int seatCount,float radius,float arcDegrees=DefaultArcDegrees)
 {
  float angle=GetSeatAngle(seatIndex,seatCount,arcDegrees);
  return Quaternion.Euler(0f,angle,0f)*Vector3.forward*radius;
 }

 /// <summary>
 /// Height is ignored, so seats only turn around the vertical axis toward the centre.
 /// </summary>
 public static Quaternion GetSeatRotation(Vector3 seatOffset)
 {
  Vector3 towardTable=-seatOffset;
  towardTable.y=0f;
  if (towardTable.sqrMagnitude<Mathf.Epsilon)
   throw new ArgumentException("Место стоит в центре стола: направление на дилера не определено.","seatOffset");
  return Quaternion.LookRotation(towardTable,Vector3.up);
 }

 private static void RequireValidSeat(int seatIndex,int seatCount)
 {
  if (seatCount<1)
   throw new ArgumentOutOfRangeException("seatCount",seatCount,"Мест должно быть хотя бы одно.");
  if (seatIndex<0 || seatIndex>=seatCount)
   throw new ArgumentOutOfRangeException("seatIndex",seatIndex,string.Format("Мест за столом {0}.",seatCount));
 }
}
}
