using Xunit;
namespace Arena.Tests
{
    public class SmokeTests : ArenaTest
    {
        [Fact]
        public void ReachesPlay()
        {
            StartPlaying();
            Assert.NotNull(Hero(1));
            Assert.NotNull(Hero(2));
        }
    }
}
