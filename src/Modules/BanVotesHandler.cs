/*
 * Runs an election, per role, for who holds the guild role named "Kage". While voting is open,
 * each member of the role in CurrentVoting backs one other member through NewBanVote. Each
 * candidate gets a VoteBan entry in the shared BanVotes list, holding its voters and the number
 * needed to win. A candidate reaching that number, or leading when the first vote after ExpireTime
 * arrives, is given the role through NewKage; the flag is then cleared and the list emptied.
 * ShowInfo reports the tallies. Beginvote starts false, so no vote is accepted until it,
 * CurrentVoting and ExpireTime are set.
 */
using Discord;
using Discord.WebSocket;
using Discord.Commands;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace Ninja_Bot.Modules
{
    class BanVotesHandler
    {
        /// <summary>
        /// One entry per candidate of the open election. It is emptied whenever an election closes,
        /// by expiry or by a majority.
        /// </summary>
        internal static List<VoteBan> BanVotes = new List<VoteBan>();
        internal static bool Beginvote = false;
        /// <summary>
        /// Role whose members may vote and be voted for. NewKage also uses it to find the current
        /// Kage within that group.
        /// </summary>
        internal static IRole CurrentVoting;
        /// <summary>
        /// Deadline in Environment.TickCount milliseconds, compared directly against TickCount.
        /// </summary>
        internal static int ExpireTime;
        /// <summary>
        /// Checks run in a fixed order, and each failing one posts a message and returns. When
        /// change is true, a voter who already backed someone moves that vote instead of being
        /// refused.
        /// </summary>
        public static async Task NewBanVote(SocketGuildUser VotedKage, SocketGuildUser Starter, SocketCommandContext args, bool change = false)
        {
            if (!Beginvote)
            {
                await args.Channel.SendMessageAsync(Starter.Mention + " đã hết thời gian bầu chọn!");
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

            // Expiry is checked only when someone votes. The first vote after the deadline closes
            // the election and crowns the candidate with most voters, the earlier-created entry
            // winning a tie; with no candidate it only closes.
            if (Environment.TickCount > ExpireTime)
            {
                var kage = (BanVotes.OrderByDescending(x => x.Voters.Count).ThenBy(x => x.LastVote)).FirstOrDefault()?.KageVotedUser as SocketGuildUser;
                if (kage != null)
                {
                    await NewKage(kage, args);
                    await args.Channel.SendMessageAsync($"{Starter.Mention} đã hết thời gian bầu chọn!\n{kage.Mention} là kage hiện tại của {kage.Roles.FirstOrDefault(x => x == CurrentVoting)}");
                }
                else
                    await args.Channel.SendMessageAsync(Starter.Mention + " đã hết thời gian bầu chọn!");
                Beginvote = false;
                BanVotes.Clear();
                return;
            }
            if (IsKage(VotedKage))
            {
                await args.Channel.SendMessageAsync($"{VotedKage.Mention} đang là kage đương nhiệm!");
                return;
            }
            // The role was confirmed on the candidate above, so FirstOrDefault finds it. Groups
            // with fewer than three members cannot hold an election.
            if (VotedKage.Roles.FirstOrDefault(x => x == CurrentVoting).Members.Count() < 3)
            {
                await args.Channel.SendMessageAsync($"Số thành viên của {VotedKage.Roles.FirstOrDefault(x => x == CurrentVoting)} quá ít để bầu cử kage");
                return;
            }

            if (VotedKage == Starter)
            {
                await args.Channel.SendMessageAsync(Starter.Mention + " không thể tự bầu chính mình được!");
                return;
            }
            // The starter can never be counted in two entries, because this check runs before any
            // vote is added.
            if (BanVotes.Any(b => b.Voters.Contains(Starter)))
            {
                var voted = BanVotes.Find(b => b.Voters.Contains(Starter));
                if (!change)
                {
                    await args.Channel.SendMessageAsync($"{Starter.Mention} Vote được một lần thôi!\nBạn đã bầu cho {voted.KageVotedUser.Mention}");
                    return;
                }
                else
                {
                    // The voter is removed from the old entry, which stays in the list even if it
                    // is left with no voters. The method then reruns every check with change
                    // false, and the vote is counted as a new one.
                    voted.Voters.Remove(Starter);
                    await NewBanVote(VotedKage, Starter, args, false);
                    return;
                }
            }
            // Entries are matched to the candidate with Equals.
            var thevote = BanVotes.FirstOrDefault(b => b.KageVotedUser.Equals(VotedKage));
            if (thevote == null)
            {
                var msg = await args.Channel.SendMessageAsync($"{Starter.Mention} muốn bầu {VotedKage.Mention} làm Kage của {VotedKage.Roles.FirstOrDefault(x => x == CurrentVoting)}!\nChat !vote {VotedKage.Mention} để bầu chọn ! (1/{VotedKage.Roles.FirstOrDefault(x => x == CurrentVoting).Members.Count() / 2 + 1})");
                // Winning needs a strict majority of the role: members/2+1, so both 4 and 5
                // members need 3. The starter is the first voter. Because the role has at least 3
                // members, the threshold is at least 2, so a new entry cannot win at once.
                var newvote = new VoteBan(VotedKage, Starter, VotedKage.Roles.FirstOrDefault(x => x == CurrentVoting).Members.Count() / 2 + 1);
                BanVotes.Add(newvote);
            }
            else
            {
                if (!thevote.Voters.Contains(Starter))
                {
                    thevote.Voters.Add(Starter);
                    await args.Channel.SendMessageAsync($"{Starter.Mention} muốn bầu {VotedKage.Mention} làm Kage của {VotedKage.Roles.FirstOrDefault(x => x == CurrentVoting)}!\nChat !vote {VotedKage.Mention} để bầu chọn ! ({thevote.Voters.Count}/{thevote.VoteCount})");
                }
                // Reaching the threshold crowns the candidate immediately and closes the election
                // without waiting for expiry.
                if (thevote.Voters.Count >= thevote.VoteCount)
                {
                    await NewKage(VotedKage, args);
                    await args.Channel.SendMessageAsync($"Bầu chọn kết thúc!\n{VotedKage.Mention} sẽ là Kage của {VotedKage.Roles.FirstOrDefault(x => x == CurrentVoting)}");
                    Beginvote = false;
                    BanVotes.Clear();
                }
            }
        }
        /// <summary>
        /// With kage null, lists every candidate as name: voters/threshold, in the same order the
        /// expiry tally uses. Otherwise it lists the voters of that one candidate, found by
        /// reference equality.
        /// </summary>
        public static async Task ShowInfo(IGuildUser kage, SocketCommandContext args)
        {
            if (kage == null)
            {
                string text = "";
                foreach (var kageban in BanVotes.OrderByDescending(x => x.Voters.Count).ThenBy(x => x.LastVote))
                {
                    var member = kageban.KageVotedUser;
                    text += $"{(!string.IsNullOrEmpty(member.Nickname) ? member.Nickname : member.Username)}: {kageban.Voters.Count}/{kageban.VoteCount}\n";
                }
                await args.Channel.SendMessageAsync($"Danh sách những người đã được bầu cử ```{text}```");
            }
            else
            {
                if (BanVotes.Any(x => x.KageVotedUser == kage && x.VoteCount > 0))
                {
                    var TheVote = BanVotes.Find(x => x.KageVotedUser == kage && x.VoteCount > 0);
                    StringBuilder text = new StringBuilder();
                    TheVote.Voters.ForEach(x => text.Append($"{(!string.IsNullOrEmpty(x.Nickname) ? x.Nickname : x.Username)}\n"));
                    await args.Channel.SendMessageAsync($"Danh sách những người đã bầu cử cho {TheVote.KageVotedUser.Mention}```{text}```");
                }
                else
                    await args.Channel.SendMessageAsync($"{kage.Mention} chưa được ai bầu cử.");
            }
        }
        /// <summary>
        /// Looks up the role by its name "Kage". The previous holder is the first guild user
        /// holding both that role and CurrentVoting, so Kage holders of other groups keep their
        /// role.
        /// </summary>
        public static async Task NewKage(SocketGuildUser kage, SocketCommandContext args)
        {
            SocketRole role = args.Guild.Roles.FirstOrDefault(x => x.Name == "Kage");
            var oldKage = args.Guild.Users.FirstOrDefault(x => x.Roles.Contains(role) && x.Roles.Contains(CurrentVoting));
            if (oldKage != null)
                await oldKage.RemoveRoleAsync(role);
            await kage.AddRoleAsync(role);
        }
        /// <summary>
        /// True for a role named "Kage" from any group, so a Kage of another group cannot be
        /// elected here.
        /// </summary>
        public static bool IsKage(SocketGuildUser check) => check.Roles.Any(x => x.Name == "Kage");
    }
    /// <summary>
    /// Tally for one candidate: the voters so far and the count needed to win.
    /// </summary>
    class VoteBan
    {
        public IGuildUser KageVotedUser;
        public List<IGuildUser> Voters { get; set; }
        public int VoteCount;
        /// <summary>
        /// Set only in the constructor and never updated by later votes.
        /// </summary>
        public int LastVote;
        public VoteBan(IGuildUser usertovote, IGuildUser votestarer, int votecount)
        {
            KageVotedUser = usertovote;
            Voters = new List<IGuildUser> { votestarer };
            VoteCount = votecount;
            LastVote = Environment.TickCount;
        }
    }
}
