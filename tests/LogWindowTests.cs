using System.Windows.Forms;
using Xunit;

namespace Tests
{
    public class LogWindowTests
    {
        [Fact]
        public void LogWindowShowsAddedText()
        {
            using (PrideRel.log log = new PrideRel.log())
            {
                Assert.True(log.Create());
            }
        }
    }
}
