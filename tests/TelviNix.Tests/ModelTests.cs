using TelviNix.Model;
using Xunit;

namespace TelviNix.Tests
{
    public class ModelTests
    {
        [Fact]
        public void PlaceholderUntilTheAppStarts()
        {
            Assert.NotNull(typeof(AspNetUser));
        }
    }
}
