/*
 * Tests drive the bot's Kage election by sending chat commands as server members and asserting the
 * exact replies and role changes that the fixture reports, in order. The classes in the "bot"
 * collection share one fixture, so one test can move the Kage role for the next.
 * RefusalsChangeAndInfo therefore reads the village and its Kage from current roles rather than
 * assuming them. ElectionDeadlineTests measures elapsed wall-clock time around a second election
 * to show that an earlier, closed election's timer does not end it.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xunit;
using static NinjaBot.Tests.BotFixture;

namespace NinjaBot.Tests
{
    [Collection("bot")]
    public class ElectionTests
    {
        readonly BotFixture F;

        public ElectionTests(BotFixture f)
        {
            F = f;
            // Drain runs before any step, because the bot and its output are shared with the other
            // test classes in the collection.
            f.Drain();
        }

        /// <summary>
        /// The display name is the member's nick from the server record, or the username when that
        /// nick is null.
        /// </summary>
        string Name(string username) => (string)F.Server.Find(username)["nick"] ?? username;

        /// <summary>
        /// Builds the exact reply to an accepted vote, for example Vote("Gaara", "Temari", "Làng
        /// Cát", 1, 2) ends with "(1/2)": one vote of the two needed.
        /// </summary>
        string Vote(string voter, string candidate, string village, int votes, int needed) =>
            Bot + $"{F.M(voter)} muốn bầu {F.M(candidate)} làm Kage của {village}!\nChat !vote {F.M(candidate)} để bầu chọn ! ({votes}/{needed})";

        Task Open(int minutes, string village) =>
            F.Step("Tsunade", $"!openvote {minutes} {village}", Bot + $"@here Bắt đầu bầu cử kage cho **{village}**. Thời hạn: {minutes} phút");

        [Fact]
        public async Task MajorityCrownsTheFirstKageOfAVillage()
        {
            // Makes sure no one in this village already holds Kage, so the role check after the
            // crowning proves the bot granted it.
            Assert.DoesNotContain(new[] { "Gaara", "Temari", "Kankuro" }, m => F.Server.HasRole(m, "Kage"));
            await Open(5, "Làng Cát");
            await F.Step("Gaara", "!vote @Temari", Vote("Gaara", "Temari", "Làng Cát", 1, 2));
            // The second vote reaches 2/2, and that one step yields the vote reply, the role grant
            // and the end announcement, in that order.
            await F.Step("Kankuro", "!bầu @Temari", Vote("Kankuro", "Temari", "Làng Cát", 2, 2), "role Kage added to Temari",
                Bot + $"Bầu chọn kết thúc!\n{F.M("Temari")} sẽ là Kage của Làng Cát");
            Assert.True(F.Server.HasRole("Temari", "Kage"));
            // The majority closed the election, so any later vote is answered as out of time.
            await F.Step("Gaara", "!vote @Kankuro", Bot + $"{F.M("Gaara")} đã hết thời gian bầu chọn!");
        }

        [Fact]
        public async Task DeadlineCrownsTheMostVoted()
        {
            await Open(1, "Làng Lá");
            // Three votes are needed and the deadline is one minute, so Kakashi's 2/3 and Sakura's
            // 1/3 are left without a majority.
            await F.Step("Sakura", "!vote @Kakashi", Vote("Sakura", "Kakashi", "Làng Lá", 1, 3));
            await F.Step("Sasuke", "!vote @Kakashi", Vote("Sasuke", "Kakashi", "Làng Lá", 2, 3));
            await F.Step("Kakashi", "!vote @Sakura", Vote("Kakashi", "Sakura", "Làng Lá", 1, 3));
            // At the deadline the most-voted candidate wins anyway; the sitting Kage loses the
            // role before Kakashi gains it.
            Assert.Equal("role Kage removed from Naruto", await F.Next(80));
            Assert.Equal("role Kage added to Kakashi", await F.Next());
            Assert.Equal(Bot + $"{F.M("Kakashi")} là kage hiện tại của Làng Lá", await F.Next());
            Assert.False(F.Server.HasRole("Naruto", "Kage"));
            // Even after the deadline has closed the election, !endvote still answers by DM.
            await F.Step("Tsunade", "!endvote", "DM to Tsunade NinjaBot: Đã đóng bầu cử.");
        }

        [Fact]
        public async Task RefusalsChangeAndInfo()
        {
            // Village membership and the Kage come from current roles, because
            // DeadlineCrownsTheMostVoted can move the Kage role first.
            var village = new[] { "Naruto", "Sakura", "Sasuke", "Kakashi", "Hinata" }.Where(m => F.Server.HasRole(m, "Làng Lá")).ToArray();
            string kage = village.Single(m => F.Server.HasRole(m, "Kage"));
            var free = village.Where(m => m != kage).ToArray();
            string v = free[0], a = free[1], b = free[2];
            // A strict majority is needed: 5 members give 5 / 2 + 1 = 3, and 4 members give 3 as
            // well.
            int needed = village.Length / 2 + 1;

            // No election is open yet, so the vote is refused as out of time.
            await F.Step(v, "!vote @" + a, Bot + $"{F.M(v)} đã hết thời gian bầu chọn!");
            await F.Step(v, "!openvote 5 Làng Lá", Bot + "Bạn phải là cấp Admin để dùng lệnh này.");
            await Open(5, "Làng Lá");
            // The four refusals below (candidate outside the village, voter outside it, the
            // sitting Kage, a self-vote) count no vote, so the first accepted vote shows 1.
            await F.Step(v, "!vote @Gaara", Bot + $"{F.M(v)} người bạn bầu không thuộc **Làng Lá**!");
            await F.Step("Gaara", "!vote @" + a, Bot + $"{F.M("Gaara")} bạn không thuộc **Làng Lá**!");
            await F.Step(v, "!vote @" + kage, Bot + $"{F.M(kage)} đang là kage đương nhiệm!");
            await F.Step(v, "!vote @" + v, Bot + $"{F.M(v)} không thể tự bầu chính mình được!");
            await F.Step(v, "!vote @" + a, Vote(v, a, "Làng Lá", 1, needed));
            // A second !vote is refused and names the candidate already chosen.
            await F.Step(v, "!vote @" + b, Bot + $"{F.M(v)} Vote được một lần thôi!\nBạn đã bầu cho {Name(a)}");
            // !change moves the vote to b, which then shows 1; a is left with none, as !i @a
            // confirms below.
            await F.Step(v, "!change @" + b, Vote(v, b, "Làng Lá", 1, needed));
            await F.Step(v, "!voteinfo", Bot + $"Danh sách những người đã được bầu cử ```{Name(b)}: 1/{needed}\n```");
            await F.Step(v, "!i @" + b, Bot + $"Danh sách những người đã bầu cử cho {Name(b)}```{Name(v)}\n```");
            await F.Step(v, "!i @" + a, Bot + $"{F.M(a)} chưa được ai bầu cử.");
            await F.Server.Say(v, "!votehelp");
            var help = await F.Next();
            Assert.StartsWith(Bot + "Các lệnh của bầu cử [!votehelp: Hiện các lệnh của bầu cử]", help);
            // Five commands are listed, counted by their " [!" prefixes, and the count includes
            // the !votehelp entry itself.
            Assert.Equal(5, Regex.Matches(help, @" \[!").Count);
            await F.Step("Tsunade", "!endvote", "DM to Tsunade NinjaBot: Đã đóng bầu cử.");
            await F.Step(v, "!vote @" + a, Bot + $"{F.M(v)} đã hết thời gian bầu chọn!");

            await Open(5, "Làng Mưa");
            // The refusal for a village with too few members comes on the vote, not on !openvote.
            await F.Step("Konan", "!vote @Yahiko", Bot + "Số thành viên của Làng Mưa quá ít để bầu cử kage");
            await Open(5, "Akatsuki");
            await F.Step("Konan", "!vote @Yahiko", Vote("Konan", "Yahiko", "Akatsuki", 1, 2));
            await F.Step("Tsunade", "!endvote", "DM to Tsunade NinjaBot: Đã đóng bầu cử.");
        }
    }

    /// <summary>Its own bot, so that its minute of waiting runs beside the other tests.</summary>
    public class ElectionDeadlineTests : IClassFixture<BotFixture>
    {
        readonly BotFixture F;

        public ElectionDeadlineTests(BotFixture f) => F = f;

        [Fact]
        public async Task DeadlineWithNoVotesClosesTheElection()
        {
            // The deadline of an election closed by !endvote must not end the next one.
            await F.Step("Tsunade", "!openvote 1 Làng Lá", Bot + "@here Bắt đầu bầu cử kage cho **Làng Lá**. Thời hạn: 1 phút");
            // The first election is closed at once, but its one-minute deadline is still pending.
            await F.Step("Tsunade", "!endvote", "DM to Tsunade NinjaBot: Đã đóng bầu cử.");
            // The 15-second gap puts the first election's deadline about 45 s after the second
            // opening, well before the second one's own deadline of 60 s.
            await Task.Delay(15000);
            await F.Step("Tsunade", "!openvote 1 Làng Cát", Bot + "@here Bắt đầu bầu cử kage cho **Làng Cát**. Thời hạn: 1 phút");
            var opened = DateTime.Now;
            string answer;
            // The loop may run at most 90 s, which is past the second election's one-minute
            // deadline.
            var deadline = opened.AddSeconds(90);
            do
            {
                Assert.True(DateTime.Now < deadline);
                await Task.Delay(3000);
                await F.Server.Say("Gaara", "!vote @Hinata");
                answer = await F.Next();
            } while (answer == Bot + $"{F.M("Gaara")} người bạn bầu không thuộc **Làng Cát**!");
            Assert.Equal(Bot + $"{F.M("Gaara")} đã hết thời gian bầu chọn!", answer);
            // Had the closed election's timer ended this one, the out-of-time answer would come
            // about 45 s after opening, below this 55 s bound.
            Assert.True(DateTime.Now - opened > TimeSpan.FromSeconds(55));
        }
    }
}
