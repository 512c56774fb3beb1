/*
 * Keeps one shared word-chain game in static fields. Players join and leave a turn-ordered Members
 * list and submit a two-word phrase through NewWord on their turn. A phrase is accepted only if it
 * has exactly two different words and has not been used. Its first word must also repeat the
 * second word of the previous phrase, without simply reversing it. Each broken rule adds a fault
 * to the player; when any count reaches 3, every count resets and the next phrase is freed from
 * the chain rule. PrintThuTu shows the order and picks an opener, and EndGame resets every field.
 */
using Discord;
using Discord.Commands;
using Discord.WebSocket;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
namespace Ninja_Bot.Modules
{
    class GameHandler
    {
        /// <summary>
        /// Fault count per player. Entries are created when a player joins mid-game, or for any
        /// player still missing one when the order is printed.
        /// </summary>
        internal static Dictionary<IGuildUser, int> GameMemberCounter = new Dictionary<IGuildUser, int>();
        /// <summary>
        /// Turn order. The turn passes to the next index, wrapping to the first.
        /// </summary>
        internal static List<IGuildUser> Members = new List<IGuildUser>();
        internal static List<string> Words = new List<string>();
        internal static bool Prepare = false;
        internal static bool Playing = false;
        /// <summary>
        /// Set after a penalty. While it is set the chain rule is skipped, and it is cleared when a
        /// phrase is accepted.
        /// </summary>
        internal static bool Phat = false;
        internal static IGuildUser CurrentAnswer = null;
        internal static IGuildUser PreviousAnswer = null;
        /// <summary>
        /// Replaces the collections with new instances instead of clearing the existing ones.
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
            PreviousAnswer = null;
        }
        /// <summary>
        /// When no game is being played, the fault entry is not made here; PrintThuTu adds it
        /// later.
        /// </summary>
        public static async Task AddMember(IGuildUser mem, SocketCommandContext args)
        {
            if (!Members.Contains(mem))
            {
                Members.Add(mem);
                await args.Channel.SendMessageAsync($"Đã thêm {mem.Mention} vào trò chơi");
                if (Playing)
                {
                    GameMemberCounter.Add(mem, 0);
                    // Joining a game that every player had left takes the free turn.
                    if (CurrentAnswer == null)
                        CurrentAnswer = mem;
                    // New players go to the end of the order, and the position shown is 1-based.
                    await args.Channel.SendMessageAsync($"{mem.Mention} là số {Members.IndexOf(mem) + 1}");
                }
            }
            else
                await args.Channel.SendMessageAsync($"{mem.Mention} đã tham gia.");
        }
        public static async Task RemoveMember(IGuildUser mem, SocketCommandContext args)
        {
            if (Members.Contains(mem))
            {
                // The next holder is worked out before the removal, so the index still refers to
                // the old list. For example, in [A,B,C], C leaves while holding the turn: 2+1=3 is
                // greater than 2, so the turn goes to A.
                if (CurrentAnswer == mem)
                {
                    var current = Members.IndexOf(CurrentAnswer) + 1;
                    if (current > Members.Count - 1)
                        CurrentAnswer = Members[0];
                    else
                        CurrentAnswer = Members[current];
                }
                Members.Remove(mem);
                // The last player leaving takes the turn along, so no one holds it.
                if (CurrentAnswer == mem)
                    CurrentAnswer = null;
                await args.Channel.SendMessageAsync($"Đã loại {mem.Mention} khỏi trò chơi");
                if (Playing)
                {
                    // The fault count is dropped only while a game is being played.
                    GameMemberCounter.Remove(mem);
                    await PrintThuTu(args);
                }
            }
        }
        public static async Task RandomMember(SocketCommandContext args)
        {
            // Only the order changes. CurrentAnswer is kept, so the same player still holds the
            // turn at a new position.
            Members = Members.Shuffle().ToList();
            await PrintThuTu(args);
        }
        public static async Task PrintThuTu(SocketCommandContext args)
        {
            string text = "";
            foreach (var member in Members)
            {
                // Ensures every listed player has a counter, which NewWord reads and increments by
                // key.
                if (!GameMemberCounter.ContainsKey(member))
                    GameMemberCounter.Add(member, 0);
                text += $"{Members.IndexOf(member) + 1}- {(!string.IsNullOrEmpty(member.Nickname) ? member.Nickname : member.Username)}. Lỗi: {GameMemberCounter[member]}/3\n";
            }
            await args.Channel.SendMessageAsync($"Danh sách những người tham gia```{text}```");

            // A random opener is picked every time, but it only takes effect when nobody holds the
            // turn yet; with no players left there is no one to pick.
            if (Members.Count == 0)
                return;
            var mem = Members[new Random().Next(0, Members.Count)];
            var txt = CurrentAnswer == null ? $"{mem.Mention} khui" : $"Đang tới lượt {CurrentAnswer.Mention}";
            await args.Channel.SendMessageAsync(txt);
            if (CurrentAnswer == null)
                CurrentAnswer = mem;
        }

