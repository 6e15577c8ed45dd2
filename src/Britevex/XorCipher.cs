/*
 * The save file's cipher: XORs the bytes with a key stream drawn from XorRand seeded by the key.
 * Applying it twice with the same key gives the original bytes back, so it both encrypts and
 * decrypts.
 */
namespace Britevex
{
    public static class XorCipher
    {
        public static void Encrypt(byte[] dst, int dstOffset, byte[] src, int srcOffset, int length, uint key)
        {
            XorRand rand = new XorRand((int)key);
            uint stream = 0;
            for (int i = 0; i < length; ++i)
            {
                if (i % 4 == 0)
                {
                    stream = rand.GetUInt();
                }
                dst[dstOffset + i] = (byte)(src[srcOffset + i] ^ (stream >> (8 * (i % 4))));
            }
        }
    }
}
