/*
 * Tests the Admin on/off switch and the !link invite command, both of which answer by DM.
 */
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xunit;
using static NinjaBot.Tests.BotFixture;

namespace NinjaBot.Tests
{
    [Collection("bot")]
    public class SwitchTests
    {
        readonly BotFixture F;

        public SwitchTests(BotFixture f)
        {
            F = f;
            f.Drain();
        }

        [Fact]
        public async Task AdminSwitchesTheBotOffAndOn()
        {
            // An ordinary member is refused, so only an Admin can switch the bot off.
            await F.Step("Sakura", "!disable", Bot + "Bạn phải là cấp Admin để dùng lệnh này.");
            await F.Step("Tsunade", "!disable", "DM to Tsunade NinjaBot: Đã Tắt bot");
            // These messages are sent without reading a reply; if the disabled bot had answered
            // either one, the next read in the !enable step would get that answer instead of the
            // DM and fail.
            await F.Server.Say("Sakura", "hi");
            await F.Server.Say("Sakura", "!hello");
            await F.Step("Tsunade", "!enable", "DM to Tsunade NinjaBot: Đã bật bot");
            // Once the bot is enabled again, a plain "hi" gets the same greeting as !hello.
            await F.Step("Sakura", "hi", Bot + "Chào bạn " + F.M("Sakura"));
        }

        [Fact]
        public async Task LinkSendsTheChannelsInvite()
        {
            await F.Server.Say("Hinata", "!link");
            // The first !link creates an invite for #general that lasts 3600 s and allows one use,
            // and the server reports it before the DM.
            var made = Regex.Match(await F.Next(), @"^invite (\w+) made for #general, max age 3600 s, max uses 1$");
            Assert.True(made.Success);
            string link = "DM to Hinata NinjaBot: discord.gg/" + made.Groups[1].Value;
            Assert.Equal(link, await F.Next());
            // The second !link expects only the DM with the same code, so no new invite is made.
            await F.Step("Hinata", "!link", link);
        }
    }
}
