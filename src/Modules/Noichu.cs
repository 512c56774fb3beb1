/*
 * Runs a turn-based word-chain game where players submit two-word phrases, each of which must
 * start with the second word of the previous phrase. All state lives in static fields of the
 * nested GameHandler, so one game is shared by every channel and guild. Commands must come in
 * order: noichu opens a lobby and adds the caller, add and remove edit the player list, startgame
 * shuffles the turn order and names an opener, and traloi submits phrases that NewWord checks
 * while counting errors per player. Three errors trigger a penalty that zeroes every count and
 * lets the next phrase skip the chaining rule, and endgame clears everything.
 */
using Discord;
using Discord.Commands;
using Discord.WebSocket;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Ninja_Bot.Modules
{
    public class Noichu : ModuleBase<SocketCommandContext>
    {
        /// <summary>
        /// Holds the single shared game in static members; the command methods below read and write
        /// them directly as well as through these helpers.
        /// </summary>
        internal class GameHandler
        {
            /// <summary>
            /// Error count per player, shown as x/3. NewWord increments entries by key, so a player
            /// needs an entry before answering; PrintThuTu creates entries, and so does AddMember
            /// during play.
            /// </summary>
            internal static Dictionary<IGuildUser, int> GameMemberCounter = new Dictionary<IGuildUser, int>();
            /// <summary>
            /// List order is the turn order, and index + 1 is the number shown to players;
            /// RandomMember reorders it once at start, and late joiners go to the end.
            /// </summary>
            internal static List<IGuildUser> Members = new List<IGuildUser>();
            /// <summary>
            /// Accepted phrases in order, already lowercased by Traloi. Only phrases that passed
            /// every check are added, so each has exactly two space-separated parts, which
            /// ShowLastWord and the chaining check index into.
            /// </summary>
            internal static List<string> Words = new List<string>();
            /// <summary>
            /// Set by noichu and cleared only by EndGame; add, remove and startgame require it.
            /// </summary>
            internal static bool Prepare = false;
            /// <summary>
            /// Set once startgame has shuffled the order; it gates answering, thutu, last and
            /// kotinh.
            /// </summary>
            internal static bool Playing = false;
            /// <summary>
            /// Set after a three-error penalty or a surrender. While it is set, the next phrase is
            /// not checked against the previous one, and the next accepted phrase clears it again.
            /// </summary>
            internal static bool Phat = false;
            internal static IGuildUser CurrentAnswer = null;
            /// <summary>
            /// Returns the player before the current one, wrapping to the end: with Members [A, B,
            /// C] and current A, index 0 - 1 is negative so C is returned; with current C the
            /// result is B. If the current player is no longer listed, IndexOf gives -1 and the
            /// result is also the last member.
            /// </summary>
            internal static IGuildUser PreviousAnswer => CurrentAnswer == null ? null : Members.IndexOf(CurrentAnswer) - 1 >= 0 ? Members[Members.IndexOf(CurrentAnswer) - 1] : Members.LastOrDefault();

            /// <summary>
            /// Swaps in new collections and resets every flag, including the turn holder, so the
            /// next noichu starts from nothing.
            /// </summary>
            public static void EndGame()
            {
                GameMemberCounter = new Dictionary<IGuildUser, int>();
                Members = new List<IGuildUser>();
                Words = new List<string>();
                Prepare = false;
                Playing = false;
                Phat = false;
                CurrentAnswer = null;
            }

            /// <summary>
            /// Bots and offline users are refused with a message, and a repeat add only reports
            /// that the user has already joined. Before play the new member only joins the list;
            /// PrintThuTu creates the error entry later.
            /// </summary>
            public static async Task AddMember(IGuildUser mem, SocketCommandContext args)
            {
                if (mem.IsBot)
                {
                    await args.Channel.SendMessageAsync($"{mem.NotNullName()} là máy nên không thể tham gia trò chơi");
                    return;
                }
                if (mem.Status == UserStatus.Offline)
                {
                    await args.Channel.SendMessageAsync($"{mem.NotNullName()} đang offline nên không thể tham gia trò chơi");
                    return;
                }
                if (!Members.Contains(mem))
                {
                    Members.Add(mem);
                    await args.Channel.SendMessageAsync($"Đã thêm {mem.Mention} vào trò chơi");
                    // A mid-game joiner is appended to the end of the order and needs an error
                    // entry at once, because NewWord may reach them before the order is printed
                    // again.
                    if (Playing)
                    {
                        GameMemberCounter.Add(mem, 0);
                        // Joining a game that every player had left takes the free turn.
                        if (CurrentAnswer == null)
                            CurrentAnswer = mem;
                        await args.Channel.SendMessageAsync($"{mem.Mention} là số {Members.IndexOf(mem) + 1}");
                    }
                }
                else
                    await args.Channel.SendMessageAsync($"{mem.Mention} đã tham gia.");
            }

            /// <summary>
            /// Users who are not in the game are ignored without a reply. When the removed player
            /// holds the turn, it first passes to the next player, wrapping to the front.
            /// </summary>
            public static async Task RemoveMember(IGuildUser mem, SocketCommandContext args)
            {
                if (Members.Contains(mem))
                {
                    if (CurrentAnswer == mem)
                    {
                        // Example: with Members [A, B, C], if C leaves then current becomes 3,
                        // which is above Count - 1 = 2, so A takes the turn; if B leaves, C takes
                        // it.
                        int current = Members.IndexOf(CurrentAnswer) + 1;
                        if (current > Members.Count - 1)
                        {
                            CurrentAnswer = Members[0];
                        }
                        else
                        {
                            CurrentAnswer = Members[current];
                        }
                    }
                    Members.Remove(mem);
                    // The last player leaving takes the turn along, so no one holds it.
                    if (CurrentAnswer == mem)
                        CurrentAnswer = null;
                    await args.Channel.SendMessageAsync($"Đã loại {mem.Mention} khỏi trò chơi");
                    // Error entries are dropped only during play, and the reprinted order also
                    // assigns a random opener if nobody holds the turn.
                    if (Playing)
                    {
                        GameMemberCounter.Remove(mem);
                        await PrintThuTu(args);
                    }
                }
            }

            /// <summary>
            /// The shuffle decides the whole turn order at the start, and printing it then picks
            /// the opener.
            /// </summary>
            public static async Task RandomMember(SocketCommandContext args)
            {
                Members = Members.Shuffle().ToList();
                await PrintThuTu(args);
            }

            /// <summary>
            /// Creates any missing error entry before printing, so NewWord can look up every listed
            /// player afterwards.
            /// </summary>
            public static async Task PrintThuTu(SocketCommandContext args)
            {
                string text = "";
                foreach (var member in Members)
                {
                    if (!GameMemberCounter.ContainsKey(member))
                        GameMemberCounter.Add(member, 0);
                    // Shows the server nickname when one is set, otherwise the account username,
                    // followed by the error count out of 3.
                    text += $"{Members.IndexOf(member) + 1}- {(!string.IsNullOrEmpty(member.Nickname) ? member.Nickname : member.Username)}. Lỗi: {GameMemberCounter[member]}/3\n";
                }
                await args.Channel.SendMessageAsync($"Danh sách những người tham gia```{text}```");
                // A random opener is drawn on every call but only used when no one holds the turn
                // yet; with no players left there is no one to draw.
                if (Members.Count == 0)
                    return;
                // A new Random is created on each call; the upper bound of Next is exclusive, so
                // any index from 0 to Count - 1 can be drawn.
                IGuildUser mem = Members[new System.Random().Next(0, Members.Count)];
                string txt = CurrentAnswer == null ? $"{mem.Mention} khui" : $"Đang tới lượt {CurrentAnswer.Mention}";
                await args.Channel.SendMessageAsync(txt);
                if (CurrentAnswer == null)
                    CurrentAnswer = mem;
            }

            /// <summary>
            /// Checks run in order. Membership and turn failures end the call with a message and no
            /// count change, while each later check adds its own error, so one phrase can add
            /// several. Example: with previous phrase "a b", submitting "b b" chains correctly but
            /// repeats a word, adding one error.
            /// </summary>
            public static async Task NewWord(SocketGuildUser member, string word, SocketCommandContext args)
            {
                bool fault = false;
                if (!Members.Contains(member))
                {
                    await args.Channel.SendMessageAsync($"{member.Mention} bạn chưa tham gia vào trò chơi. Chat `!add <Tên bạn>` để tham gia!");
                    return;
                }
                if (member != CurrentAnswer)
                {
                    await args.Channel.SendMessageAsync($"{member.Mention} chưa phải lượt của bạn. Đang tới lượt của {CurrentAnswer.Mention}");
                    return;
                }
                // Splits on single spaces only, so a double space produces an empty part and the
                // phrase counts as more than two words.
                string[] splited = word.Split(' ');
                if (splited.Count() != 2)
                {
                    GameMemberCounter[member]++;
                    await args.Channel.SendMessageAsync($"{member.Mention} số từ phải là 2. Phạm lỗi lần {GameMemberCounter[member]}/3");
                    fault = true;
                }
                // The >= 2 guard keeps index 1 valid even when the word-count check above has
                // already failed; three words whose first two match add a second error.
                if (splited.Count() >= 2 && splited[0] == splited[1])
                {
                    GameMemberCounter[member]++;
                    await args.Channel.SendMessageAsync($"{member.Mention} không được dùng 2 từ giống nhau. Phạm lỗi lần {GameMemberCounter[member]}/3");
                    fault = true;
                }
                // Compares whole lowercased phrases, so a reused phrase is caught whatever its
                // original capitalisation.
                if (Words.Contains(word))
                {
                    GameMemberCounter[member]++;
                    await args.Channel.SendMessageAsync($"{member.Mention} - từ {word} đã được sử dụng. Phạm lỗi lần {GameMemberCounter[member]}/3");
                    fault = true;
                }
                // Skipped for the first phrase of a game and right after a penalty or surrender.
                // Example with previous phrase "x y": "z w" fails the link test, while "y x" links
                // but reverses the previous phrase and fails the second test.
                if (splited.Count() >= 2 && Words.Count() != 0 && !Phat)
                {
                    if (Words.LastOrDefault().Split(' ')[1] != splited[0])
                    {
                        GameMemberCounter[member]++;
                        await args.Channel.SendMessageAsync($"{member.Mention} từ nối không hợp lệ. Phạm lỗi lần {GameMemberCounter[member]}/3");
                        fault = true;
                    }
                    else if (Words.LastOrDefault().Split(' ')[0] == splited[1])
                    {
                        GameMemberCounter[member]++;
                        await args.Channel.SendMessageAsync($"{member.Mention} không được đảo từ. Phạm lỗi lần {GameMemberCounter[member]}/3");
                        fault = true;
                    }
                }
                // Any player reaching 3 is checked, not only the one answering, and only the first
                // one found is named. The penalty rebuilds all counts at 0 for the current
                // members, stores nothing and leaves the turn where it was.
                if (GameMemberCounter.Any(x => x.Value >= 3))
                {
                    IGuildUser failedmember = GameMemberCounter.FirstOrDefault(x => x.Value >= 3).Key;
                    await args.Channel.SendMessageAsync($"{failedmember.Mention} đã phạm lỗi {GameMemberCounter[failedmember]} lần. Phạt!!!\nLỗi của tất cả được đặt lại về 0!");
                    GameMemberCounter = new Dictionary<IGuildUser, int>();
                    Phat = true;
                    foreach (var player in Members)
                        GameMemberCounter.Add(player, 0);
                    return;
                }
                // A rejected phrase is not stored, and the same player keeps the turn to try
                // again.
                if (fault)
                    return;
                Words.Add(word);
                Phat = false;
                // The turn passes to the next player with wrapping: with 3 players and index 2,
                // the next index is 3, which exceeds 2, so player 0 goes next.
                int current = Members.IndexOf(CurrentAnswer) + 1;
                if (current > Members.Count - 1)
                {
                    CurrentAnswer = Members[0];
                }
                else
                {
                    CurrentAnswer = Members[current];
                }
                await args.Channel.SendMessageAsync($"Tới lượt {CurrentAnswer.Mention}.");
            }
        }

        /// <summary>
        /// Discord.Net resolves each argument to a guild user; nothing is added until noichu has
        /// opened the lobby.
        /// </summary>
        [Command("add")]
        public async Task AddMember(params IGuildUser[] members)
        {
            if (CommandHandler.IsDisabled)
                return;
            if (GameHandler.Prepare)
            {
                foreach (var member in members)
                {
                    await GameHandler.AddMember(member, Context);
                }
            }
            else
                await Context.Channel.SendMessageAsync("Trò chơi chưa bắt đầu, gõ `!noichu` để bắt đầu chuẩn bị");
        }

        /// <summary>
        /// Checks caller membership first, then player count, then phase, so a lone player in an
        /// open lobby gets the count message. Playing is set only after the order and the opener
        /// have been announced.
        /// </summary>
        [Command("startgame")]
        public async Task StartGame()
        {
            if (CommandHandler.IsDisabled)
                return;
            if (!GameHandler.Members.Contains(Context.User as IGuildUser))
                await Context.Channel.SendMessageAsync($"{Context.User.Mention} bạn chưa nằm trong danh sách chơi nối chữ.");
            else if (GameHandler.Members.Count <= 1)
                await Context.Channel.SendMessageAsync($"{Context.User.Mention} có 1 đứa mà chơi cái gì, tự sướng hả");
            else if (GameHandler.Prepare && !GameHandler.Playing)
            {
                await GameHandler.RandomMember(Context);
                GameHandler.Playing = true;
            }
            else if (!GameHandler.Prepare)
                await Context.Channel.SendMessageAsync("Trò chơi chưa bắt đầu, gõ `!noichu` để bắt đầu chuẩn bị");
            else
                await Context.Channel.SendMessageAsync("Đang chơi mà :3");
        }

        /// <summary>
        /// Anyone may end the game except the player on turn while others remain; EndGame wipes all
        /// state whatever the phase.
        /// </summary>
        [Command("endgame")]
        public async Task EndGame()
        {
            if (CommandHandler.IsDisabled)
                return;
            if (GameHandler.CurrentAnswer == Context.User && GameHandler.Members.Count > 1)
                await Context.Channel.SendMessageAsync($"{Context.User.Mention} hổng có end game để trốn trả lời nha :joy:");
            else
            {
                GameHandler.EndGame();
                await Context.Channel.SendMessageAsync("Trò chơi kết thúc!! Gõ `!noichu` để bắt đầu chuẩn bị");
            }
        }

        /// <summary>
        /// The first call without a lobby wipes the collections, opens the lobby and adds the
        /// caller, while later calls only add the caller. Playing and the turn holder are not reset
        /// here; EndGame resets them.
        /// </summary>
        [Command("noichu")]
        public async Task Prepare()
        {
            if (CommandHandler.IsDisabled)
                return;
            if (!GameHandler.Prepare)
            {
                await Context.Channel.SendMessageAsync("Trò chơi nối chữ bắt đầu\nChat `!add <Tên thành viên>` để thêm thành viên");
                GameHandler.GameMemberCounter = new Dictionary<IGuildUser, int>();
                GameHandler.Members = new List<IGuildUser>();
                GameHandler.Words = new List<string>();
                GameHandler.Prepare = true;
                // adddefault user
                await GameHandler.AddMember(Context.User as IGuildUser, Context);
            }
            else
                await GameHandler.AddMember(Context.User as IGuildUser, Context);
        }

        /// <summary>
        /// Works only during play; printing can also hand the turn to a random player if nobody
        /// holds it.
        /// </summary>
        [Command("thutu"), Alias("Thứ tự", "thứ tự")]
        public async Task ThuTu()
        {
            if (CommandHandler.IsDisabled)
                return;
            if (GameHandler.Playing)
                await GameHandler.PrintThuTu(Context);
        }

        /// <summary>
        /// Remainder captures everything after the command, spaces included; lowercasing lets the
        /// repeat and chaining comparisons ignore case.
        /// </summary>
        [Command("traloi"), Alias("rep")]
        public async Task Traloi([Remainder]string word)
        {
            if (CommandHandler.IsDisabled)
                return;
            if (GameHandler.Playing)
            {
                await GameHandler.NewWord(Context.User as SocketGuildUser, word.ToLower(), Context);
            }
        }

        /// <summary>
        /// Uses the same turn guard as endgame, so the player on turn cannot drop anyone, including
        /// themself, while others remain; otherwise it needs an open lobby.
        /// </summary>
        [Command("remove")]
        public async Task Xoa(params IGuildUser[] members)
        {
            if (CommandHandler.IsDisabled)
                return;
            if (GameHandler.CurrentAnswer == Context.User && GameHandler.Members.Count > 1)
                await Context.Channel.SendMessageAsync($"{Context.User.Mention} hổng có trốn trả lời nha :joy:");
            else if (GameHandler.Prepare)
            {
                foreach (var member in members)
                {
                    await GameHandler.RemoveMember(member, Context);
                }
            }
            else
                await Context.Channel.SendMessageAsync("Trò chơi chưa bắt đầu, gõ `!noichu` để bắt đầu");
        }

        /// <summary>
        /// Undoes the last accepted phrase and, with an unchanged player list, returns the turn to
        /// the player who submitted it, since acceptance had advanced the turn: A plays, the turn
        /// goes to B, and kotinh hands it back to A. Remove drops the first equal string, which is
        /// the last one because duplicates are never stored. Error counts stay untouched.
        /// </summary>
        [Command("không tính"), Alias("kotinh", "ko tinh")]
        public async Task RemoveWord()
        {
            if (CommandHandler.IsDisabled)
                return;
            if (GameHandler.Playing && GameHandler.Members.Contains(Context.User as SocketGuildUser) && GameHandler.Words.Count > 0)
            {
                GameHandler.Words.Remove(GameHandler.Words.LastOrDefault());
                GameHandler.CurrentAnswer = GameHandler.PreviousAnswer;
                await Context.Channel.SendMessageAsync($"{GameHandler.CurrentAnswer.Mention} Chữ không được chấp nhận, chọn từ khác");
            }
        }

        [Command("word"), Alias("last", "tutruoc", "Từ trước")]
        public async Task ShowLastWord()
        {
            if (CommandHandler.IsDisabled)
                return;
            // The second word is bolded because the next phrase must begin with it; indexing [1]
            // relies on every stored phrase having two parts.
            if (GameHandler.Playing)
                if (GameHandler.Words.Count >= 1)
                    await Context.Channel.SendMessageAsync($"Từ trước là {GameHandler.Words.LastOrDefault().Split(' ')[0]} **{GameHandler.Words.LastOrDefault().Split(' ')[1]}**");
        }

        /// <summary>
        /// A surrender only sets Phat: no error is counted, the turn does not move, and the next
        /// phrase the same player submits skips the chaining check.
        /// </summary>
        [Command("thua")]
        public async Task Thua()
        {
            if (CommandHandler.IsDisabled)
                return;
            // With no one on turn there is no game to surrender, so nothing is said.
            if (GameHandler.CurrentAnswer != null && GameHandler.CurrentAnswer != Context.User)
                await ReplyAsync($"{Context.User.Mention} chưa tới lượt của bạn, muốn nhận hành giúp {GameHandler.CurrentAnswer.NotNullName()} hả?");
            else if (GameHandler.Playing && GameHandler.Words.Count >= 1)
            {
                GameHandler.Phat = true;
                await Context.Channel.SendMessageAsync($"{Context.User.Mention} đã chịu thua. Phạt!!!\nLỗi của tất cả ko đc đặt lại về 0! :joy:");
            }
        }

        /// <summary>
        /// Each help line is split at its colon into an inline field name and value; any text after
        /// a second colon would be lost.
        /// </summary>
        [Command("gamehelp"), Alias("game?")]
        public async Task ShowGameHelp()
        {
            if (CommandHandler.IsDisabled)
                return;
            List<string> text = new List<string>
            {
                "!gamehelp: Hiện các lệnh của trò chơi\n",
                "!add <Tên thành viên> : Thêm thành viên\n",
                "!remove <Tên Thành Viên> : Xóa thành viên khỏi trò chơi\n",
                "!noichu : Chuẩn bị trò chơi\n",
                "!thua : Đầu hàng và nhận hành",
                "!thutu hoặc !Thứ tự : Hiện thứ tự nối chữ\n",
                "!startgame : Bắt đầu trò chơi\n",
                "!traloi hoặc !rep : Nối chữ\n",
                "!last hoặc !từ trước : Hiện từ cuối cùng\n",
                "!kotinh : Không tính từ trước\n",
                "!endgame : Kết thúc trò chơi\n"
            };
            List<EmbedFieldBuilder> fields = new List<EmbedFieldBuilder>();
            foreach (var txt in text)
            {
                EmbedFieldBuilder field = new EmbedFieldBuilder()
                {
                    Name = txt.Split(':')[0],
                    Value = txt.Split(':')[1],
                    IsInline = true
                };
                fields.Add(field);
            };
            EmbedBuilder eb = new EmbedBuilder
            {
                Color = Color.DarkOrange,
                Fields = fields
            };

            await Context.Channel.SendMessageAsync("Các lệnh của trò chơi", embed: eb.Build());
        }
    }
}
