/*
 * Types as members through the shared BotFixture and checks each line the bot posts, accepting any
 * of several lines wherever the bot's choice can vary. The expected weekday and bye replies are
 * worked out from the current time in UTC+7. Every test shares one bot process, so any state the
 * bot keeps between messages carries from one step to the next.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Xunit;
using static NinjaBot.Tests.BotFixture;

namespace NinjaBot.Tests
{
    [Collection("bot")]
    public class ChatTests
    {
        readonly BotFixture F;

        public ChatTests(BotFixture f)
        {
            F = f;
            // xUnit builds a new instance for each test, so this drops lines that earlier tests
            // left on the shared fixture.
            f.Drain();
        }

        [Fact]
        public async Task GreetingCommandsAnswerTheCaller()
        {
            await F.Step("Sakura", "!hi", Bot + "Chào bạn " + F.M("Sakura"));
            await F.Step("Sakura", "!chào", Bot + "Chào bạn " + F.M("Sakura"));
            await F.Server.Say("Sakura", "!hello", dm: true);
            // A DM reply is told with the recipient's name in place of the channel, so it does not
            // start with the Bot prefix.
            Assert.Equal("DM to Sakura NinjaBot: Chào bạn " + F.M("Sakura"), await F.Next());
        }

        [Fact]
        public async Task SmartReplyRules()
        {
            await F.Step("Sakura", "hi", Bot + "Chào bạn " + F.M("Sakura"));
            await F.Silent("Sakura", "hi anh");
            // The bot's own message, typed here under its username, must draw no reply.
            await F.Silent("NinjaBot", "hi");

            var now = DateTime.UtcNow.AddHours(7);
            await F.Server.Say("Sakura", "bye");
            // From 20:00 in UTC+7 the only accepted farewell is the Ngủ ngon nha line; before that
            // hour either of the other two is accepted.
            string[] bye = now.Hour >= 20 ? new[] { "Ngủ ngon nha " } : new[] { "pp ", "byebye " };
            Assert.Contains(await F.Next(), bye.Select(b => Bot + b + F.M("Sakura")));

            string[] templates = { "Chắc chắn là {0} {1}.", "Là {0} chứ con gì nữa {1}.", "Là {0} ạ {1}.", "Bot mới xem lịch xong, là {0} {1}.", "Hôm nay là {0} ạ {1}." };
            string[] emoji = { "😀", "😂", "😅", "😆", "😇", "😋", "☺️", "😍", "😘", "😝", "😎", "😏", "🤔", "🙄",
                ":smiling_imp:", ":stuck_out_tongue_winking_eye:", ":yum:", ":sweat_smile:", ":joy:" };
            var day = now.DayOfWeek;
            // Indexed by DayOfWeek, whose Sunday value 0 holds an empty entry. Sunday instead
            // allows either of two names, and Tuesday (2), for example, gives "thứ bar".
            string[] names = day == DayOfWeek.Sunday ? new[] { "thứ nhất", "thứ tám" }
                : new[] { new[] { "", "thứ high", "thứ bar", "thứ tư", "thứ năm", "thứ không đẹp", "thứ bảy" }[(int)day] };
            string note = day == DayOfWeek.Wednesday ? " Hôm nay có tập mới Boruto đấy." : day == DayOfWeek.Sunday ? " Ý nhầm, chủ nhật." : "";
            await F.Server.Say("Sakura", "hôm nay thứ mấy");
            Assert.Contains(await F.Next(), from t in templates from n in names from e in emoji select Bot + string.Format(t, n, e) + note);

            int online = F.Server.Members.Count(m => (bool?)m["bot"] != true && (string)m["status"] != "offline");
            // The count leaves out the bot and offline members, and the second figure adds one for
            // the bot.
            await F.Step("Sakura", "có ai không", Bot + $"Hiện giờ thì có {online} đang online. À nhầm, tính cả bot nữa thì là {online + 1}");

            await F.Server.Say("Sakura", "ai bắt nạt bot");
            Assert.Contains(await F.Next(), F.Server.Members.Where(m => (bool?)m["bot"] != true).Select(m => Bot + $"Là {m["nick"] ?? m["username"]} ạ!!"));

            string[] pairs = { "Boruto :heart: Mitsuki!!", "Konohamaru :heart: Hanabi!!", "Boruto :heart: Sarada!!", "Naruto :heart: Hinata!!", "Inojin :heart: Himawari!!", "Shikamaru :heart: Temari!!", "Obito :heart: Rin!!", "Minato :heart: Kushina!!", "Sasuke :heart: Sakura!!", "Naruto :heart: Sasuke!!", "Sai :heart: Ino!!", "Kurama :heart: Matatabi!!", "Madara :heart: Hashirama!!", "Hashirama :heart: Mito!!", "Neji :heart: Tenten!!", "Shikadai :heart: Inojin!!", "Boruto :heart: Sumire!!", "Shikadai :heart: Chou Chou!!", "Yamato :heart: Orochimaru!!", "Nagato :heart: Konan", "Yahiko :heart: Konan" };
            string[] slow = { "cho bot nghỉ 1 tí", "từ từ bot mới ship được chứ", "ship nhanh không có hiệu quả đâu", "khẽ thôi cưng à!!!", "chậm chậm chút đi", "bot đang suy nghĩ", "chơi copy paste sao bot trả lời kịp" };
            await F.Server.Say("Gaara", "bot ship cặp nào vậy");
            Assert.Contains(await F.Next(), pairs.Select(p => Bot + "Bot ship cặp " + p));
            await F.Server.Say("Gaara", "bot ship cặp nào vậy");
            // A second ask right after the first gets one of the slow lines, with 4 or 5 seconds
            // left, instead of a pair.
            Assert.Contains(await F.Next(), from s in slow from left in new[] { 4, 5 } select Bot + $"{F.M("Gaara")} {s} ({left}) giây");

            await F.Step("Boruto", "bot im", Bot + "Dạ, xin lỗi ạ!!");
            // Once Boruto has sent "bot im", the same words from Sakura draw no reply.
            await F.Silent("Sakura", "bot im");
        }
    }
}
