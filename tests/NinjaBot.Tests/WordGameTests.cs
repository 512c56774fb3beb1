/*
 * Tests the word-chain game through chat commands: preparation, adding players, start, turns,
 * faults, penalties, removal and end. Begin reads the turn order the bot posts and the opener it
 * names, and returns that order rotated to start at the opener. Later steps address players by
 * that index, with the turn passing from p[i] to p[i + 1] and wrapping around. Refusals checks the
 * rules for who may act and when, and it lets the game run down to no players and back to one.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xunit;
using static NinjaBot.Tests.BotFixture;

namespace NinjaBot.Tests
{
    [Collection("bot")]
    public class WordGameTests
    {
        const string Ended = Bot + "Trò chơi kết thúc!! Gõ `!noichu` để bắt đầu chuẩn bị";
        readonly BotFixture F;
        /// <summary>
        /// The order as last parsed by Begin, which the tests use to rebuild the expected player
        /// lists.
        /// </summary>
        List<string> order;

        public WordGameTests(BotFixture f)
        {
            F = f;
            f.Drain();
        }

        /// <summary>
        /// All players are shown with the same fault count; for example, List(new[] { "A", "B" })
        /// lists "1- A. Lỗi: 0/3" then "2- B. Lỗi: 0/3" inside a code block.
        /// </summary>
        string List(IEnumerable<string> players, int faults = 0) =>
            Bot + "Danh sách những người tham gia```" + string.Concat(players.Select((p, i) => $"{i + 1}- {p}. Lỗi: {faults}/3\n")) + "```";

        /// <summary>
        /// The caller opens preparation and is added to the game in the same step.
        /// </summary>
        Task Prepare(string caller) => F.Step(caller, "!noichu",
            Bot + "Trò chơi nối chữ bắt đầu\nChat `!add <Tên thành viên>` để thêm thành viên", Bot + $"Đã thêm {F.M(caller)} vào trò chơi");

        /// <summary>Starts the game; returns the players in turn order from the opener on.</summary>
        async Task<string[]> Begin(string caller)
        {
            await F.Server.Say(caller, "!startgame");
            var list = await F.Next();
            // \w+ reads each name up to the dot, which assumes single-word player names.
            order = Regex.Matches(list, @"\d+- (\w+)\.").Select(m => m.Groups[1].Value).ToList();
            Assert.Equal(List(order), list);
            var opener = await F.Next();
            // The opener is the player whose mention makes up the whole second message.
            int first = order.FindIndex(p => opener == Bot + F.M(p) + " khui");
            Assert.True(first >= 0, opener);
            // Rotates the order to begin at the opener: order [A, B, C] with first = 1 gives [B,
            // C, A].
            return order.Skip(first).Concat(order.Take(first)).ToArray();
        }

        async Task<string[]> Start(params string[] players)
        {
            await Prepare(players[0]);
            // A single !add names all the other players and draws one confirmation per player, in
            // the same order.
            await F.Step(players[0], "!add " + string.Join(" ", players.Skip(1).Select(p => "@" + p)),
                players.Skip(1).Select(p => Bot + $"Đã thêm {F.M(p)} vào trò chơi").ToArray());
            return await Begin(players[0]);
        }

        [Fact]
        public async Task ShortGame()
        {
            var p = await Start("Naruto", "Sakura", "Sasuke");
            string[] words = { "học sinh", "sinh viên", "viên chức" };
            for (int i = 0; i < 3; i++)
                await F.Step(p[i], "!traloi " + words[i], Bot + $"Tới lượt {F.M(p[(i + 1) % 3])}.");
            // p[1] rejects p[2]'s word, so !word then shows the word before it and !thutu shows it
            // is p[2]'s turn again.
            await F.Step(p[1], "!kotinh", Bot + $"{F.M(p[2])} Chữ không được chấp nhận, chọn từ khác");
            await F.Step(p[0], "!word", Bot + "Từ trước là sinh **viên**");
            await F.Step(p[0], "!thutu", List(order), Bot + $"Đang tới lượt {F.M(p[2])}");
            await F.Step(p[2], "!thua", Bot + $"{F.M(p[2])} đã chịu thua. Phạt!!!\nLỗi của tất cả ko đc đặt lại về 0! :joy:");
            // After a penalty, a pair that does not chain is accepted, so a new chain begins;
            // FaultRules shows the same after three faults.
            await F.Step(p[2], "!rep con mèo", Bot + $"Tới lượt {F.M(p[0])}.");
            // Removing a player reprints the list without them, numbered again from 1, and names
            // whose turn it is.
            await F.Step(p[1], "!remove @" + p[2], Bot + $"Đã loại {F.M(p[2])} khỏi trò chơi", List(order.Where(x => x != p[2])), Bot + $"Đang tới lượt {F.M(p[0])}");
            await F.Server.Say(p[0], "!gamehelp");
            var help = await F.Next();
            Assert.StartsWith(Bot + "Các lệnh của trò chơi [!gamehelp: Hiện các lệnh của trò chơi]", help);
            // The help text lists eleven commands, counted by their " [!" prefixes.
            Assert.Equal(11, Regex.Matches(help, @" \[!").Count);
            await F.Step(p[1], "!endgame", Ended);
        }

        [Fact]
        public async Task FaultRules()
        {
            var p = await Start("Gaara", "Temari");
            string x = F.M(p[0]), y = F.M(p[1]);
            // A one-word answer is a fault and the turn stays with the same player.
            await F.Step(p[0], "!rep học", Bot + $"{x} số từ phải là 2. Phạm lỗi lần 1/3");
            await F.Step(p[0], "!rep học sinh", Bot + $"Tới lượt {y}.");
            await F.Step(p[1], "!rep sinh sinh", Bot + $"{y} không được dùng 2 từ giống nhau. Phạm lỗi lần 1/3");
            // "sinh học" reverses the previous "học sinh", a fault of its own.
            await F.Step(p[1], "!rep sinh học", Bot + $"{y} không được đảo từ. Phạm lỗi lần 2/3");
            // The third fault triggers the penalty, and the penalty resets every player's faults
            // to 0.
            await F.Step(p[1], "!rep con mèo", Bot + $"{y} từ nối không hợp lệ. Phạm lỗi lần 3/3",
                Bot + $"{y} đã phạm lỗi 3 lần. Phạt!!!\nLỗi của tất cả được đặt lại về 0!");
            await F.Step(p[1], "!rep con mèo", Bot + $"Tới lượt {x}.");
            // A single answer can draw two faults: "học sinh" has been used before and does not
            // chain from "mèo", so the counts run 1/3 then 2/3, having restarted after the reset.
            await F.Step(p[0], "!rep học sinh", Bot + $"{x} - từ học sinh đã được sử dụng. Phạm lỗi lần 1/3",
                Bot + $"{x} từ nối không hợp lệ. Phạm lỗi lần 2/3");
            await F.Step(p[1], "!endgame", Ended);
        }

        [Fact]
        public async Task Refusals()
        {
            // Giving up when no game is running draws no reply at all.
            await F.Silent("Kankuro", "!thua");
            await F.Step("Kankuro", "!add @Temari", Bot + "Trò chơi chưa bắt đầu, gõ `!noichu` để bắt đầu chuẩn bị");
            await F.Step("Kankuro", "!startgame", Bot + $"{F.M("Kankuro")} bạn chưa nằm trong danh sách chơi nối chữ.");
            await Prepare("Kankuro");
            // Starting with only the caller listed is refused.
            await F.Step("Kankuro", "!startgame", Bot + $"{F.M("Kankuro")} có 1 đứa mà chơi cái gì, tự sướng hả");
            await F.Step("Temari", "!startgame", Bot + $"{F.M("Temari")} bạn chưa nằm trong danh sách chơi nối chữ.");
            // The bot itself and an offline member are refused, and the replies keep the order in
            // which the names were given.
            await F.Step("Kankuro", "!add @NinjaBot @Orochimaru @Temari", Bot + "NinjaBot là máy nên không thể tham gia trò chơi",
                Bot + "Orochimaru đang offline nên không thể tham gia trò chơi", Bot + $"Đã thêm {F.M("Temari")} vào trò chơi");
            var p = await Begin("Kankuro");
            await F.Step(p[0], "!startgame", Bot + "Đang chơi mà :3");
            await F.Step(p[1], "!traloi cát bụi", Bot + $"{F.M(p[1])} chưa phải lượt của bạn. Đang tới lượt của {F.M(p[0])}");
            // The player whose turn it is may neither remove others nor end the game.
            await F.Step(p[0], "!remove @" + p[1], Bot + $"{F.M(p[0])} hổng có trốn trả lời nha :joy:");
            await F.Step(p[0], "!endgame", Bot + $"{F.M(p[0])} hổng có end game để trốn trả lời nha :joy:");
            await F.Step(p[1], "!thua", Bot + $"{F.M(p[1])} chưa tới lượt của bạn, muốn nhận hành giúp {p[0]} hả?");
            // A player who is not on turn may remove the one who is, and the turn then passes to
            // the remover.
            await F.Step(p[1], "!remove @" + p[0], Bot + $"Đã loại {F.M(p[0])} khỏi trò chơi", List(new[] { p[1] }), Bot + $"Đang tới lượt {F.M(p[1])}");
            // With no players left the list is empty and no turn is announced.
            await F.Step(p[1], "!remove @" + p[1], Bot + $"Đã loại {F.M(p[1])} khỏi trò chơi", List(new string[0]));
            // Adding to the empty running game makes the new player number 1, and a lone player
            // gets the turn back after every answer.
            await F.Step(p[1], "!add @" + p[1], Bot + $"Đã thêm {F.M(p[1])} vào trò chơi", Bot + $"{F.M(p[1])} là số 1");
            await F.Step(p[1], "!traloi cát bụi", Bot + $"Tới lượt {F.M(p[1])}.");
            await F.Step(p[1], "!endgame", Ended);
        }
    }
}
