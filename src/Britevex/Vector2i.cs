/*
 * A pair of ints, written and read by Vector2iJsonConvertor.
 */
namespace Britevex
{
    public struct Vector2i
    {
        public int x;
        public int y;

        public Vector2i(int x, int y)
        {
            this.x = x;
            this.y = y;
        }
    }
}
