/*
 * Keeps one election's state in static fields: the role being voted in, whether voting is open,
 * and a list of candidates with their voters. NewBanVote validates a ballot and either starts a
 * candidate entry or adds the voter to one; reaching a strict majority of the role's members gives
 * the winner the Kage role through NewKage and closes voting. CheckTime, fired by the deadline
 * timer, instead picks the candidate with most voters. CurrentVoting must be set by openvote
 * before any ballot, since the checks read it.
 */
using Discord;
using Discord.Commands;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace Ninja_Bot.Modules
{
    internal class VotesHandler
    {
        internal static List<VoteKage> TheVotes = new List<VoteKage>();
        internal static IRole CurrentVoting;
        internal static bool Beginvote = false;
        /// <summary>
        /// Checks run in order and each failure posts a reason and returns: voting open, both users
        /// in the role, candidate not already a Kage, role of at least 3 members, no self-vote.
        /// </summary>
        public static async Task NewBanVote(Discord.WebSocket.SocketGuildUser VotedKage, Discord.WebSocket.SocketGuildUser Starter, SocketCommandContext args, bool change = false)
        {
            if (!Beginvote)
            {
                await args.Channel.SendMessageAsync($"{Starter.Mention} đã hết thời gian bầu chọn!");
                return;
            }
            if (!VotedKage.Roles.Contains(CurrentVoting))
            {
                await args.Channel.SendMessageAsync($"{Starter.Mention} người bạn bầu không thuộc **{CurrentVoting.Name}**!");
                return;
            }
            if (!Starter.Roles.Contains(CurrentVoting))
            {
                await args.Channel.SendMessageAsync($"{Starter.Mention} bạn không thuộc **{CurrentVoting.Name}**!");
                return;
            }
            if (IsKage(VotedKage))
            {
                await args.Channel.SendMessageAsync($"{VotedKage.Mention} đang là kage đương nhiệm!");
                return;
            }
            if (VotedKage.Roles.FirstOrDefault(x => x == CurrentVoting).Members.Count() < 3)
            {
                await args.Channel.SendMessageAsync($"Số thành viên của {VotedKage.Roles.FirstOrDefault(x => x == CurrentVoting)} quá ít để bầu cử kage");
                return;
            }
            if (VotedKage == Starter)
            {
                await args.Channel.SendMessageAsync($"{Starter.Mention} không thể tự bầu chính mình được!");
                return;
            }
            // A voter may back one candidate. With change set, the old ballot is removed,
            // candidates left with no voters are dropped, and the call repeats without change, so
            // the new ballot goes through every check again.
            if (TheVotes.Any(b => b.Voters.Contains(Starter)))
            {
                VoteKage voted = TheVotes.Find(b => b.Voters.Contains(Starter));
                if (!change)
                {
                    await args.Channel.SendMessageAsync($"{Starter.Mention} Vote được một lần thôi!\nBạn đã bầu cho {voted.KageVotedUser.NotNullName()}");
                    return;
                }
                else
                {
                    voted.Voters.Remove(Starter);
                    TheVotes.RemoveAll(x => x.Voters.Count == 0);
                    await NewBanVote(VotedKage, Starter, args);
                    return;
                }
            }
            var thevote = TheVotes.FirstOrDefault(b => b.KageVotedUser.Equals(VotedKage));
            if (thevote == null)
            {
                // The needed count is members / 2 + 1 with integer division, a strict majority: 7
                // members need 4, 6 members also need 4; the nominator counts as the first voter.
                var msg = await args.Channel.SendMessageAsync($"{Starter.Mention} muốn bầu {VotedKage.Mention} làm Kage của {VotedKage.Roles.FirstOrDefault(x => x == CurrentVoting)}!\nChat !vote {VotedKage.Mention} để bầu chọn ! (1/{VotedKage.Roles.FirstOrDefault(x => x == CurrentVoting).Members.Count() / 2 + 1})");
                var newvote = new VoteKage(VotedKage, Starter, VotedKage.Roles.FirstOrDefault(x => x == CurrentVoting).Members.Count() / 2 + 1);
                TheVotes.Add(newvote);
            }
            else
            {
                if (!thevote.Voters.Contains(Starter))
                {
                    thevote.Voters.Add(Starter);
                    await args.Channel.SendMessageAsync($"{Starter.Mention} muốn bầu {VotedKage.Mention} làm Kage của {VotedKage.Roles.FirstOrDefault(x => x == CurrentVoting)}!\nChat !vote {VotedKage.Mention} để bầu chọn ! ({thevote.Voters.Count}/{thevote.VoteCount})");
                }
                // A new entry needs no such check: with at least 3 members the threshold is at
                // least 2, above its single voter.
                if (thevote.Voters.Count >= thevote.VoteCount)
                {
                    await NewKage(VotedKage, args);
                    await args.Channel.SendMessageAsync($"Bầu chọn kết thúc!\n{VotedKage.Mention} sẽ là Kage của {VotedKage.Roles.FirstOrDefault(x => x == CurrentVoting)}");
                    Beginvote = false;
                    TheVotes.Clear();
                }
            }
        }
        public static async Task ShowInfo(IGuildUser kage, SocketCommandContext args)
        {
            if (kage == null)
            {
                string text = "";
                // The stored list itself is reordered: most voters first, with ties going to the
                // candidate nominated earliest.
                TheVotes = TheVotes.OrderByDescending(x => x.Voters.Count).ThenBy(x => x.LastVote).ToList();
                foreach (VoteKage kageban in TheVotes)
                {
                    var member = kageban.KageVotedUser;
                    text += $"{(!string.IsNullOrEmpty(member.Nickname) ? member.Nickname : member.Username)}: {kageban.Voters.Count}/{kageban.VoteCount}\n";
                }
                await args.Channel.SendMessageAsync($"Danh sách những người đã được bầu cử ```{text}```");
            }
            else
            {
                if (TheVotes.Any(x => x.KageVotedUser == kage && x.VoteCount > 0))
                {
                    var TheVote = TheVotes.Find(x => x.KageVotedUser == kage && x.VoteCount > 0);
                    StringBuilder text = new StringBuilder();
                    TheVote.Voters.ForEach(x => text.Append($"{x.NotNullName()}\n"));
                    await args.Channel.SendMessageAsync($"Danh sách những người đã bầu cử cho {TheVote.KageVotedUser.NotNullName()}```{text}```");
                }
                else
                {
                    await args.Channel.SendMessageAsync($"{kage.Mention} chưa được ai bầu cử.");
                }
            }
        }
        public static async Task NewKage(Discord.WebSocket.SocketGuildUser kage, SocketCommandContext args)
        {
            // Removes the Kage role from the first member holding both it and the voted role, so
            // that group keeps one Kage, then gives the role to the winner.
            var role = args.Guild.Roles.FirstOrDefault(x => x.Name == "Kage");
            var oldKage = args.Guild.Users.FirstOrDefault(x => x.Roles.Contains(role) && x.Roles.Contains(CurrentVoting));
            if (oldKage != null)
                await oldKage.RemoveRoleAsync(role);
            await kage.AddRoleAsync(role);
        }
        public static async Task CheckTime(SocketCommandContext args)
        {
            if (!Beginvote) return;
            // Same ranking as ShowInfo; with no candidates nobody is promoted, but voting still
            // closes.
            Discord.WebSocket.SocketGuildUser kage = TheVotes.OrderByDescending(x => x.Voters.Count).ThenBy(x => x.LastVote).FirstOrDefault()?.KageVotedUser as Discord.WebSocket.SocketGuildUser;
            if (kage != null)
            {
                await NewKage(kage, args);
                await args.Channel.SendMessageAsync($"{kage.Mention} là kage hiện tại của {kage.Roles.FirstOrDefault(x => x == CurrentVoting)}");
            }
            Beginvote = false;
            TheVotes.Clear();
        }
        /// <summary>
        /// Matches a Kage role by name regardless of group, so a Kage of another role cannot be
        /// nominated either.
        /// </summary>
        public static bool IsKage(Discord.WebSocket.SocketGuildUser check) => check.Roles.Any(x => x.Name == "Kage");
    }
    internal class VoteKage
    {
        public IGuildUser KageVotedUser;
        public List<IGuildUser> Voters { get; set; }
        /// <summary>
        /// Environment.TickCount at nomination, set only in the constructor and used as the
        /// tie-breaker when voter counts are equal.
        /// </summary>
        public int LastVote;
        public int VoteCount;
        public VoteKage(IGuildUser usertovote, IGuildUser votestarer, int votecount)
        {
            KageVotedUser = usertovote;
            Voters = new List<IGuildUser> { votestarer };
            VoteCount = votecount;
            LastVote = Environment.TickCount;
        }
    }
}
