using System;
using UnityEngine;

namespace Blackjack.View.Table
{
    /// <summary>
    /// Полукруглая расстановка мест: дилер напротив по центру, места веером
    /// по дуге. Радиус считается так, чтобы зазор между стульями был не
    /// меньше задуманного и одинаковый по всей дуге, а не только у первого.
    ///
    /// Чистая математика без ссылок на сцену.
    /// </summary>
    public static class TableLayout
    {
        public const float DefaultArcDegrees = 160f;

        /// <summary>
        /// Угол места на дуге, градусы: 0 — середина дуги, отрицательные
        /// углы по одну сторону от середины, положительные по другую.
        /// </summary>
        public static float GetSeatAngle(int seatIndex, int seatCount, float arcDegrees = DefaultArcDegrees)
        {
            RequireValidSeat(seatIndex, seatCount);

            if (seatCount == 1)
            {
                return 0f;
            }

            // Seats include both arc ends: 5 seats on 160° are 40° apart, from -80° to 80°.
            float step = arcDegrees / (seatCount - 1);
            return (-arcDegrees * 0.5f) + (step * seatIndex);
        }

        /// <summary>
        /// Радиус, на котором соседние стулья отстоят ровно на
        /// <paramref name="minSeatSpacing"/>, но не меньше
        /// <paramref name="minRadius"/>.
        /// </summary>
        public static float GetRadius(
            int seatCount,
            float minSeatSpacing,
            float minRadius,
            float arcDegrees = DefaultArcDegrees)
        {
            if (seatCount < 1)
            {
                throw new ArgumentOutOfRangeException(
                    "seatCount",
                    seatCount,
                    "Мест должно быть хотя бы одно.");
            }

            if (seatCount == 1)
            {
                return minRadius;
            }

            // Half of the angle between neighbours. The chord between them is 2r·sin(half), which
            // is solved for r.
            float halfArcRadians = (arcDegrees / (seatCount - 1)) * 0.5f * Mathf.Deg2Rad;
            // With 5 seats on 160° and a spacing of 0.8, half is 20°, so r = 0.8 / (2·0.342) ≈
            // 1.17.
            float fromSpacing = minSeatSpacing / (2f * Mathf.Sin(halfArcRadians));
            return Mathf.Max(minRadius, fromSpacing);
        }

        /// <summary>
        /// Горизонтальный вектор от центра стола к месту на дуге заданного радиуса.
        /// </summary>
        public static Vector3 GetSeatOffset(
            int seatIndex,
            int seatCount,
            float radius,
            float arcDegrees = DefaultArcDegrees)
        {
            float angle = GetSeatAngle(seatIndex, seatCount, arcDegrees);
            // A rotation around Y that turns forward toward the seat's angle.
            Quaternion rotationMatrix = Quaternion.Euler(0f, angle, 0f);

            // Угол 0 смотрит вдоль Vector3.forward.
            return (rotationMatrix * Vector3.forward) * radius;
        }

        /// <summary>
        /// Поворот якоря места: «вперёд» в локальных координатах указывает
        /// от места к центру стола, то есть к дилеру.
        /// </summary>
        public static Quaternion GetSeatRotation(Vector3 seatOffset)
        {
            // The offset is measured from the table centre, so its negation points from the seat
            // to the dealer.
            Vector3 toDealer = -seatOffset;
            toDealer.y = 0f;

            // A zero radius puts every seat at the centre, where LookRotation has no direction to
            // face.
            if (toDealer.sqrMagnitude < Mathf.Epsilon)
            {
                throw new ArgumentException(
                    "Место стоит в центре стола: направление на дилера не определено.",
                    "seatOffset");
            }

            return Quaternion.LookRotation(toDealer, Vector3.up);
        }

        private static void RequireValidSeat(int seatIndex, int seatCount)
        {
            if (seatCount < 1)
            {
                throw new ArgumentOutOfRangeException(
                    "seatCount",
                    seatCount,
                    "Мест должно быть хотя бы одно.");
            }

            if (seatIndex < 0 || seatIndex >= seatCount)
            {
                throw new ArgumentOutOfRangeException(
                    "seatIndex",
                    seatIndex,
                    string.Format("Мест за столом {0}.", seatCount));
            }
        }
    }
}
