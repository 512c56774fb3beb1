/*
 * Chat commands for electing a Kage within one role. openvote records the role, opens voting,
 * clears old ballots and starts a one-shot deadline timer; vote and change forward to
 * VotesHandler.NewBanVote; endvote closes without a winner; voteinfo and votehelp report. All
 * election state lives in VotesHandler's static fields, so one election runs at a time for the
 * whole bot.
 */
using Discord;
using Discord.Commands;
using Ninja_Bot.Common;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Ninja_Bot.Modules
{
    public class Vote : ModuleBase<SocketCommandContext>
    {
        /// <summary>
        /// Static, because Discord.Net makes a new module for every command and !endvote must find
        /// the deadline that !openvote started.
        /// </summary>
        private static System.Timers.Timer _delayTimer;
        [Command("openvote"), MinPermissions(Duty.Admin)]
        public async Task BeginVote(int time, [Remainder]IRole role)
        {
            if (CommandHandler.IsDisabled) return;
            // The role, open flag and empty ballot list are set before the timer starts, so the
            // deadline sees this election's state.
            VotesHandler.CurrentVoting = role;
            VotesHandler.Beginvote = true;
            VotesHandler.TheVotes.Clear();
            Delay(time * 60000);
            await Context.Channel.SendMessageAsync($"@here Bắt đầu bầu cử kage cho **{role.Name}**. Thời hạn: {time} phút");
        }
        private void Delay(int time)
        {
            // Closing the old timer first means a second openvote replaces a pending deadline
            // rather than adding one; AutoReset false makes the timer fire once.
            _delayTimer?.Close();
            _delayTimer = new System.Timers.Timer()
            {
                Interval = time,
                AutoReset = false
            };
            // The handler captures this module's Context, so CheckTime posts its result in the
            // channel where openvote was typed.
            _delayTimer.Elapsed += async (a, b) => await VotesHandler.CheckTime(Context);
            _delayTimer.Start();
        }
        [Command("endvote"), MinPermissions(Duty.Admin)]
        public async Task Endvote()
        {
            if (CommandHandler.IsDisabled) return;
            // Stopping the timer keeps it from naming a winner later; clearing the ballots ends
            // the election with no Kage assigned.
            if (_delayTimer != null) _delayTimer.Close();
            var start = Context.User as Discord.WebSocket.SocketGuildUser;
            VotesHandler.Beginvote = false;
            VotesHandler.TheVotes.Clear();
            await start.SendMessageAsync("Đã đóng bầu cử.");
        }
        [Command("vote"), Alias("bầu")]
        public async Task VoteKage(IGuildUser user)
        {
            if (CommandHandler.IsDisabled) return;
            var start = Context.User as Discord.WebSocket.SocketGuildUser;
            await VotesHandler.NewBanVote(user as Discord.WebSocket.SocketGuildUser, start, Context);
        }
        [Command("change")]
        public async Task Change(IGuildUser user)
        {
            if (CommandHandler.IsDisabled) return;
            var start = Context.User as Discord.WebSocket.SocketGuildUser;
            // Passing true lets a voter who already voted move their ballot instead of being
            // refused.
            await VotesHandler.NewBanVote(user as Discord.WebSocket.SocketGuildUser, start, Context, true);
        }
        [Command("voteinfo"), Alias("info", "i", "thông tin")]
        public async Task ShowInfo(IGuildUser user = null)
        {
            if (CommandHandler.IsDisabled) return;
            await VotesHandler.ShowInfo(user, Context);
        }
        [Command("votehelp"), Alias("vote?")]
        public async Task ShowHelp()
        {
            if (CommandHandler.IsDisabled) return;
            var text = new List<string>
            {
                "!votehelp : Hiện các lệnh của bầu cử\n",
                "!voteinfo hoặc !i : Hiện kết quả hiện tại của bầu cử\n",
                "!voteinfo <Tên> hoặc !i <Tên>  : Hiện kết quả chi tiết hiện tại của người được bầu cử\n",
                "!vote <Tên> hoặc !bầu <Tên>  : Bầu cho 1 người\n",
                "!change <Tên> : Thay đổi phiếu bầu, hoặc bầu người mới nếu chưa bầu\n"
            };
            // Each help line is split at its colon into the field name and value.
            List<EmbedFieldBuilder> fields = new List<EmbedFieldBuilder>();
            foreach (var txt in text)
            {
                var field = new EmbedFieldBuilder()
                {
                    Name = txt.Split(':')[0],
                    Value = txt.Split(':')[1],
                    IsInline = txt.Length <= 15 ? true : false
                };
                fields.Add(field);
            }
            var eb = new EmbedBuilder()
            {
                Color = Color.Blue,
                Fields = fields
            };
            await Context.Channel.SendMessageAsync("Các lệnh của bầu cử", false, eb.Build());
        }
    }
}
