/// <summary>
/// Overwrites data in place, XORing each byte with key[1], the previous input byte plus 3 (a
/// length-derived value for the first byte) and a generator byte seeded from key bytes 0 and 2.
/// </summary>
internal static class KeystreamCipher
{
	public static byte[] XorWithKeystream(byte[] key, byte[] data)
	{
		byte b = key[1];
		int num = data.Length;
		byte b2 = (byte)(num + 11 ^ ((uint)b + 7u));
		uint num2 = (key[0] | ((uint)key[2] << 8)) + ((uint)b2 << 3);
		ushort num3 = 0;
		for (int index = 0; index < num; index++)
		{
			if ((index & 1) == 0)
			{
				num2 = num2 * 214013u + 2531011u;
				num3 = (ushort)(num2 >> 16);
			}
			byte b3 = (byte)num3;
			num3 >>= 8;
			byte b4 = data[index];
			data[index] = (byte)((uint)b4 ^ (uint)b ^ (uint)(b2 + 3) ^ (uint)b3);
			b2 = b4;
		}
		return data;
	}
}
