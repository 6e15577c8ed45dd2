/*
 * A small deterministic random source (xorshift32): the same seed gives the same numbers, which
 * is what lets the save file's key be rebuilt from the seed stored in front of it.
 */
namespace Britevex
{
    public class XorRand
    {
        private uint state;

        public XorRand(int seed)
        {
            // xorshift never leaves 0, so a zero seed starts from a fixed non-zero state.
            state = seed != 0 ? (uint)seed : 2463534242u;
        }

        public uint GetUInt()
        {
            state ^= state << 13;
            state ^= state >> 17;
            state ^= state << 5;
            return state;
        }
    }
}
