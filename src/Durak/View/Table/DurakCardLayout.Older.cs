using UnityEngine;

namespace Durak.View.Table
{
    /// <summary>Геометрия карт на столе: пары атаки и отбоя, колода, козырь, отбой и веер в руке.</summary>
    public static class DurakCardLayout
    {
        public const float CardWidth = 0.126f;
        public const float CardLength = 0.18f;

        /// <summary>Сколько пар лежит в ряд.</summary>
        public const int PairsPerRow = 3;

        /// <summary>Насколько колода отстоит от центра стола вбок, в метрах.</summary>
        public const float PileOffset = 0.45f;

        private const float Layer = 0.002f;
        private const float HeldLayer = 0.001f;

        // Шаг между парами в ряду и между рядами, в метрах.
        private const float PairColumn = 0.16f;
        private const float PairRow = 0.25f;

        /// <summary>
        /// Атакующая карта пары: до <see cref="PairsPerRow"/> пар в ряду, ряд по центру.
        /// </summary>
        public static Pose PairAttack(int pair, int pairCount, float tableHeight)
        {
            int row = pair / PairsPerRow;
            // The last row may be partial. For 5 pairs, row 1 holds 2 and gets centred on its own.
            int rowCount = Mathf.Min(PairsPerRow, pairCount - row * PairsPerRow);
            // Columns are centred on the row. With 3 in a row the offsets are -0.16, 0 and 0.16.
            // With 2 they are -0.08 and 0.08.
            float column = (pair % PairsPerRow - (rowCount - 1) / 2f) * PairColumn;
            // With more than one row the first sits at +0.125 and the second at -0.125, so the two
            // rows are centred around zero. Pair counts above 6 keep stepping further in -z.
            float z = (pairCount > PairsPerRow ? PairRow / 2f : 0f) - row * PairRow;
            return new Pose(new Vector3(column, tableHeight + Layer, z), Quaternion.identity);
        }

        /// <summary>Отбивающая карта лежит поверх атакующей, чуть сдвинута и повёрнута.</summary>
        public static Pose PairDefense(int pair, int pairCount, float tableHeight) =>
            new Pose(
                PairAttack(pair, pairCount, tableHeight).position + new Vector3(0.025f, Layer, -0.035f),
                Quaternion.Euler(0f, 12f, 0f));

        private static readonly Quaternion FaceDown = Quaternion.Euler(0, 0, 180);

        /// <summary>Колода: справа, лицом вниз, стопкой.</summary>
        public static Pose DeckCard(int layer, float tableHeight) =>
            new Pose(new Vector3(PileOffset, tableHeight + Layer * (layer + 2), 0f), FaceDown);

        /// <summary>Козырь рядом с колодой: боком на столе.</summary>
        public static Pose TrumpCard(float tableHeight) =>
            new Pose(new Vector3(0.39f, tableHeight + Layer, 0f), Quaternion.Euler(0, 90f, 0));

        /// <summary>Отбой: слева, лицом вниз, с разворотом, зависящим от слоя.</summary>
        public static Pose DiscardCard(int layer, float tableHeight)
        {
            // This is a repeatable jitter with no randomness. Layers 0, 1 and 2 give -15, 7 and -1
            // degrees, so the pile looks the same on every redraw.
            float rotation = (layer * 37) % 30 - 15f;
            return new Pose(
                new Vector3(-0.45f, tableHeight + Layer * (layer + 1), 0f),
                Quaternion.Euler(0, rotation, 0) * FaceDown);
        }

        /// <summary>
        /// Карта веера в руке: index — номер в руке, карты расходятся от наклона веера на
        /// шаг друг от друга.
        /// </summary>
        /// <param name="cardLength">Длина карты вдоль веера, в метрах.</param>
        public static Pose HeldCard(int index, int count, float cardLength, FanSpread spread)
        {
            float step = spread.StepFor(count);
            // Cards spread evenly around the tilt. For 3 cards and a step of 8 the angles are tilt
            // -8, tilt and tilt +8.
            float angle = spread.Tilt + (index - (count - 1) / 2f) * step;

            // Опускание центра разворота веера под держателем.
            float drop = spread.PivotDropFor(step, cardLength - HeldGrip);

            Vector3 spine = Quaternion.AngleAxis(angle, Vector3.forward) * Vector3.up;
            // Each card centre lies on a spine from the pivot below the grip, shifted by HeldGrip,
            // so the bottom edge passes that distance beyond the hold point.
            Vector3 center = Vector3.down * drop + spine * (drop + cardLength / 2f - HeldGrip);

            // Каждая следующая карта чуть дальше предыдущей, чтобы не пересекались.
            return new Pose(
                center + Vector3.forward * (HeldLayer * index),
                Quaternion.LookRotation(spine, Vector3.forward));
        }

        /// <summary>Насколько нижний край карты уходит за точку хвата, в метрах.</summary>
        public const float HeldGrip = 0.015f;

        /// <summary>Веер в руке фигуры соперника.</summary>
        public static readonly FanSpread OpponentFan = new FanSpread(
            8f, 60f, 0f,
            0f, 0f);

        /// <summary>Веер своей руки.</summary>
        public static readonly FanSpread OwnFan = new FanSpread(
            14f, 110f, 15f, 0.04f, 0.018f);
    }
}
