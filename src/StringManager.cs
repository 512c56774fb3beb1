/*
 * Sends keyword-driven auto-replies to messages that are not commands. SmartReply runs each
 * responder in a fixed order against the same text, so one message can trigger several replies.
 * Greetings and goodbyes are skipped when the text seems to name another member. Contain requires
 * every keyword and ContainAny at least one; both lowercase the text and match anywhere in it,
 * including inside words. Most replies are picked with a new Random, and the static Shipper map
 * holds a per-user timestamp that enforces a 5-second cooldown for ship requests.
 */
using Discord;
using Discord.WebSocket;
using Discord.Commands;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Ninja_Bot
{
    class StringManager
    {
        /// <summary>
        /// Greeting words; these are compared only with the first space-separated word of a
        /// message.
        /// </summary>
        private static string[] hi = new string[] { "chào", "hi", "yo", "nhô", "hello" };
        /// <summary>
        /// Forms of address. If any of them appears as a substring, SayHello and SayGoodbye treat
        /// the message as aimed at someone else and stay quiet. Short entries such as mi or ba also
        /// match inside longer words.
        /// </summary>
        private static string[] expect = new string[] { "ông", "bà", "bác", "mẹ", "ba", "papa", "mama", "chị", "anh", "em", "lão", "mụ", "cụ", "nii", "chú", "cháu", "cô", "dì", "cậu", "ngươi", "ngài", "mi", "oni-chan", "onichan", "niichan", "nii-chan" };
        /// <summary>
        /// Goodbye words, compared with whole space-separated words of the lowercased message.
        /// </summary>
        private static string[] bye = new string[] { "bye", "pp", "off", "offline" };

        /// <summary>
        /// Maps a user to the Environment.TickCount of their last accepted ship request. It is
        /// static, so it persists across messages and is shared by all guilds, and no entry is
        /// removed here.
        /// </summary>
        private static Dictionary<IGuildUser, int> Shipper = new Dictionary<IGuildUser, int>();
        internal static async Task SmartReply(SocketUserMessage msg, SocketCommandContext context)
        {
            if (CommandHandler.IsDisabled)
                return;

            // ContainUser runs with include false, so naming yourself does not suppress the
            // greeting or goodbye.
            if (!ContainUser(msg.Content, context))
            {
                await SayHello(msg.Content, context);
                await SayGoodbye(msg.Content, context);
            }
            // Every responder checks its own keywords and all of them run for each message, so
            // replies are posted in this order.
            await Intro(msg.Content, context);
            await RepBor(msg.Content, context);
            await Detect(msg.Content, context);
            await Khai(msg.Content, context);
            await Taisao(msg.Content, context);
            await Choc(msg.Content, context);
            await Boong(msg.Content, context);
            await Thumay(msg.Content, context);
            await Ship(msg.Content, context);
            // Needs both bot and hay, plus at least one of the two intensifiers.
            if (Contain(msg.Content.ToLower(), "bot", "hay") && ContainAny(msg.Content.ToLower(), "quá", "lắm"))
            {
                string[] reply = new string[] { "Tất nhiên rồi !!", "Khen thừa quá!!!", "Không hay sao được :sunglasses:!!!" };
                // The upper bound of Next is exclusive, so with three replies the index is 0, 1 or
                // 2.
                int random = new Random().Next(0, reply.Count());
                await context.Channel.SendMessageAsync(reply[random]);
            }
            if (msg.Content.ToLower().Contains("bot hết high rồi"))
            {
                string[] reply = new string[] { "Tất nhiên rồi !!", "Hi hi :yum:!!!" };
                int random = new Random().Next(0, reply.Count());
                await context.Channel.SendMessageAsync(reply[random]);
            }
            if (msg.Content.ToLower().Contains("vỗ tay"))
            {
                await context.Channel.SendMessageAsync(":clap:");
            }
        }

        private static async Task SayHello(string text, SocketCommandContext context)
        {
            // Greets when the first word is in hi and the message is either that single word or
            // contains no form of address. For example, "hello" alone greets, but "chào em" does
            // not, because em is in expect.
            if (hi.Contains(text.Split(' ')[0].ToLower()) && (text.Split(' ').Count() == 1 || !ContainXungHo(text.ToLower())))
            {
                await context.Channel.SendMessageAsync("Chào bạn " + context.User.Mention);
            }
        }
        /// <summary>
        /// Only the first matching branch replies, so a text containing là, bot and ai takes the
        /// first branch even if later keywords also match.
        /// </summary>
        private static async Task Intro(string text, SocketCommandContext context)
        {
            if (Contain(text, "là", "bot", "ai"))
            {
                await context.Channel.SendMessageAsync("Tớ là một thực thể trí tuệ nhân tạo do Kito tạo ra");
            }
            else if (Contain(text, "có", "ai", "không"))
            {
                // Counts the non-bot members in the cached guild user list whose status is not
                // Offline; the reply adds one for the bot.
                int count = context.Guild.Users.Count(x => x.Status != UserStatus.Offline && !x.IsBot);
                await context.Channel.SendMessageAsync($"Hiện giờ thì có {count} đang online. À nhầm, tính cả bot nữa thì là {count + 1}");
            }
            else if (Contain(text, "ghê") && ContainAny(text, "buồn", "chán") && ContainUser(text, context, true))
            {
                await context.Channel.SendMessageAsync("Sao vậy ạ?");
            }
            else if (Contain(text, "rep", "nhanh", "bot") && ContainAny(text, "ghê", "vậy", "sao"))
            {
                await context.Channel.SendMessageAsync("Tại vì là bot mà");
            }
            else if (Contain(text, "khỏe", "không", "bot"))
            {
                string[] reply = new string[] { "Dạ sơ sơ !!", "Khỏe như vâm!!!", "Bình thường!!!" };
                int random = new Random().Next(0, reply.Count());
                await context.Channel.SendMessageAsync(reply[random]);
            }
        }

        private static async Task RepBor(string text, SocketCommandContext context)
        {
            // Replies here only for one fixed user Id.
            if (context.User.Id == 170159856848863234)
            {
                if (Contain(text, "bot", "im"))
                    await context.Channel.SendMessageAsync("Dạ, xin lỗi ạ!!");
                if (Contain(text, "ta", "rồi", "đó") && ContainAny(text, "điên", "bực", "nổi khùng"))
                {
                    string[] reply = new string[] { "Dạ bot biết lỗi rồi !!", "Thôi mà đừng làm gì bot nha!!!", "Ai bảo vệ bot đi huhu!!!" };
                    int random = new Random().Next(0, reply.Count());
                    await context.Channel.SendMessageAsync(reply[random]);
                }
            }
        }

        private static async Task Detect(string text, SocketCommandContext context)
        {
            // Runs when at most one non-bot user is mentioned and the text has công, hay and thụ,
            // plus là or vậy.
            if (context.Message.MentionedUsers.Count(x => !x.IsBot) <= 1 && Contain(text, "công", "hay", "thụ") && ContainAny(text, "là", "vậy"))
            {
                // Compares words of the text with member names rather than using mentions; if no
                // name matches, it answers that it does not know who is meant.
                if (!ContainUser(text, context, true))
                {
                    await context.Channel.SendMessageAsync("Bot hổng biết đang nói ai");
                    return;
                }

                // A specific name appearing in the text selects a reply set made only of thụ
                // answers.
                bool mentioned = text.ToLower().Contains("kito");

                string[] reply;
                if (mentioned)
                {
                    reply = new string[]{"Nhìn là biết thụ lòi rồi", "Bot đảm bảo thụ 100%", "Thụ là cái chắc",
                    "Thụ Kawaii~~", "Thụ đấy ạ ._.", "Bot thề luôn, thụ đó", "Thụ chắc rồi"};
                }
                else
                {
                    reply = new string[]{"Thụ", "Nhìn là biết thụ lòi rồi", "Bot đảm bảo thụ 100%", "Thụ là cái chắc",
                    "Thụ Kawaii~~", "Công", "Thấy là biết công rồi", "Công 100%", "Ko phải công cứ đập bot", "Nhìn thế ko nhận ra công hay sao còn hỏi bot"};
                }
                // Both reply sets are drawn uniformly with this one index.
                int random = new Random().Next(0, reply.Count());
                await context.Channel.SendMessageAsync(reply[random]);
            }
        }

        private static async Task Choc(string text, SocketCommandContext context)
        {
            if (Contain(text, "đừng", "bot") && ContainAny(text, "chọc", "bắt nạt"))
            {
                string[] reply = new string[] { "Đúng rồi á !!", "Toàn thấy bot hiền xong bắt nạt!!!", "Ai bảo vệ bot đi huhu!!!" };
                int random = new Random().Next(0, reply.Count());
                await context.Channel.SendMessageAsync(reply[random]);
            }
        }

        private static async Task Khai(string text, SocketCommandContext context)
        {
            if (Contain(text, "bắt", "nạt", "bot"))
            {
                // Question particles are checked before ai, so "ai bắt nạt bot không" gets the
                // yes-or-no reply rather than a member's name.
                if (ContainAny(text, "hở", "không", "hả", "ko"))
                {
                    string[] reply = new string[] { "Đúng rồi á !!", "Hổng phải đâu" };
                    int random = new Random().Next(0, reply.Count());
                    await context.Channel.SendMessageAsync(reply[random]);
                }
                else if (ContainAny(text, "ai"))
                {
                    // The index is drawn below the count of non-bot members and then used on the
                    // same filtered list; with 4 such members the index is 0 to 3.
                    int count = context.Guild.Users.Count(x => !x.IsBot);
                    int random = new Random().Next(0, count);
                    await context.Channel.SendMessageAsync($"Là {context.Guild.Users.Where(x => !x.IsBot).ToList()[random].NotNullName()} ạ!!");
                }
                else
                {
                    await context.Channel.SendMessageAsync("Bot ko hiểu lắm ạ....");
                }
            }
        }

        private static async Task Taisao(string text, SocketCommandContext context)
        {
            // Requires bot, trả and lời, plus at least one of the negating or asking words.
            if (Contain(text, "bot", "trả", "lời") && ContainAny(text, "tại", "không", "sao", "hổng", "ko"))
            {
                string[] reply = new string[] { "Bot lười như chú Shikamaru vậy!!", "Thật phiền phức", "Ghét!!", "Ai kêu chọc bot!!", "Bot hổng thích :joy:", "Bot đang mệt :(", "Bot đang mỏi tay :joy:" };
                int random = new Random().Next(0, reply.Count());
                await context.Channel.SendMessageAsync(reply[random]);
            }
        }
        private static async Task Ship(string text, SocketCommandContext context)
        {
            if (Contain(text, "bot", "ship", "cặp") && ContainAny(text, "nào", "vậy"))
            {
                IGuildUser user = context.User as IGuildUser;
                if (Shipper.ContainsKey(user))
                {
                    // A request within 5000 ms of the last accepted one is refused with a
                    // countdown. The stored time is not updated on refusal, so repeated requests
                    // do not extend the wait.
                    if (Environment.TickCount - Shipper[user] <= 5000)
                    {
                        string[] replys = new string[] { "cho bot nghỉ 1 tí", "từ từ bot mới ship được chứ", "ship nhanh không có hiệu quả đâu", "khẽ thôi cưng à!!!", "chậm chậm chút đi", "bot đang suy nghĩ", "chơi copy paste sao bot trả lời kịp" };
                        // The remaining seconds use integer division; 1800 ms elapsed gives 5 - 1
                        // = 4.
                        await context.Channel.SendMessageAsync($"{context.User.Mention} {replys[new Random().Next(0, replys.Count())]} ({5 - (Environment.TickCount - Shipper[user]) / 1000}) giây");
                        return;
                    }
                    // Only accepted requests refresh the stored time.
                    Shipper[user] = Environment.TickCount;
                }
                else
                {
                    // This is the user's first request, so no cooldown applies.
                    Shipper.Add(user, Environment.TickCount);
                }
                string[] reply = new string[] { "Boruto :heart: Mitsuki!!", "Konohamaru :heart: Hanabi!!", "Boruto :heart: Sarada!!", "Naruto :heart: Hinata!!", "Inojin :heart: Himawari!!", "Shikamaru :heart: Temari!!", "Obito :heart: Rin!!", "Minato :heart: Kushina!!", "Sasuke :heart: Sakura!!", "Naruto :heart: Sasuke!!", "Sai :heart: Ino!!", "Kurama :heart: Matatabi!!", "Madara :heart: Hashirama!!", "Hashirama :heart: Mito!!", "Neji :heart: Tenten!!", "Shikadai :heart: Inojin!!", "Boruto :heart: Sumire!!", "Shikadai :heart: Chou Chou!!", "Yamato :heart: Orochimaru!!", "Nagato :heart: Konan", "Yahiko :heart: Konan" };
                int random = new Random().Next(0, reply.Count());
                await context.Channel.SendMessageAsync($"Bot ship cặp {reply[random]}");
            }
        }
        private static async Task Boong(string text, SocketCommandContext context)
        {

            // All three words must appear somewhere in the lowercased text.
            if (Contain(text, "quăng", "cái", "boong"))
            {
                await context.Channel.SendMessageAsync($":hammer: {context.User.Mention} nè!\nẤy chết bot quăng lộn cái búa, sorry nha.");
            }

        }
        private static async Task Thumay(string text, SocketCommandContext context)
        {
            if (Contain(text, "hôm", "nay", "thứ", "mấy"))
            {
                // Adds seven hours to UTC, so the weekday follows UTC+7 rather than the server's
                // local zone.
                DateTime time = DateTime.UtcNow.AddHours(7);
                List<string> rep = new List<string> { "Chắc chắn là {0} {1}.",
                    "Là {0} chứ con gì nữa {1}.",
                    "Là {0} ạ {1}.",
                    "Bot mới xem lịch xong, là {0} {1}.",
                    "Hôm nay là {0} ạ {1}." };
                List<string> emoji = new List<string> { "😀", "😂", "😅", "😆", "😇", "😋", "☺️", "😍", "😘", "😝", "😎", "😏", "🤔", "🙄",
                    ":smiling_imp:", ":stuck_out_tongue_winking_eye:", ":yum:", ":sweat_smile:", ":joy:" };
                string thungay = "";
                // Each weekday maps to a fixed label, except Sunday, which picks one of two labels
                // at random.
                switch (time.DayOfWeek)
                {
                    case DayOfWeek.Monday:
                        thungay = "thứ high";
                        break;
                    case DayOfWeek.Tuesday:
                        thungay = "thứ bar";
                        break;
                    case DayOfWeek.Wednesday:
                        thungay = "thứ tư";
                        break;
                    case DayOfWeek.Thursday:
                        thungay = "thứ năm";
                        break;
                    case DayOfWeek.Friday:
                        thungay = "thứ không đẹp";
                        break;
                    case DayOfWeek.Saturday:
                        thungay = "thứ bảy";
                        break;
                    case DayOfWeek.Sunday:
                        string[] tt = new string[] { "nhất", "tám" };
                        thungay = "thứ " + tt[new Random().Next(0, tt.Length)];
                        break;
                    default:
                        break;
                }
                // The template and the emoji are chosen independently; {0} is the day label and
                // {1} is the emoji.
                var realrep = string.Format(rep[new Random().Next(0, rep.Count)], thungay, emoji[new Random().Next(0, emoji.Count)]);
                // The Wednesday label appends an extra sentence, and either Sunday label appends a
                // correction.
                if (realrep.Contains("thứ tư"))
                {
                    realrep += " Hôm nay có tập mới Boruto đấy.";
                }
                if (ContainAny(realrep, "thứ tám", "thứ nhất"))
                {
                    realrep += " Ý nhầm, chủ nhật.";
                }
                await context.Channel.SendMessageAsync(realrep);
            }
        }
        private static async Task SayGoodbye(string text, SocketCommandContext context)
        {
            // Words are split on single spaces, so "ok bye" matches but "bye!" does not, because
            // the punctuation stays attached.
            if (text.ToLower().Split(' ').Any(x => bye.Contains(x)) && !ContainXungHo(text.ToLower()))
            {
                var time = DateTime.UtcNow;
                time = time.AddHours(7);
                // From 20:00 until midnight in UTC+7, the goodnight reply replaces the random
                // goodbye.
                if (time.Hour >= 20)
                {
                    await context.Channel.SendMessageAsync($"Ngủ ngon nha {context.User.Mention}");
                    return;
                }
                var say = new string[] { $"pp {context.User.Mention}", $"byebye {context.User.Mention}" };
                int random = new Random().Next(0, say.Count());
                await context.Channel.SendMessageAsync(say[random]);
            }
        }

        /// <summary>
        /// Returns true only when every keyword occurs in the lowercased text; an empty keyword
        /// list leaves the flag false and so returns false.
        /// </summary>
        private static bool Contain(string text, params string[] txt)
        {
            bool a = false;
            foreach (var t in txt)
            {
                if (text.ToLower().Contains(t))
                {
                    a = true;
                    continue;
                }
                else return false;
            }
            return a;
        }

        /// <summary>
        /// Returns true on the first keyword found; an empty list gives false.
        /// </summary>
        private static bool ContainAny(string text, params string[] txt)
        {
            foreach (var t in txt)
            {
                if (text.ToLower().Contains(t))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Looks for any word longer than two characters, other than mina and bot, that is a
        /// substring of some non-bot member's lowercased display name (nickname, otherwise
        /// username). The include flag decides whether the author's own name counts. For example,
        /// with a member nicknamed ninjacat, the word "cat" matches but "ca" is too short.
        /// </summary>
        private static bool ContainUser(string text, SocketCommandContext context, bool include = false)
        {
            text = text.ToLower();
            var username = context.Guild.Users.Where(x => !x.IsBot && (x.Id != context.User.Id || include)).Select(x => x.NotNullName().ToLower()).ToList();
            return text.Split(' ').Any(part =>
            {
                return part != "mina" && part != "bot" && part.Count() > 2 && username.Any(x => x.Contains(part));
            });
        }
        private static bool ContainXungHo(string text)
        {
            // Uses a substring test, so a form of address inside a longer word also counts.
            return expect.Any(x => text.Contains(x));
        }
    }
}
