using Xunit;

namespace Tests
{
    using Assert = Xunit.Assert;

    public class SmokeTests
    {
        [Fact]
        public void ToDictParsesAQueryString()
        {
            var dict = Brateza.Extension.StringExtension.ToDict("a=1&b=2");
            Assert.Equal("1", dict["a"]);
            Assert.Equal("2", dict["b"]);
        }
    }
}
