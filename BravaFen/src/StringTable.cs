/*
 * Resolves integer tokens to strings stored encrypted in a manifest resource of the executing
 * assembly. LookupString holds a lock on the cache for the whole lookup and returns a cached
 * string when one exists. On a miss it opens the resource once and derives keySeed from the static
 * constructor's caller check, an assembly token and constants. It then seeks to a position
 * computed from the token, follows redirect entries, decrypts with ByteDecryptor, optionally
 * decompresses with DecompressLzs, and builds the text. Non-volatile results are interned and kept
 * in StringCache; once 19 are cached, the stream and key material are released.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using Elsalor;

internal static class StringTable
{
    /// <summary>
    /// Accumulates the caller and stack checks made when the stream is first opened; particular
    /// values select the marker return, the public-key XOR pass, single-byte decoding and the
    /// numeric result.
    /// </summary>
    private static int integrityState;

    /// <summary>
    /// Entry key length used when the resource header gives length 0; -1 means each entry carries
    /// its own masked length prefix.
    /// </summary>
    private static short fixedLength;

    /// <summary>
    /// Reader over the resource; null until the first cache miss and again after the cache reaches
    /// 19 entries.
    /// </summary>
    private static StringTable.BinaryStreamReader cachedStreamSource;

    /// <summary>
    /// Computed when the stream is opened, then reused for later lookups and for unmasking
    /// per-entry keys.
    /// </summary>
    private static int keySeed;

    /// <summary>
    /// Caller-dependent value set by the static constructor; LookupString copies it into the seed
    /// and zeroes it.
    /// </summary>
    private static int stringPoolSeed;

    private static StringTable.StringCache stringManager;

    /// <summary>
    /// Shared key read from the resource header when its length is non-zero; when set, it is used
    /// for every entry instead of a per-entry key.
    /// </summary>
    private static byte[] memberKeyBuffer;

    /// <summary>
    /// Records which caller branch the static constructor took; LookupString tests it as a mask.
    /// </summary>
    private static StringTable.CallerKind callerKind;

    /// <summary>
    /// Null for an unsigned assembly, since an empty token is turned into null before use.
    /// </summary>
    private static byte[] assemblyPublicKeyToken;

    [MethodImpl(MethodImplOptions.NoInlining)]
    static StringTable()
    {
        int key = -580179272;
        int context = -431770014 ^ key;
        stringManager = new StringTable.StringCache(19);
        int skip = 1;
        // Skips the constructor's own frame, so frame 0 of this trace is its immediate caller.
        StackTrace stackTrace = new StackTrace(skip, false);
        skip--;
        StackFrame stackFrame = stackTrace.GetFrame(skip);
        int seed = ~-(-~-~-~~-~(-1260246502 - key - context)) ^ -~~-~-~-~(key + -117304309 ^ context);
        MethodBase declaringMethod = (stackFrame == null) ? null : stackFrame.GetMethod();
        if (stackFrame != null)
        {
            seed ^= -~~-(-~~-(-~~(-1886876194 - key + context)));
        }
        Type declaredType = (declaringMethod == null) ? null : declaringMethod.DeclaringType;
        // Each caller class (runtime handle type, no type, a type from another assembly, or this
        // assembly) XORs a different constant into seed and sets one CallerKind flag.
        if (declaredType == typeof(RuntimeMethodHandle))
        {
            seed ^= (key ^ -431781191) - context + skip;
            callerKind |= StringTable.CallerKind.RuntimeHandle;
        }
        else if (declaredType == null)
        {
            seed ^= -~~-(-~~-(-~~(-1572733656 - key + context)));
            callerKind |= StringTable.CallerKind.NoCaller;
        }
        else if (declaredType.Assembly != typeof(StringTable).Assembly)
        {
            seed ^= key + -1998068469 - context;
            callerKind |= StringTable.CallerKind.ForeignAssembly;
        }
        else
        {
            seed ^= -~~-(-~-~~((431763451 ^ key) + context)) - skip;
            callerKind |= StringTable.CallerKind.OwnAssembly;
        }
        // stringPoolSeed is still its default 0 here, so this stores seed; LookupString later
        // reads and clears it.
        stringPoolSeed = seed + stringPoolSeed;
    }

    /// <summary>
    /// Decodes an LZSS-style stream into dest until dest is full. A flag byte precedes each group
    /// of eight items, and its bits are read from lowest to highest: a set bit marks a two-byte
    /// back-reference, a clear bit a literal byte.
    /// </summary>
    private static void DecompressLzs(byte[] src, int start, byte[] dest)
    {
        int written = 0;
        int flags = 0;
        int mask = 128;
        int length = dest.Length;
        while (written < length)
        {
            if ((mask = mask << 1) == 256)
            {
                mask = 1;
                flags = src[start++];
            }
            if ((flags & mask) != 0)
            {
                int count = (src[start] >> 2) + 3;
                // The top 6 bits of the first byte give the length minus 3, and the low 10 bits of
                // the pair give the distance. For example, 0x0C 0x05 gives count (12 >> 2) + 3 = 6
                // and distance 0x0C05 & 1023 = 5, so 6 bytes are copied from 5 back.
                int distance = ((src[start] << 8) | src[start + 1]) & 1023;
                start += 2;
                int from = written - distance;
                // A distance reaching before the start of dest stops decoding, and the rest of
                // dest stays zero.
                if (from < 0)
                {
                    return;
                }
                // The byte-by-byte copy lets a reference overlap its own output, so distance 1
                // repeats the last byte count times.
                while ((count = count - 1) >= 0 && written < length)
                {
                    dest[written++] = dest[from++];
                }
            }
            else
            {
                dest[written++] = src[start++];
            }
        }
    }

    /// <summary>
    /// Returns the string for token and builds it on a cache miss. The cache's monitor is held
    /// throughout, so only one thread at a time moves the shared stream position or changes the
    /// static state.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static string LookupString(int token)
    {
        int key = 366273236;
        int context = 2113963768 ^ key;
        string result;
        StringTable.StringCache lockObject = stringManager;
        Monitor.Enter(lockObject);
        try
        {
            int seed;
            int position;
            int flags;
            byte[] header;
            // Loops only when an entry redirects to another token; each pass first checks the
            // cache for the current token, and a normal entry breaks out with flags and header
            // set.
            while (true)
            {
                result = stringManager.Find(token);
                if (result != null)
                {
                    return result;
                }
                // First miss: open the resource, read its header and compute keySeed. Later misses
                // reuse keySeed.
                if (cachedStreamSource == null)
                {
                    Assembly executingAssembly = Assembly.GetExecutingAssembly();
                    Assembly assembly = Assembly.GetCallingAssembly();
                    integrityState = integrityState | key + 1442321370 ^ context;
                    // The resource name is built two UTF-16 chars at a time from 32-bit values,
                    // low half first, except that the last pair takes the high half first.
                    StringBuilder resourceName = new StringBuilder();
                    int nameChars = (key ^ -1644075291) - context;
                    resourceName.Append((char)nameChars).Append((char)(nameChars >> 16));
                    nameChars = -905404752 - key + context;
                    resourceName.Append((char)nameChars).Append((char)(nameChars >> 16));
                    nameChars = (key ^ -1643419929) - context;
                    resourceName.Append((char)nameChars).Append((char)(nameChars >> 16));
                    nameChars = key + 905994581 ^ context;
                    resourceName.Append((char)nameChars).Append((char)(nameChars >> 16));
                    nameChars = -905666895 - key + context;
                    resourceName.Append((char)nameChars).Append((char)(nameChars >> 16));
                    nameChars = 1979883870 + key - context;
                    resourceName.Append((char)(nameChars >> 16)).Append((char)nameChars);
                    Stream stream = executingAssembly.GetManifestResourceStream(resourceName.ToString());
                    // Repeats the static constructor's caller inspection and folds each result
                    // into integrityState.
                    int skip = 1;
                    StackTrace trace = new StackTrace(skip, false);
                    integrityState ^= -1442801682 - key + context | skip;
                    skip--;
                    StackFrame frame = trace.GetFrame(skip);
                    MethodBase method = (frame == null) ? null : frame.GetMethod();
                    integrityState ^= skip + (key ^ 2113963640 ^ context);
                    Type declaringType = (method == null) ? null : method.DeclaringType;
                    if (frame == null)
                    {
                        integrityState ^= -1442588837 - key + context;
                    }
                    bool unknownCaller = declaringType == typeof(RuntimeMethodHandle);
                    integrityState ^= key + 1442808248 ^ context;
                    if (!unknownCaller)
                    {
                        unknownCaller = declaringType == null;
                        if (unknownCaller)
                        {
                            integrityState ^= (-2114316621 ^ key) + context;
                        }
                    }
                    if (unknownCaller == !(trace == null))
                    {
                        integrityState = 32 ^ integrityState;
                    }
                    integrityState ^= key + 1442814654 - context | skip + 1;
                    cachedStreamSource = new StringTable.BinaryStreamReader(stream);
                    // The header starts with a masked 16-bit length. Zero means a masked fixed
                    // per-entry key length follows; otherwise a shared key of that many bytes
                    // follows.
                    short headerLength = (short)(cachedStreamSource.ReadInt16() ^ (short)~-(-~~-~-~-~((key ^ -2114395475) + context)));
                    if (headerLength == 0)
                    {
                        fixedLength = (short)(cachedStreamSource.ReadInt16() ^ (short)(-~~-(-~-~~(2119607980 + key | context))));
                    }
                    else
                    {
                        memberKeyBuffer = cachedStreamSource.ReadBytes(headerLength);
                    }
                    // The calling assembly is replaced by the executing one, so the public key
                    // token comes from this assembly.
                    assembly = executingAssembly;
                    AssemblyName assemblyName;
                    try
                    {
                        // If GetName throws, the name is parsed from FullName instead.
                        assemblyName = assembly.GetName();
                    }
                    catch
                    {
                        assemblyName = new AssemblyName(assembly.FullName);
                    }
                    assemblyPublicKeyToken = assemblyName.GetPublicKeyToken();
                    if (assemblyPublicKeyToken != null && assemblyPublicKeyToken.Length == 0)
                    {
                        assemblyPublicKeyToken = null;
                    }
                    // Takes the caller-derived seed out of stringPoolSeed and mixes in the
                    // assembly token and fixed constants.
                    seed = stringPoolSeed;
                    stringPoolSeed = 0;
                    long assemblyToken = IntegrityCheck.ComputeAssemblyToken();
                    seed ^= (int)(uint)assemblyToken;
                    seed ^= (key ^ -1491440024) + context;
                    seed ^= (-2118946830 - key ^ context) + -~-~~-(-~~-~(2119612366 + key + context));
                    seed ^= -~~-~-~-~(978374454 ^ key ^ context);
                    integrityState = integrityState & 1711243466 + key - context ^ (-2119605892 - key ^ context);
                    keySeed = seed;
                    // If callerKind has none of the masked flags set, integrityState is forced to
                    // a fixed value.
                    if (((int)callerKind & ~-(-~-~~-(-~~(1442808136 + key - context)))) == 0)
                    {
                        integrityState = 2113940802 ^ key ^ context;
                    }
                }
                else
                {
                    seed = keySeed;
                }
                // At one particular integrityState value, a short fixed marker string is returned
                // instead of reading the table.
                if (integrityState == -1442764190 - key + context)
                {
                    char[] markerChars = new char[3];
                    markerChars[0] = (char)(1442808224 + key ^ context);
                    markerChars[1] = '0';
                    markerChars[2] = (char)(-1442808064 - key + context);
                    result = new string(markerChars);
                    return result;
                }
                // The entry offset is the token XORed with seed and fixed constants, so each token
                // maps to a single stream position.
                position = token ^ (-930319270 ^ key ^ context) ^ seed;
                position ^= -136163834 - key - context;
                cachedStreamSource.GetStream().Position = (long)position;
                // The key for ByteDecryptor is the shared header key when present. Otherwise it is
                // a per-entry key whose length is fixed or read from the entry, masked with the
                // position.
                if (memberKeyBuffer != null)
                {
                    header = memberKeyBuffer;
                }
                else
                {
                    short size;
                    if (fixedLength == -1)
                    {
                        size = (short)(cachedStreamSource.ReadInt16() ^ (key ^ -2113971893) + context ^ position);
                    }
                    else
                    {
                        size = fixedLength;
                    }
                    if (size == 0)
                    {
                        header = null;
                    }
                    else
                    {
                        header = cachedStreamSource.ReadBytes(size);
                        for (int i = 0; i != header.Length; i++)
                        {
                            // Unmasks byte i with keySeed shifted by 8 * (i % 4) bits; for
                            // example, i = 5 uses keySeed >> 8.
                            header[i] ^= (byte)(keySeed >> ((3 & i) << 3));
                        }
                    }
                }
                // The entry continues with a 32-bit flags word, unmasked with the position, the
                // seed and a constant.
                flags = cachedStreamSource.ReadInt32() ^ position ^ -~~-(-~~-~-~(-705795972 - key ^ context)) ^ seed;
                // One particular flags value marks a redirect: the next four bytes, in mixed byte
                // order and XORed with a value derived from seed, give the token to look up next.
                if (flags != (-2113963770 ^ key | context))
                {
                    break;
                }
                byte[] hash = cachedStreamSource.ReadBytes(4);
                token = 705795970 + key ^ context ^ seed;
                token = (hash[2] | hash[3] << 16 | hash[0] << 8 | hash[1] << 24) ^ -token;
            }
            // Three bits of flags mark single-byte text, compression and a volatile entry; the
            // bits left after masking give the payload length in bytes.
            bool singleByteChars = !((flags & (key ^ -1644132616) - context) == 0);
            bool compressed = !((flags & key + -1101612800 + context) == 0);
            bool volatileEntry = !((flags & (27870976 - key ^ context)) == 0);
            flags &= (-1308657401 ^ key) + context;
            byte[] data = ByteDecryptor.Decrypt(header, cachedStreamSource.ReadBytes(flags));
            if (!(assemblyPublicKeyToken == null) != !(integrityState == (1442318806 + key ^ context)))
            {
                // Extra pass: each byte is XORed with public-key-token byte i % 8 rotated left by
                // 3 bits, so 0x81 becomes 0x0C. It runs when exactly one of these holds: a token
                // is present, or integrityState equals a set value.
                for (int i = 0; i < flags; i++)
                {
                    byte b = assemblyPublicKeyToken[7 & i];
                    b = (byte)(b << 3 | b >> 5);
                    data[i] = (byte)(data[i] ^ b);
                }
            }
            // mode comes from integrityState and decides both single-byte decoding and whether a
            // number replaces the text.
            int mode = integrityState - 12;
            int textLength;
            byte[] spool;
            if (!compressed)
            {
                textLength = flags;
                spool = data;
            }
            else
            {
                // A compressed payload starts with its decompressed length: byte 0 holds bits
                // 16-23, byte 1 bits 24-31, byte 2 bits 0-7 and byte 3 bits 8-15. Decompression
                // starts after these four bytes.
                textLength = data[2] | data[0] << 16 | data[3] << 8 | data[1] << 24;
                spool = new byte[textLength];
                DecompressLzs(data, 4, spool);
            }
            // Single-byte text widens each byte to one char; otherwise the bytes are decoded as
            // UTF-16 little-endian.
            if (singleByteChars && mode == (key ^ 2117602930) - context)
            {
                char[] textChars = new char[textLength];
                for (int i = 0; i < textLength; i = 1 + i)
                {
                    textChars[i] = (char)spool[i];
                }
                result = new string(textChars);
            }
            else
            {
                result = Encoding.Unicode.GetString(spool, 0, spool.Length);
            }
            mode += -1442808025 - key + context + (3 & mode) << 5;
            // Unless mode equals a set value, the decoded text is replaced by a number built from
            // token, length and mode, formatted with a one-character format string.
            if (mode != key + 1444420082 - context)
            {
                int number = token + flags ^ (-2119233240 - key ^ context) ^ mode & key + 1442809445 - context;
                StringBuilder format = new StringBuilder();
                int formatChar = -1442808064 - key + context;
                format.Append((char)(byte)formatChar);
                result = number.ToString(format.ToString());
            }
            // Volatile entries are rebuilt on every call; all others are interned and cached under
            // the token last looked up.
            if (!volatileEntry)
            {
                result = string.Intern(result);
                stringManager.Store(token, result);
                // 19 matches the size given to the cache at construction; at that count the stream
                // and key buffers are released.
                if (stringManager.Count() == 19)
                {
                    cachedStreamSource.CloseStream();
                    cachedStreamSource = null;
                    assemblyPublicKeyToken = null;
                    memberKeyBuffer = null;
                }
            }
        }
        finally
        {
            Monitor.Exit(lockObject);
        }
        return result;
    }

    /// <summary>
    /// Each flag is a separate bit, so callerKind can hold more than one, although the static
    /// constructor sets exactly one.
    /// </summary>
    [Flags]
    private enum CallerKind
    {
        None = 0,
        NoCaller = 1,
        ForeignAssembly = 2,
        RuntimeHandle = 4,
        OwnAssembly = 16
    }

    #region Nested type: StringCache

    /// <summary>
    /// Open-addressing map from int token to string with linear probing. A slot with a null Value
    /// is empty, entries are never removed, and a Store that leaves more than half the slots used
    /// doubles the table.
    /// </summary>
    [System.Reflection.DefaultMember("Item")]
    internal sealed class StringCache
    {
        private CacheEntry[] entries;

        /// <summary>
        /// Number of occupied slots; recounted during expansion.
        /// </summary>
        private int size;

        public StringCache()
        {
            entries = new CacheEntry[16];
        }

        /// <summary>
        /// Capacity is the smallest power of two at least twice InitialSize, with a minimum of 16.
        /// For example, 19 gives 38, so 16, 32, then 64. If doubling overflows to a negative
        /// number, 16 is used.
        /// </summary>
        public StringCache(int InitialSize)
        {
            int capacity = 16;
            InitialSize = (InitialSize << 1);
            for (; capacity < InitialSize && capacity > 0; capacity = (capacity << 1))
            {
            }
            if (capacity < 0)
            {
                capacity = 16;
            }
            entries = new CacheEntry[capacity];
        }

        public int Count()
        {
            return this.size;
        }

        /// <summary>
        /// Rehashes every occupied slot into an array twice as long; if the doubled length
        /// overflows, the table stays as it is.
        /// </summary>
        private void ExpandEntries()
        {
            CacheEntry[] _entries = entries;
            int oldSize = _entries.Length;
            int newsize = oldSize * 2;
            if (newsize <= 0)
            {
                return;
            }
            CacheEntry[] newEntries = new CacheEntry[newsize];
            int _count = 0;
            for (int i = 0; i < oldSize; i++)
            {
                string value = _entries[i].Value;
                if (value != null)
                {
                    int key = _entries[i].Key;
                    // Masking with newsize - 1 needs power-of-two sizes and keeps even negative
                    // keys in range.
                    int slot = key & (newsize - 1);
                    while (true)
                    {
                        if (newEntries[slot].Value == null)
                        {
                            newEntries[slot].Value = value;
                            newEntries[slot].Key = key;
                            _count++;
                            break;
                        }
                        slot++;
                        if (slot >= newsize)
                        {
                            slot = 0;
                        }
                    }
                }
            }
            entries = newEntries;
            size = _count;
        }

        /// <summary>
        /// Probes from the key's home slot until it finds the key or an empty slot. Since nothing
        /// is deleted, an empty slot means the key is absent.
        /// </summary>
        public string Find(int key)
        {
            CacheEntry[] _entries = entries;
            int length = _entries.Length;
            int slot = key & (length - 1);
            string val = null;
            while (true)
            {
                if (_entries[slot].Key == key)
                {
                    val = _entries[slot].Value;
                    break;
                }
                if (_entries[slot].Value == null)
                {
                    break;
                }
                slot++;
                if (slot >= length)
                {
                    slot = 0;
                }
            }
            return val;
        }

        /// <summary>
        /// Overwrites the value for an existing key, or else claims the first empty slot on the
        /// probe path. Expansion follows the insert that pushes size past half; in a 64-slot table,
        /// the 33rd key doubles it to 128.
        /// </summary>
        public void Store(int key, string str)
        {
            CacheEntry[] _entries = entries;
            int length = _entries.Length;
            int half = (length >> 1);
            int slot = key & (length - 1);
            while (true)
            {
                int entryKey = _entries[slot].Key;
                bool free = _entries[slot].Value == null;
                if (entryKey == key || free)
                {
                    _entries[slot].Value = str;
                    if (free)
                    {
                        _entries[slot].Key = key;
                        size++;
                        if (size > half)
                        {
                            ExpandEntries();
                        }
                    }
                    return;
                }
                slot++;
                if (slot >= length)
                {
                    slot = 0;
                }
            }
        }

        #region Nested type: CacheEntry

        internal struct CacheEntry
        {
            public int Key;

            public string Value;
        }
        #endregion
    }
    #endregion

    #region Nested type: BinaryStreamReader

    /// <summary>
    /// Little-endian reader over the resource stream with a 4-byte scratch buffer. ReadInt16 and
    /// ReadInt32 throw EndOfStreamException if the stream ends early, while ReadBytes returns a
    /// shorter array instead.
    /// </summary>
    private sealed class BinaryStreamReader
    {
        private Stream stream;
        private byte[] temp;

        public BinaryStreamReader(Stream stream)
        {
            this.stream = stream;
            temp = new byte[4];
        }

        public Stream GetStream()
        {
            return this.stream;
        }

        public short ReadInt16()
        {
            ReadHelper(2);
            // Bytes 0x34 0x12 read as 0x1234.
            return (short)(temp[0] | temp[1] << 8);
        }

        public int ReadInt32()
        {
            ReadHelper(4);
            return temp[0] | temp[1] << 8 | temp[2] << 16 | temp[3] << 24;
        }

        private void RaiseEndOfFile()
        {
            throw new System.IO.EndOfStreamException();
        }

        /// <summary>
        /// Loops because Stream.Read may return fewer bytes than asked; a zero return means the
        /// stream has ended.
        /// </summary>
        private void ReadHelper(int count)
        {
            int offset = 0;
            int read = 0;
            if (count == 1)
            {
                read = stream.ReadByte();
                if (read == -1)
                {
                    RaiseEndOfFile();
                }
                temp[0] = (byte)read;
                return;
            }
            do
            {
                read = stream.Read(temp, offset, count - offset);
                if (read == 0)
                {
                    RaiseEndOfFile();
                }
                offset += read;
            } while (offset < count);
        }

        public void CloseStream()
        {
            // Both fields are nulled, so any later read on this reader fails.
            Stream str = stream;
            stream = null;
            if (str != null)
            {
                str.Close();
            }
            temp = null;
        }

        /// <summary>
        /// Reads until count bytes are gathered or the stream ends. A short read yields a trimmed
        /// copy, count 0 gives an empty array, and a negative count throws.
        /// </summary>
        public byte[] ReadBytes(int count)
        {
            if (count < 0)
            {
                throw new System.ArgumentOutOfRangeException();
            }
            byte[] buffer = new byte[count];
            int offset = 0;
            do
            {
                int read = stream.Read(buffer, offset, count);
                if (read == 0)
                {
                    break;
                }
                offset += read;
                count -= read;
            } while (count > 0);
            if (offset != buffer.Length)
            {
                byte[] destinationArray = new byte[offset];
                System.Buffer.BlockCopy(buffer, 0, destinationArray, 0, offset);
                buffer = destinationArray;
            }
            return buffer;
        }
    }
    #endregion
}
