using System;
using System.Security.Cryptography;
using System.IO;
using System.Text;


namespace Ralbevel.ApplicationAssembly
{
    public partial class Encryption
    {
        public const string c_sCryptKey = "<crypt-key>";

        private static byte[] EncryptBytes(byte[] clearBytes, byte[] Key, byte[] IV)
        {
            MemoryStream memoryStream = new MemoryStream();
            Rijndael rijndael = Rijndael.Create();
            // Key must be 16, 24 or 32 bytes and IV must match the 16-byte block size, or the
            // setters throw CryptographicException.
            rijndael.Key = Key;
            rijndael.IV = IV;
            CryptoStream cryptoStream = new CryptoStream(memoryStream, rijndael.CreateEncryptor(), CryptoStreamMode.Write);
            cryptoStream.Write(clearBytes, 0, clearBytes.Length);
            // Closing the crypto stream writes the final padded block, so it must come before
            // ToArray or the last block is lost; ToArray still works on a closed MemoryStream.
            cryptoStream.Close();
            // With the default PKCS7 padding the output is rounded up to the next 16-byte block,
            // so 20 input bytes give 32, and 16 give 32.
            return memoryStream.ToArray();
        }

        private static byte[] DecryptBytes(byte[] cipherBytes, byte[] Key, byte[] IV)
        {
            MemoryStream memoryStream = new MemoryStream();
            Rijndael rijndael = Rijndael.Create();
            rijndael.Key = Key;
            rijndael.IV = IV;
            CryptoStream cryptoStream = new CryptoStream(memoryStream, rijndael.CreateDecryptor(), CryptoStreamMode.Write);
            cryptoStream.Write(cipherBytes, 0, cipherBytes.Length);
            // With the wrong key or IV the padding check usually fails here and throws
            // CryptographicException, so nothing is returned.
            cryptoStream.Close();
            return memoryStream.ToArray();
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
            byte[] clearBytes = Encoding.Unicode.GetBytes(clearText);
            DeriveBytes deriveBytes = new Rfc2898DeriveBytes(Password, s_Salt);
            // Each GetBytes continues the derived sequence, so the key and then the IV get
            // different bytes.
            byte[] encryptedData = Encryption.EncryptBytes(clearBytes, deriveBytes.GetBytes(32), deriveBytes.GetBytes(16));
            return Convert.ToBase64String(encryptedData);
        }

        /// <summary>
        /// Reverses EncryptString; a wrong password throws CryptographicException or gives other text.
        /// </summary>
        public static string DecryptString(string cipherText, string Password)
        {
            byte[] cipherBytes = Convert.FromBase64String(cipherText);
            DeriveBytes deriveBytes = new Rfc2898DeriveBytes(Password, s_Salt);
            byte[] decryptedData = Encryption.DecryptBytes(cipherBytes, deriveBytes.GetBytes(32), deriveBytes.GetBytes(16));
            return Encoding.Unicode.GetString(decryptedData);
        }

        /// <summary>
        /// The obfuscator's per-instance hook; nothing is left to do here once the start-up call
        /// in Initialize has run.
        /// </summary>
        static partial void OnCreated(Encryption sender);

        public Encryption()
        {
            // Initialize runs before OnCreated, so OnCreated sees the state it sets up.
            Encryption.Initialize();
            OnCreated(this);
        }

        internal static void Initialize()
        {
            Obfuscator.StartupHook.Run();
        }
    }
}
