/// <summary>
/// Transforms the data array in place and returns that same array, so callers holding the input see
/// it changed.
/// </summary>
internal static class XorStreamCipher
{
    public static byte[] ApplyCipher(byte[] key, byte[] data)
    {
        byte sh1 = key[1];
        int dataLen = data.Length;
        // The starting value depends on the data length, so the same key gives different output
        // for different lengths.
        byte prev = (byte)((dataLen + 11) ^ sh1 + 7);
        uint gen = ((((uint)key[0]) | (((uint)key[2]) << 8)) + (((uint)prev) << 3));
        ushort cud = 0;
        for (int i = 0; i < dataLen; i += 1)
        {
            if ((i & 1) == 0)
            {
                // One generator step yields 16 bits, used as two bytes over consecutive positions.
                gen = (gen * 214013) + 2531011;
                cud = ((ushort)(gen >> 16));
            }
            byte pre = (byte)cud;
            cud >>= 8;
            byte mid = data[i];
            data[i] = (byte)(mid ^ sh1 ^ (prev + 3) ^ pre);
            // Chains on the input byte, not the output byte.
            prev = mid;
        }
        return data;
    }
}
