/*
 * Static helpers for three jobs: MD5 hex digests, DES encryption of streams and files keyed from a
 * SecureString, and Rijndael-256 text encryption with Base64 output. The DES methods turn the
 * SecureString into a plain string whose ASCII bytes serve as both key and IV. Their file and path
 * overloads funnel into Stream versions that buffer the whole content in memory. Decryption
 * returns a MemoryStream rewound to its start. The Rijndael pair share the class's fixed key and
 * IV, so DecryptRJ256 reads what EncryptRJ256 produced.
 */
namespace ZaldeZo
{
    using System;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Security.Cryptography;
    using System.Security;

    public static class Cryptography
    {
        /// <summary>
        /// P/Invoke into kernel32 that fills Length bytes at Destination with zeros.
        /// </summary>
        [DllImport("KERNEL32.DLL", EntryPoint = "RtlZeroMemory")]
        public static extern bool ZeroMemory(IntPtr Destination, int Length);

        /// <summary>
        /// Built once when the class is first used, as read-only SecureStrings. Only the two
        /// Rijndael methods read these two fields.
        /// </summary>
        private static SecureString encryptionKey = StringToSecureString("GID3HG5GH868I");
        private static SecureString encryptionIV = StringToSecureString("4LHx34RST WF4W78 WFK8R WFWIFYHW9X PWfwoisdfn,my4Z2YM,K$^&PRFA Salt");

        /// <summary>
        /// Hashes the ASCII bytes of the input: 16 digest bytes become 32 lowercase hex characters.
        /// Non-ASCII characters encode as '?', so such inputs hash as if they contained '?'.
        /// </summary>
        public static string GetMD5HashFromASCIIString(string pInput)
        {
            //convert to bytes
            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
            byte[] data = System.Text.Encoding.ASCII.GetBytes(pInput);
            data = md5.ComputeHash(data);
            string hash = string.Empty;
            for (int i = 0; i < data.Length; i++)
            {
                hash += data[i].ToString("x2");
            }

            return hash;
        }

        /// <summary>
        /// Hashes the UTF-16 little-endian bytes, so the same text gives a different digest than
        /// GetMD5HashFromASCIIString. For example, "ab" is hashed as the 4 bytes 61 00 62 00.
        /// </summary>
        public static string GetMD5HashFromString(string text)
        {
            System.Text.Encoder encoder = System.Text.Encoding.Unicode.GetEncoder();
            // Unicode encoding writes exactly two bytes per char, including each half of a
            // surrogate pair.
            byte[] unicodeText = new byte[text.Length * 2];
            encoder.GetBytes(text.ToCharArray(), 0, text.Length, unicodeText, 0, true);
            MD5 md5 = new MD5CryptoServiceProvider();
            byte[] result = md5.ComputeHash(unicodeText);
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            for (int i = 0; i < result.Length; i++)
                sb.Append(result[i].ToString("x2"));
            return sb.ToString();
        }

        public static string GetMD5HashFromFile(string filename)
        {
            // FileShare.ReadWrite lets the file be hashed while other handles have it open for
            // writing.
            FileStream stream = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            string returnValue = GetMD5HashFromStream(stream);
            stream.Close();
            return returnValue;
        }

        public static string GetMD5HashFromStream(Stream stream)
        {
            // Rewinds so the whole stream is hashed regardless of its current position. This
            // requires a seekable stream, and it leaves the position at the end.
            stream.Seek(0, System.IO.SeekOrigin.Begin);
            
            byte[] data = new byte[stream.Length];
            stream.Read(data, 0, data.Length);
            MD5 md5 = new MD5CryptoServiceProvider();
            byte[] result = md5.ComputeHash(data);
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            for (int i = 0; i < result.Length; i++)
                sb.Append(result[i].ToString("x2"));
            return sb.ToString();
        }

        private static string GenerateKey()
        {
            DESCryptoServiceProvider desCrypto = (DESCryptoServiceProvider)DESCryptoServiceProvider.Create();
            return System.Text.ASCIIEncoding.ASCII.GetString(desCrypto.Key);
        }

        /// <summary>
        /// Opens the file and hands it to the Stream overload. The finally closes it even if
        /// encryption throws. A second Close after the inner one does nothing.
        /// </summary>
        public static void EncryptStream(string inputFilename, string outputFilename, SecureString key)
        {
            FileStream inputStreamReader = null;
            try
            {
                inputStreamReader = System.IO.File.OpenRead(inputFilename);

                EncryptStream(inputStreamReader, outputFilename, key);
            }
            finally
            {
                if (inputStreamReader != null)
                    inputStreamReader.Close();
            }
        }

