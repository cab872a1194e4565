using Xunit;

namespace Chip_DP3365SA_Pro.Tests
{
    public class ChipTests
    {
        [Fact]
        public void InitParam_GivesOneParamSetPerFrequencyFromTheCard()
        {
            var chip = TestCard.InitChip(out var card);

            Assert.Equal("DP3365SA", chip.ModeName);
            Assert.Equal(2, chip.VsFreqVersion);
            Assert.Equal(2, chip.CardParam.Count);
            Assert.All(chip.CardParam, x =>
            {
                Assert.Equal(100, x.BlankTime);
                Assert.Equal(25m, x.DclkClock);
                Assert.True(x.IsEnabled);
                Assert.Equal(2 * 0xFFFF, x.BlankTimeMax);
            });
        }
    }
}
