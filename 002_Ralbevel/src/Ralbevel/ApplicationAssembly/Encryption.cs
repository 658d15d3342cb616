using System;
using System.Security.Cryptography;
using System.IO;
using System.Text;
using System.Runtime.CompilerServices;


namespace Ralbevel.ApplicationAssembly
{
    public partial class Encryption
    {
        public const string c_sCryptKey = "<crypt-key>";

        private static byte[] EncryptBytes(object clearBytes, object Key, object IV)
        {
            MemoryStream memoryStream = new MemoryStream();
            Rijndael rijndael = (Rijndael)Encryption.CreateRijndael();
            // Key must be 16, 24 or 32 bytes and IV must match the 16-byte block size, or the
            // setters throw CryptographicException.
            Encryption.SetKey(rijndael, Key);
            Encryption.SetIV(rijndael, IV);
            CryptoStream cryptoStream = new CryptoStream(memoryStream, (ICryptoTransform)Encryption.CreateEncryptor(rijndael), CryptoStreamMode.Write);
            // A null or non-byte-array input fails on these casts before anything is written.
            Encryption.WriteStream(cryptoStream, clearBytes, 0, ((Array)clearBytes).Length);
            // Closing the crypto stream writes the final padded block, so it must come before
            // ToArray or the last block is lost; ToArray still works on a closed MemoryStream.
            Encryption.CloseStream(cryptoStream);
            // With the default PKCS7 padding the output is rounded up to the next 16-byte block,
            // so 20 input bytes give 32, and 16 give 32.
            byte[] encryptedBytes = (byte[])Encryption.ToArray(memoryStream);
            return encryptedBytes;
        }

        private static byte[] DecryptBytes(object cipherBytes, object Key, object IV)
        {
            MemoryStream memoryStream = new MemoryStream();
            Rijndael rijndael = (Rijndael)Encryption.CreateRijndael();
            Encryption.SetKey(rijndael, Key);
            Encryption.SetIV(rijndael, IV);
            CryptoStream cryptoStream = new CryptoStream(memoryStream, (ICryptoTransform)Encryption.CreateDecryptor(rijndael), CryptoStreamMode.Write);
            Encryption.WriteStream(cryptoStream, cipherBytes, 0, ((Array)cipherBytes).Length);
            // With the wrong key or IV the padding check usually fails here and throws
            // CryptographicException, so nothing is returned.
            Encryption.CloseStream(cryptoStream);
            byte[] decryptedBytes = (byte[])Encryption.ToArray(memoryStream);
            return decryptedBytes;
        }

        /// <summary>
        /// Salt of the password derivation; encryption and decryption must use the same one.
        /// </summary>
        private static readonly byte[] s_Salt = { 0x52, 0x61, 0x6C, 0x62, 0x65, 0x76, 0x65, 0x6C, 0x53, 0x79, 0x72, 0x65, 0x46 };

        /// <summary>
        /// Unicode bytes of the text, Rijndael with a 32-byte key and the 16-byte IV derived in turn
        /// from the password, returned as Base64.
        /// </summary>
        public static string EncryptString(string clearText, string Password)
        {
            object clearBytes = Encryption.GetBytes(Encryption.GetUnicodeEncoding(), clearText);
            DeriveBytes deriveBytes = new Rfc2898DeriveBytes(Password, s_Salt);
            object encryptedData = Encryption.InvokeEncrypt(clearBytes, Encryption.DeriveBytes(deriveBytes, 32), Encryption.DeriveBytes(deriveBytes, 16));
            return (string)Encryption.ToBase64(encryptedData);
        }

        /// <summary>
        /// Reverses EncryptString; a wrong password throws CryptographicException or gives other text.
        /// </summary>
        public static string DecryptString(string cipherText, string Password)
        {
            object cipherBytes = Encryption.FromBase64(cipherText);
            DeriveBytes deriveBytes = new Rfc2898DeriveBytes(Password, s_Salt);
            object decryptedData = Encryption.InvokeDecrypt(cipherBytes, Encryption.DeriveBytes(deriveBytes, 32), Encryption.DeriveBytes(deriveBytes, 16));
            return (string)Encryption.GetString(Encryption.GetUnicodeEncoding(), decryptedData);
        }

        /// <summary>
        /// The obfuscator's per-instance hook; nothing is left to do here once the start-up call
        /// in Initialize has run.
        /// </summary>
        static partial void aha(Encryption sender);

        public Encryption()
        {
            // Initialize runs before aha, so aha sees the state it sets up.
            Encryption.Initialize();
            aha(this);
        }

        internal static object CreateRijndael()
        {
            return Rijndael.Create();
        }

        internal static void SetKey(object Sender, object objkey)
        {
            ((SymmetricAlgorithm)Sender).Key = (byte[])objkey;
        }

        internal static void SetIV(object Sender, object objiv)
        {
            ((SymmetricAlgorithm)Sender).IV = (byte[])objiv;
        }

        internal static object CreateEncryptor(object Sender)
        {
            return ((SymmetricAlgorithm)Sender).CreateEncryptor();
        }

        internal static void WriteStream(object Sender, object buffer, int index, int length)
        {
            ((Stream)Sender).Write((byte[])buffer, index, length);
        }

        internal static void CloseStream(object Sender)
        {
            ((Stream)Sender).Close();
        }

        internal static object ToArray(object Sender)
        {
            return ((MemoryStream)Sender).ToArray();
        }

        internal static bool ReturnTrue()
        {
            return true;
        }

        internal static bool ReturnFalse()
        {
            return false;
        }

        internal static object GetUnicodeEncoding()
        {
            // UTF-16 little-endian, two bytes per char, so "abc" gives 6 bytes; decode with the
            // same encoding.
            return Encoding.Unicode;
        }

        internal static object GetBytes(object Sender, object str)
        {
            return ((Encoding)Sender).GetBytes((string)str);
        }

        internal static void InitializeArray(object objarray, RuntimeFieldHandle fieldHandle)
        {
            RuntimeHelpers.InitializeArray((Array)objarray, fieldHandle);
        }

        internal static object DeriveBytes(object Sender, int size)
        {
            // Each call continues the derived sequence, so asking for the key and then the IV
            // gives different bytes.
            return ((DeriveBytes)Sender).GetBytes(size);
        }

        internal static object InvokeEncrypt(object clearBytes, object Key, object IV)
        {
            return Encryption.EncryptBytes(clearBytes, Key, IV);
        }

        internal static object ToBase64(object Sender)
        {
            // Four characters per three bytes, so 32 bytes give 44 characters.
            return Convert.ToBase64String((byte[])Sender);
        }

        internal static object CreateDecryptor(object Sender)
        {
            return ((SymmetricAlgorithm)Sender).CreateDecryptor();
        }

        internal static object FromBase64(object Sender)
        {
            // Throws FormatException when the text is not valid Base64.
            return Convert.FromBase64String((string)Sender);
        }

        internal static object InvokeDecrypt(object cipherBytes, object Key, object IV)
        {
            return Encryption.DecryptBytes(cipherBytes, Key, IV);
        }

        internal static object GetString(object Sender, object bytes)
        {
            return ((Encoding)Sender).GetString((byte[])bytes);
        }

        internal static void Initialize()
        {
            Obfuscator.StartupHook.Run();
        }
    }
}
