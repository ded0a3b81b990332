/*
 * Tests the Crypto helpers. AES encryption must round-trip both ASCII and non-ASCII text and must
 * give text other than the input. AES decryption of input that is not Base64 gives an empty
 * string. The Base64 helpers encode through UTF-8 and turn empty or null input into an empty
 * string.
 */
using deeplink_launcher.crypto;
using Xunit;

namespace Launcher.Tests
{
    public class CryptoTests
    {
        [Theory]
        [InlineData("pipe-name")]
        [InlineData("Café ÿ 東京")]
        public void AesRoundTripGivesThePlainText(string plain)
        {
            string cipher = Crypto.AESEncrypt256(plain);

            Assert.NotEqual(string.Empty, cipher);
            Assert.NotEqual(plain, cipher);
            Assert.Equal(plain, Crypto.AESDecrypt256(cipher));
        }

        [Fact]
        public void AesDecryptOfTextThatIsNotBase64GivesEmpty()
        {
            Assert.Equal(string.Empty, Crypto.AESDecrypt256("not base64 !"));
        }

        [Fact]
        public void Base64EncodesAndDecodesAndEmptyGivesEmpty()
        {
            // In UTF-8, é takes two bytes (C3 A9), so the five letters make six bytes and exactly
            // eight Base64 characters with no padding.
            Assert.Equal("aMOpbGxv", Crypto.Base64Encoding("héllo"));
            Assert.Equal("héllo", Crypto.Base64Decoding("aMOpbGxv"));
            Assert.Equal(string.Empty, Crypto.Base64Encoding(string.Empty));
            Assert.Equal(string.Empty, Crypto.Base64Decoding(null));
        }
    }
}
