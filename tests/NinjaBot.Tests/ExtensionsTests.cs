/*
 * Checks that answer numbers 1 to 5 convert to the letters A to E, or, with true, to
 * regional-indicator emoji, and that those emoji convert back to the same number.
 */
using Ninja_Bot;
using Xunit;

namespace NinjaBot.Tests
{
    public class ExtensionsTests
    {
        [Fact]
        public void LabelsAndReactionsMapToAnswerNumbersAndBack()
        {
            string[] reactions = { "🇦", "🇧", "🇨", "🇩", "🇪" };
            for (int i = 1; i <= 5; i++)
            {
                Assert.Equal("ABCDE"[i - 1].ToString(), i.NumberToText());
                Assert.Equal(reactions[i - 1], i.NumberToText(true));
                Assert.Equal(i, reactions[i - 1].TextToNumber());
            }
            // Text that is not one of the five emoji, even the letter "A", parses to 0, and
            // numbers outside 1 to 5, such as 0 and 6, give an empty string.
            Assert.Equal(0, "👍".TextToNumber());
            Assert.Equal(0, "A".TextToNumber());
            Assert.Equal("", 0.NumberToText(true));
            Assert.Equal("", 6.NumberToText());
        }
    }
}
