/*
 * Checks that the bot's startup output shows its game status and that !hello is answered with a
 * greeting that mentions the sender.
 */
using Xunit;
using static NinjaBot.Tests.BotFixture;

namespace NinjaBot.Tests
{
    [Collection("bot")]
    public class StartTests
    {
        readonly BotFixture F;

        public StartTests(BotFixture f)
        {
            F = f;
            f.Drain();
        }

        [Fact]
        public async System.Threading.Tasks.Task BotComesUpWithItsGameAndAnswersHello()
        {
            Assert.Contains("NinjaBot plays Boruto :3", F.StartLines);
            await F.Step("Naruto", "!hello", Bot + "Chào bạn " + F.M("Naruto"));
        }
    }
}
