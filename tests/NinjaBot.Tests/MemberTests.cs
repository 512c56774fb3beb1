/*
 * Tests the member commands that need Kage rank and the rank check itself, acting as whoever holds
 * Kage when the test runs. Each step expects the server-side change (a nickname or a role) before
 * the bot's confirmation.
 */
using System.Linq;
using System.Threading.Tasks;
using Xunit;
using static NinjaBot.Tests.BotFixture;

namespace NinjaBot.Tests
{
    [Collection("bot")]
    public class MemberTests
    {
        readonly BotFixture F;

        public MemberTests(BotFixture f)
        {
            F = f;
            f.Drain();
        }

        /// <summary>
        /// The Kage is read from current roles because election tests can move the role; First
        /// throws if no member holds it.
        /// </summary>
        string Kage => F.Server.Members.Select(m => (string)m["username"]).First(m => F.Server.HasRole(m, "Kage"));

        [Fact]
        public async Task KageRenamesAMember()
        {
            // The second step sets the nickname back to "Hinata" through the "Đặt Tên" alias, so
            // the nick lookups of later tests see the plain name again.
            await F.Step(Kage, "!name @Hinata Hime Hyuga", "Hinata's nickname: Hime Hyuga", Bot + $"{F.M("Hinata")} bây giờ bạn là **Hime Hyuga**");
            await F.Step(Kage, "!Đặt Tên @Hinata Hinata", "Hinata's nickname: Hinata", Bot + $"{F.M("Hinata")} bây giờ bạn là **Hinata**");
        }

        [Fact]
        public async Task RanksOfMinPermissions()
        {
            // Neither an ordinary member nor the bot itself passes the Kage check.
            await F.Step("Sakura", "!name @Hinata X", Bot + "Bạn phải là cấp Kage để dùng lệnh này.");
            await F.Step("NinjaBot", "!name @Hinata X", Bot + "Bạn phải là cấp Kage để dùng lệnh này.");
            // Kage rank is not enough for an Admin command, while both Tsunade and Hashirama pass,
            // and each gets the answer by DM.
            await F.Step(Kage, "!endvote", Bot + "Bạn phải là cấp Admin để dùng lệnh này.");
            await F.Step("Tsunade", "!endvote", "DM to Tsunade NinjaBot: Đã đóng bầu cử.");
            await F.Step("Hashirama", "!endvote", "DM to Hashirama NinjaBot: Đã đóng bầu cử.");
        }

        [Fact]
        public async Task KagePutsAMemberInAVillage()
        {
            // The role grant is reported before the confirmation, and the role check proves it
            // took effect.
            await F.Step(Kage, "!Đặt Làng @Hinata Làng Lá", "role Làng Lá added to Hinata", Bot + $"{F.M("Hinata")} bây giờ bạn thuộc **Làng Lá**");
            Assert.True(F.Server.HasRole("Hinata", "Làng Lá"));
        }
    }
}