        /// <summary>
        /// Encrypts into memory and closes the caller's input stream. It reads Length bytes from
        /// the current position, so the input should be positioned at its start.
        /// </summary>
        public static Stream EncryptStream(Stream inputStream, SecureString key)
        {
            // Get a new DES provider
            DESCryptoServiceProvider desCrypto = new DESCryptoServiceProvider();

            // Set the key
            string keyText = SecureStringToString(key);
            // DES needs an 8-byte key and an 8-byte IV, so the key text must be exactly 8 ASCII
            // characters. Any other length makes these setters throw a CryptographicException.
            desCrypto.Key = System.Text.ASCIIEncoding.ASCII.GetBytes(keyText);
            desCrypto.IV = System.Text.ASCIIEncoding.ASCII.GetBytes(keyText);
            keyText = null;

            ICryptoTransform encryptor = desCrypto.CreateEncryptor();
            MemoryStream outputStream = new MemoryStream();

            // Write the stream out to the writer
            CryptoStream cryptStream = new CryptoStream(outputStream, encryptor, CryptoStreamMode.Write);
            byte[] data = new byte[inputStream.Length];
            inputStream.Read(data, 0, data.Length);
            cryptStream.Write(data, 0, data.Length);
            // Closing flushes the final padded block. With the default PKCS7 padding, the output
            // is the input rounded up to the next multiple of 8, so 10 bytes become 16 and 16
            // bytes become 24.
            cryptStream.Close();
            inputStream.Close();

            // Closing the crypto stream closed the memory stream too: its bytes go back in a new one.
            return new MemoryStream(outputStream.ToArray());
        }

        /// <summary>
        /// Same encryption, but written to a file. FileMode.Create overwrites any existing file.
        /// </summary>
        public static void EncryptStream(Stream inputStream, string outputFilename, SecureString key)
        {
            // Get a new DES provider
            DESCryptoServiceProvider desCrypto = new DESCryptoServiceProvider();

            // Set the key
            string keyText = SecureStringToString(key);
            desCrypto.Key = System.Text.ASCIIEncoding.ASCII.GetBytes(keyText);
            desCrypto.IV = System.Text.ASCIIEncoding.ASCII.GetBytes(keyText);
            keyText = null;

            ICryptoTransform encryptor = desCrypto.CreateEncryptor();
            FileStream outputStream = new FileStream(outputFilename, FileMode.Create, FileAccess.Write);

            // Write the stream out to the writer
            CryptoStream cryptStream = new CryptoStream(outputStream, encryptor, CryptoStreamMode.Write);
            byte[] data = new byte[inputStream.Length];
            inputStream.Read(data, 0, data.Length);
            cryptStream.Write(data, 0, data.Length);
            cryptStream.Close();
            inputStream.Close();
            // The crypto stream's Close has already closed this file stream, so this call has no
            // further effect.
            outputStream.Close();
        }

        public static void DecryptFile(string inputFilename, string outputFilename, SecureString key)
        {
            // The cast succeeds because the Stream overload builds its result as a MemoryStream.
            MemoryStream outputStream = DecryptFile(inputFilename, key) as MemoryStream;

            FileStream fileStream = null;
            try
            {
                // File.Create truncates an existing output file before the decrypted bytes are
                // written.
                fileStream = File.Create(outputFilename);
                byte[] data = outputStream.ToArray();
                fileStream.Write(data, 0, data.Length);
            }
            finally
            {
                if (fileStream != null)
                    fileStream.Close();
            }
        }

        /// <summary>
        /// The file is closed in the finally block. The returned stream lives in memory, so it
        /// stays usable afterwards.
        /// </summary>
        public static Stream DecryptFile(string inputFilename, SecureString key)
        {
            FileStream inputStreamReader = null;
            Stream stream = null;
            try
            {
                // Create the file stream reader interface FileStream
                inputStreamReader = new FileStream(inputFilename, FileMode.Open, FileAccess.Read);

                // Read in the stream
                stream = DecryptFile(inputStreamReader, key);
            }
            finally
            {
                if (inputStreamReader != null)
                    inputStreamReader.Close();
            }   

            return stream;
        }

        /// <summary>
        /// Decryption must use the same key text that encrypted the data, because the key bytes
        /// also serve as the IV.
        /// </summary>
        public static Stream DecryptFile(Stream inputStream, SecureString key)
        {
            DESCryptoServiceProvider desCrypto = null;
            CryptoStream cryptStream = null;
            MemoryStream outputStream = null;

            try
            {
                // Setup our DES cryptography provider
                desCrypto = new DESCryptoServiceProvider();

                string keyText = SecureStringToString(key);
                desCrypto.Key = System.Text.ASCIIEncoding.ASCII.GetBytes(keyText);
                desCrypto.IV = System.Text.ASCIIEncoding.ASCII.GetBytes(keyText);
                keyText = null;

                // Create the decryptor and stream
                ICryptoTransform decryptor = desCrypto.CreateDecryptor();
                // Rewinds before decrypting, so the input must be seekable.
                inputStream.Position = 0;
                cryptStream = new CryptoStream(inputStream, decryptor, CryptoStreamMode.Read);

                outputStream = new MemoryStream();
                // A wrong key or truncated data usually surfaces here as a CryptographicException
                // when the padding is checked.
                cryptStream.CopyTo(outputStream);
                outputStream.Position = 0;
            }
            catch
            {
                // On failure, the partial output is discarded and the original exception is
                // rethrown.
                if (outputStream != null)
                {
                    outputStream.Close();
                }

                outputStream = null;
                throw;
            }
            finally
            {
                // Closing the CryptoStream also closes the input stream. Errors from closing are
                // swallowed so they can't replace an exception already in flight.
                try
                {
                    if (cryptStream != null)
                    {
                        cryptStream.Close();
                    }
                }
                catch
                {
                }

                cryptStream = null;
            }

            return outputStream;
        }

