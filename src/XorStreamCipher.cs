/// <summary>
/// XORs data in place with a keystream and returns the same array. Key bytes 0 and 2 plus a byte
/// derived from the length seed a linear congruential state. Because + binds tighter than ^, that
/// byte is (length + 11) ^ (key[1] + 7). Each state step gives 16 bits, which are used for two
/// bytes. Each output byte mixes the input with key[1], the previous unmodified input byte plus 3,
/// and the stream byte. The key must have at least three bytes.
/// </summary>
internal static class XorStreamCipher
{
    public static byte[] ApplyCipher(byte[] key, byte[] data)
    {
        byte keyByte = key[1];
        int dataLen = data.Length;
        byte prev = (byte)((dataLen + 11) ^ keyByte + 7);
        uint state = ((((uint)key[0]) | (((uint)key[2]) << 8)) + (((uint)prev) << 3));
        ushort stream = 0;
        for (int i = 0; i < dataLen; i += 1)
        {
            if ((i & 1) == 0)
            {
                state = (state * 214013) + 2531011;
                stream = ((ushort)(state >> 16));
            }
            byte streamByte = (byte)stream;
            stream >>= 8;
            byte input = data[i];
            data[i] = (byte)(input ^ keyByte ^ (prev + 3) ^ streamByte);
            prev = input;
        }
        return data;
    }
}
