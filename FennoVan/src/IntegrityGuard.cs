/*
 * Builds a 64-bit token from the assembly's name, its public key token and the metadata tokens of
 * the nested types, and keeps it in encrypted form. Callers from outside this assembly get 0.
 * ComputeIntegrityToken checks the caller, then decrypts the cached pair under a lock and rebuilds
 * the token when that yields zero. The seed classes fold type metadata tokens through MixOps, so
 * their values change whenever the assembly's type table changes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;

internal static class IntegrityGuard
{
	/// <summary>
	/// Each seed method mixes these nested types' tokens and calls other seeds. The calls form no
	/// cycle: B calls C, C calls D, D calls E and A, E calls A, A calls F, and F only reads tokens.
	/// </summary>
	private sealed class TokenSeedA
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static int ComputeSeedA()
		{
			return MixOps.MixFirst(GetTypeToken(typeof(TokenSeedE)), GetTypeToken(typeof(TokenSeedF)) ^ MixOps.MixSecond(GetTypeToken(typeof(TokenSeedA)), MixOps.MixThird(GetTypeToken(typeof(TokenSeedC)), TokenSeedF.ComputeSeedF())));
		}
	}

	private static class MixOps
	{
		/// <summary>
		/// Because + and - bind tighter than ^, MixFirst is A_0 XOR (A_1 plus 1430770496), and
		/// MixSecond XORs the two adjusted operands.
		/// </summary>
		internal static int MixFirst(int A_0, int A_1)
		{
			return A_0 ^ A_1 - -1430770496;
		}

		internal static int MixSecond(int A_0, int A_1)
		{
			return A_0 - 1847288817 ^ A_1 + 1511185827;
		}

		internal static int MixThird(int A_0, int A_1)
		{
			return A_0 ^ (A_1 - 251397643 ^ A_0 - A_1);
		}
	}

	private sealed class TokenSeedB
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static int ComputeSeedB()
		{
			return MixOps.MixThird(MixOps.MixSecond(GetTypeToken(typeof(TokenSeedA)), MixOps.MixThird(GetTypeToken(typeof(TokenSeedB)), GetTypeToken(typeof(TokenSeedD)))), TokenSeedC.ComputeSeedC());
		}
	}

	private sealed class TokenSeedC
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static int ComputeSeedC()
		{
			return MixOps.MixFirst(GetTypeToken(typeof(TokenSeedC)), MixOps.MixThird(MixOps.MixSecond(GetTypeToken(typeof(TokenSeedD)), GetTypeToken(typeof(TokenSeedB))), MixOps.MixThird(GetTypeToken(typeof(TokenSeedE)) ^ -856967703, TokenSeedD.ComputeSeedD())));
		}
	}

	private sealed class XteaCipher
	{
		private static readonly int[] Key = new int[4] { 0x11111111, 0x22222222, 0x33333333, 0x44444444 };

		private int low;

		private int high;

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal long Decrypt()
		{
			// Callers from another assembly, or callers that fail the stack check, get a fixed
			// value, and the stored pair is not read.
			if (Assembly.GetCallingAssembly() != typeof(XteaCipher).Assembly)
			{
				return 2918384L;
			}
			if (!IsTrustedCaller())
			{
				return 2918384L;
			}
			// The 32 rounds run Encrypt's steps backwards from the sum that Encrypt ends with,
			// subtracting the step each round, so Decrypt returns the value Encrypt last stored.
			int[] obj = (int[])Key.Clone();
			int num = low;
			int num2 = high;
			int num3 = -1640531527;
			int sum = -957401312;
			for (int i = 0; i != 32; i++)
			{
				num2 -= ((num << 4) ^ (num >> 5)) + num ^ (sum + obj[(sum >> 11) & 3]);
				sum -= num3;
				num -= ((num2 << 4) ^ (num2 >> 5)) + num2 ^ (sum + obj[sum & 3]);
			}
			for (int j = 0; j != 4; j++)
			{
				obj[j] = 0;
			}
			// high becomes the upper 32 bits and low the lower; casting low through uint keeps
			// sign extension out of the top half.
			ulong num4 = (ulong)num2 << 32;
			num4 |= (uint)num;
			return (long)num4;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal void Encrypt(long A_0)
		{
			if (Assembly.GetCallingAssembly() != typeof(XteaCipher).Assembly)
			{
				return;
			}
			if (!IsTrustedCaller())
			{
				return;
			}
			int[] obj = (int[])Key.Clone();
			int num = -1640531527;
			int num2 = (int)A_0;
			int num3 = (int)(A_0 >> 32);
			int num4 = 0;
			for (int i = 0; i != 32; i++)
			{
				num2 += ((num3 << 4) ^ (num3 >> 5)) + num3 ^ (num4 + obj[num4 & 3]);
				num4 += num;
				num3 += ((num2 << 4) ^ (num2 >> 5)) + num2 ^ (num4 + obj[(num4 >> 11) & 3]);
			}
			for (int j = 0; j != 4; j++)
			{
				obj[j] = 0;
			}
			low = num2;
			high = num3;
		}
	}

	private sealed class TokenSeedD
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static int ComputeSeedD()
		{
			return MixOps.MixSecond(MixOps.MixSecond(TokenSeedE.ComputeSeedE(), MixOps.MixFirst(GetTypeToken(typeof(TokenSeedD)), TokenSeedA.ComputeSeedA())), GetTypeToken(typeof(TokenSeedC)));
		}
	}

	private sealed class TokenSeedE
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static int ComputeSeedE()
		{
			return MixOps.MixThird(MixOps.MixFirst(TokenSeedA.ComputeSeedA() ^ 527758446, GetTypeToken(typeof(TokenSeedF))), MixOps.MixSecond(GetTypeToken(typeof(TokenSeedB)) ^ GetTypeToken(typeof(TokenSeedC)), 1993633525));
		}
	}

	private sealed class TokenSeedF
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static int ComputeSeedF()
		{
			return MixOps.MixThird(GetTypeToken(typeof(TokenSeedF)), MixOps.MixFirst(GetTypeToken(typeof(TokenSeedB)), MixOps.MixSecond(GetTypeToken(typeof(TokenSeedA)), MixOps.MixThird(GetTypeToken(typeof(TokenSeedE)), MixOps.MixFirst(GetTypeToken(typeof(TokenSeedD)), GetTypeToken(typeof(TokenSeedC)))))));
		}
	}

	private static XteaCipher cipher = new XteaCipher();

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static long ComputeIntegrityToken()
	{
		long result = default(long);
		if (Assembly.GetCallingAssembly() != typeof(IntegrityGuard).Assembly || !IsTrustedCaller())
		{
			return 0L;
		}
		// The lock keeps concurrent calls from interleaving their reads and writes of the two
		// stored halves.
		XteaCipher lockObject = cipher;
		Monitor.Enter(lockObject);
		try
		{
			result = cipher.Decrypt();
			if (result == 0L)
			{
				Assembly assembly = Assembly.GetExecutingAssembly();
				List<byte> list = new List<byte>();
				AssemblyName assemblyName;
				try
				{
					assemblyName = assembly.GetName();
				}
				catch
				{
					assemblyName = new AssemblyName(assembly.FullName);
				}
				byte[] publicKeyToken = assemblyName.GetPublicKeyToken();
				if (publicKeyToken != null && publicKeyToken.Length == 0)
				{
					publicKeyToken = null;
				}
				if (publicKeyToken != null)
				{
					list.AddRange(publicKeyToken);
				}
				list.AddRange(Encoding.Unicode.GetBytes(assemblyName.Name));
				int num = GetTypeToken(typeof(IntegrityGuard));
				int num2 = TokenSeedB.ComputeSeedB();
				// Bytes alternate between the two values: num gives its bytes 3, 1, 2, 0 and num2
				// its bytes 2, 0, 1, 3, where byte 0 is the lowest.
				list.Add((byte)(num >> 24));
				list.Add((byte)(num2 >> 16));
				list.Add((byte)(num >> 8));
				list.Add((byte)num2);
				list.Add((byte)(num >> 16));
				list.Add((byte)(num2 >> 8));
				list.Add((byte)num);
				list.Add((byte)(num2 >> 24));
				int count = list.Count;
				ulong num3 = 0uL;
				// Each byte is added, mixed in and then zeroed in the list. A first byte of 1
				// gives 1, then 0x100001, then 0x100101.
				for (int i = 0; i != count; i++)
				{
					num3 += list[i];
					num3 += num3 << 20;
					num3 ^= num3 >> 12;
					list[i] = 0;
				}
				num3 += num3 << 6;
				num3 ^= num3 >> 22;
				num3 += num3 << 30;
				result = (long)num3;
				result ^= -1345706576089884192L;
				// The result is stored encrypted, so the next call decrypts it instead of hashing
				// again, unless the decrypted value is zero.
				cipher.Encrypt(result);
			}
		}
		finally
		{
			Monitor.Exit(lockObject);
		}
		return result;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private static bool IsTrustedCaller()
	{
		if (!IsCallerFromThisAssembly())
		{
			return false;
		}
		return true;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private static bool IsCallerFromThisAssembly()
	{
		// Frame 0 is this method, 1 is IsTrustedCaller, 2 is the guarded method and 3 is its
		// caller; NoInlining on these methods keeps that count.
		StackFrame frame = new StackTrace().GetFrame(3);
		MethodBase methodBase = ((frame != null) ? frame.GetMethod() : null);
		Type type = ((methodBase != null) ? methodBase.DeclaringType : null);
		// A frame declared by RuntimeMethodHandle is rejected, as are a missing frame and a
		// missing declaring type.
		if (type == typeof(RuntimeMethodHandle))
		{
			return false;
		}
		if (type == null)
		{
			return false;
		}
		if (type.Assembly != typeof(IntegrityGuard).Assembly)
		{
			return false;
		}
		return true;
	}

	private static int GetTypeToken(Type A_0)
	{
		return A_0.MetadataToken;
	}
}