        /// <summary>
        /// The first two checks reject without a fault. The later checks each add a fault
        /// independently, so one phrase can earn several. For example, after "b c", resubmitting an
        /// earlier "a b" counts as both used and not linked.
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
            // Splits on single spaces, so a double space yields an empty piece and fails the
            // two-word count.
            var splited = word.Split(' ');
            if (splited.Count() != 2)
            {
                GameMemberCounter[member]++;
                await args.Channel.SendMessageAsync($"{member.Mention} số từ phải là 2. Phạm lỗi lần {GameMemberCounter[member]}/3");
                fault = true;
            }
            if (splited.Length > 1 && splited[0] == splited[1])
            {
                GameMemberCounter[member]++;
                await args.Channel.SendMessageAsync($"{member.Mention} không được dùng 2 từ giống nhau. Phạm lỗi lần {GameMemberCounter[member]}/3");
                fault = true;
            }
            if (Words.Contains(word))
            {
                GameMemberCounter[member]++;
                await args.Channel.SendMessageAsync($"{member.Mention} - từ {word} đã được sử dụng. Phạm lỗi lần {GameMemberCounter[member]}/3");
                fault = true;
            }
            if (Words.Count() != 0 && !Phat)
            {
                // Stored phrases all passed the two-word check, so index 1 of the last one exists.
                if (Words.LastOrDefault().Split(' ')[1] != splited[0])
                {
                    GameMemberCounter[member]++;
                    await args.Channel.SendMessageAsync($"{member.Mention} từ nối không hợp lệ. Phạm lỗi lần {GameMemberCounter[member]}/3");
                    fault = true;
                }
                else if (splited.Length > 1 && Words.LastOrDefault().Split(' ')[0] == splited[1])
                {
                    GameMemberCounter[member]++;
                    await args.Channel.SendMessageAsync($"{member.Mention} không được đảo từ. Phạm lỗi lần {GameMemberCounter[member]}/3");
                    fault = true;
                }
            }

            // The first counter found at 3 or more is reported. All counts reset for the current
            // players, and the turn does not advance, so the same player answers again without the
            // chain rule.
            if (GameMemberCounter.Any(x => x.Value >= 3))
            {
                var failedmember = GameMemberCounter.FirstOrDefault(x => x.Value >= 3).Key;
                await args.Channel.SendMessageAsync($"{failedmember.Mention} đã phạm lỗi {GameMemberCounter[failedmember]} lần. Phạt!!!\nLỗi của tất cả được đặt lại về 0!");
                GameMemberCounter = new Dictionary<IGuildUser, int>();
                Phat = true;
                foreach (var player in Members)
                {
                    GameMemberCounter.Add(player, 0);
                }
                return;
            }
            else if (fault)
                return;
            Words.Add(word);
            PreviousAnswer = CurrentAnswer;
            Phat = false;
            // Advances the turn with wraparound: with 3 players and the holder at index 2, 3 is
            // greater than 2, so the turn goes to index 0.
            var current = Members.IndexOf(CurrentAnswer) + 1;
            if (current > Members.Count - 1)
                CurrentAnswer = Members[0];
            else
                CurrentAnswer = Members[current];
            await args.Channel.SendMessageAsync($"Tới lượt {CurrentAnswer.Mention}.");
        }
    }
}
