/// <summary>
/// Reverses a byte-wise XOR on the second array in place and returns that same array. Each byte is
/// mixed with ciph[1], the previous encrypted byte plus 3, and a mask byte from a linear
/// congruential generator seeded from ciph.
/// </summary>
internal static class ByteDecryptor
{
    public static byte[] Decrypt(byte[] ciph, byte[] hash)
    {
        byte val = ciph[1];
        int ln = hash.Length;
        byte tmp = (byte)(ln + 11 ^ val + 7);
        uint x = ((uint)((ciph[0] | ciph[2] << 8) + ((uint)tmp << 3)));
        ushort y = 0;

        for (int i = 0; i < ln; i++)
        {
            if ((i & 1) == 0)
            {
                x = x * 214013 + 2531011;
                y = ((ushort)(x >> 16));
            }

            byte mask = (byte)y;
            y >>= 8;

            byte cbyte = hash[i];
            hash[i] = (byte)(cbyte ^ val ^ (tmp + 3) ^ mask);
            tmp = cbyte;
        }

        return hash;
    }
}
