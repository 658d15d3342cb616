/*
 * Round-trips text through Encryption.EncryptString and DecryptString and checks that a password
 * differing only in letter case does not give the text back.
 */
using System.Security.Cryptography;
using Ralbevel.ApplicationAssembly;
using Xunit;

namespace SyreFen.Tests
{
    public class EncryptionTests
    {
        /// <summary>
        /// The en dash and umlauts check that characters outside ASCII survive the round trip.
        /// </summary>
        private const string Text = "ftp://profiles.invalid/list – äöü";

        [Fact]
        public void DecryptString_ReturnsTheTextEncryptedWithTheSamePassword()
        {
            string cipher = Encryption.EncryptString(Text, "password");

            Assert.NotEqual(Text, cipher);
            Assert.Equal(Text, Encryption.DecryptString(cipher, "password"));
        }

        [Fact]
        public void DecryptString_WithAnotherPassword_DoesNotReturnTheText()
        {
            string cipher = Encryption.EncryptString(Text, "password");

            string decrypted;
            // A wrong password may either throw CryptographicException or return other text; both
            // pass, and null stands for the throw.
            try
            {
                decrypted = Encryption.DecryptString(cipher, "Password");
            }
            catch (CryptographicException)
            {
                decrypted = null;
            }
            Assert.NotEqual(Text, decrypted);
        }
    }
}
