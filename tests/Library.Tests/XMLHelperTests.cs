/*
 * Checks that XMLHelper.UniversalTransaction reads Company/Code from a Universal Interchange even
 * though its root declares a default namespace, and that it gives null when the code or the
 * expected element path is absent.
 */
using Library.Helpers;
using Xunit;

namespace Library.Tests
{
    public class XMLHelperTests
    {
        const string Interchange = @"<?xml version=""1.0"" encoding=""utf-8""?>
<UniversalInterchange xmlns=""http://www.example.com/Schemas/Universal/2011/11"" version=""1.1"">
  <Header><SenderID>S</SenderID></Header>
  <Body><UniversalTransaction><TransactionInfo><DataContext>{0}</DataContext></TransactionInfo></UniversalTransaction></Body>
</UniversalInterchange>";

        [Fact]
        public void UniversalTransaction_reads_the_company_code()
        {
            var key = new XMLHelper(string.Format(Interchange, "<Company><Code>SYD</Code></Company><ServerID>SRV</ServerID>")).UniversalTransaction();
            Assert.Equal("SYD", key.companycode);
        }

        [Fact]
        public void UniversalTransaction_gives_null_without_a_company_code_or_for_other_XML()
        {
            Assert.Null(new XMLHelper(string.Format(Interchange, "<ServerID>SRV</ServerID>")).UniversalTransaction());
            // The company code sits straight under Body here, not under
            // UniversalTransaction/TransactionInfo/DataContext, so the path misses and null is
            // expected.
            Assert.Null(new XMLHelper("<UniversalShipmentRequest><Body><Company><Code>SYD</Code></Company></Body></UniversalShipmentRequest>").UniversalTransaction());
        }
    }
}
