/*
 * Where each face lies on the card atlas: one grid of Columns x Rows cells, a face per cell, a suit
 * per row in rank order; frame 54 is the back. The offset is the cell's lower-left corner in UV.
 */
namespace Platform.Cards
{
    public static class CardAtlas
    {
        public const int Columns = 13;
        public const int Rows = 5;

        public static void GetFaceUvOffset(Rank rank, Suit suit, out float u, out float v)
        {
            GetFaceUvOffset((int)suit * Columns + (int)rank - 1, out u, out v);
        }

        public static void GetFaceUvOffset(int frame, out float u, out float v)
        {
            u = frame % Columns / (float)Columns;
            v = 1f - (frame / Columns + 1) / (float)Rows;
        }
    }
}