        /// <summary>
        /// Copies the secret into an unmanaged BSTR, builds a managed string from it, and then
        /// zeroes and frees the BSTR. The returned string is an ordinary managed string.
        /// </summary>
        public static string SecureStringToString(SecureString secureString)
        {
            IntPtr valuePtr = IntPtr.Zero;
            try
            {
                valuePtr = Marshal.SecureStringToBSTR(secureString);
                return Marshal.PtrToStringUni(valuePtr);
            }
            finally
            {
                if (valuePtr != IntPtr.Zero)
                    Marshal.ZeroFreeBSTR(valuePtr);
            }
        }

        public static SecureString StringToSecureString(string str)
        {
            SecureString secureString = new SecureString();
            // A null or empty input yields an empty SecureString rather than an exception.
            if (!string.IsNullOrEmpty(str))
            {
                foreach (char c in str)
                {
                    secureString.AppendChar(c);
                }
            }
            // Being read-only, the shared static instances can't be appended to or cleared later.
            secureString.MakeReadOnly();
            return secureString;
        }

        /// <summary>
        /// The buffer is as long as the ciphertext, and zero padding isn't removed, so trailing
        /// '\0' characters stay in the result. For example, 5 encrypted characters come back as
        /// those 5 characters plus 27 '\0'.
        /// </summary>
        public static string DecryptRJ256(string text)
        {
            // A 256-bit block size is Rijndael rather than AES, which fixes the block at 128 bits.
            // These settings must match EncryptRJ256 exactly.
            RijndaelManaged RijndaelCipher = new RijndaelManaged
            {
                Padding = PaddingMode.Zeros,
                Mode = CipherMode.CBC,
                KeySize = 256,
                BlockSize = 256
            };

            byte[] Key = System.Text.Encoding.ASCII.GetBytes(SecureStringToString(encryptionKey));
            byte[] IV = System.Text.Encoding.ASCII.GetBytes(SecureStringToString(encryptionIV)); // will give an array of bytes
            // Rijndael-256 takes a 32-byte key and IV: the key is padded with zeros, the IV cut.
            Array.Resize(ref Key, 32);
            Array.Resize(ref IV, 32);

            ICryptoTransform Decryptor = RijndaelCipher.CreateDecryptor(Key, IV);

            // will give an array of bytes
            byte[] EncryptedData = Convert.FromBase64String(text);

            // Convert.FromBase64String above throws a FormatException for input that isn't valid
            // Base64.
            byte[] DecryptedData = new byte[EncryptedData.Length];

            var memoryStream = new MemoryStream(EncryptedData);

            var cs = new CryptoStream(memoryStream, Decryptor, CryptoStreamMode.Read);
            cs.Read(DecryptedData, 0, DecryptedData.Length);

            return System.Text.Encoding.ASCII.GetString(DecryptedData);
        }

        /// <summary>
        /// Zero padding rounds the ASCII bytes up to 32-byte blocks. A 5-character text becomes 32
        /// bytes, which is 44 Base64 characters, and a 40-character text becomes 64 bytes, which is
        /// 88 characters.
        /// </summary>
        public static string EncryptRJ256(string text)
        {
            RijndaelManaged RijndaelCipher = new RijndaelManaged
            {
                Padding = PaddingMode.Zeros,
                Mode = CipherMode.CBC,
                KeySize = 256,
                BlockSize = 256
            };

            byte[] Key = System.Text.Encoding.ASCII.GetBytes(SecureStringToString(encryptionKey));
            byte[] IV = System.Text.Encoding.ASCII.GetBytes(SecureStringToString(encryptionIV)); // will give an array of bytes
            // Rijndael-256 takes a 32-byte key and IV: the key is padded with zeros, the IV cut.
            Array.Resize(ref Key, 32);
            Array.Resize(ref IV, 32);

            ICryptoTransform Encryptor = RijndaelCipher.CreateEncryptor(Key, IV);

            MemoryStream memoryStream = new MemoryStream();

            CryptoStream cs = new CryptoStream(memoryStream, Encryptor, CryptoStreamMode.Write);

            // Characters outside ASCII are encoded as '?' before encryption.
            byte[] plainTextBytes = System.Text.Encoding.ASCII.GetBytes(text);

            cs.Write(plainTextBytes, 0, plainTextBytes.Length);
            // Writes the padded last block. Without it, ToArray below would miss the final partial
            // block.
            cs.FlushFinalBlock();

            byte[] CypherTextBytes = memoryStream.ToArray();

            return Convert.ToBase64String(CypherTextBytes);
        }
    }
}
