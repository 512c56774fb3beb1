/*
 * Gates commands on a rank computed from the caller: bots and users outside a guild rank lowest,
 * the guild owner highest, then guild administrators, then holders of a role named Kage.
 * Discord.Net runs CheckPermissionsAsync before a tagged command or module, and the command runs
 * only if the caller's rank is at least the required one.
 */
using Discord.Commands;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Ninja_Bot.Common
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
    public class MinPermissionsAttribute : PreconditionAttribute
    {
        private Duty Level;
        public MinPermissionsAttribute(Duty level)
        {
            Level = level;
        }

        public override Task<PreconditionResult> CheckPermissionsAsync(ICommandContext context, CommandInfo command, IServiceProvider services)
        {
            var check = GetPermission(context);
            if (check >= Level) return Task.FromResult(PreconditionResult.FromSuccess());
            return Task.FromResult(PreconditionResult.FromError($"Bạn phải là cấp {Level.ToString()} để dùng lệnh này."));
        }
        public Duty GetPermission(ICommandContext c)
        {
            if (c.User.IsBot) return Duty.Villager;
            else if (c.User is Discord.WebSocket.SocketGuildUser user)
            {
                if (c.Guild.OwnerId == user.Id) return Duty.ServerOwner;
                else if (user.GuildPermissions.Administrator)
                {
                    return Duty.Admin;
                }
                else if (user.Roles.Any(x => x.Name == "Kage")) return Duty.Kage;
                else return Duty.Villager;
            }
            return Duty.Villager;
        }
    }
    /// <summary>
    /// Declaration order is the ranking: the &gt;= check in CheckPermissionsAsync compares the
    /// underlying values, so a new level must be inserted at its place in the order.
    /// </summary>
    public enum Duty
    {
        Villager,
        Kage,
        Admin,
        ServerOwner
    }
}
