using IxleRel.Controllers;
using Xunit;

namespace IxleRel.Tests
{
    public class AESTests
    {
        [Fact]
        public void EncryptedTextDecryptsBackAndForeignTextGivesEmpty()
        {
            string plain = "Zażółć gęślą jaźń";

            string cipher = AES.EncryptString(plain);

            Assert.NotEqual(plain, cipher);
            Assert.Equal(plain, AES.DecryptString(cipher));
            // Text that is not a cipher decrypts to an empty string instead of throwing.
            Assert.Equal("", AES.DecryptString("to nie jest szyfr"));
        }
    }
}
