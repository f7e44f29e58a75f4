/*
 * Checks that CPSettings stores each value as it is set: a fresh instance reads back the address
 * and port, and SellDateLabel keeps its default.
 */
using Xunit;

namespace GalleDor.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void SettingWrittenIsReadBackByNewSettings()
        {
            new CPSettings { ServerAddress = "127.0.0.1", ServerPort = 6123 };
            var again = new CPSettings();
            Assert.Equal("127.0.0.1", again.ServerAddress);
            Assert.Equal(6123, again.ServerPort);
            Assert.Equal("Sell Date", again.SellDateLabel);
        }
    }
}
