/*
 * Command gated by MinPermissions at Duty.Kage that adds a role to a guild member and then
 * announces the change in the channel.
 */
using Discord;
using Discord.WebSocket;
using Discord.Commands;
using Ninja_Bot.Common;
using System;
using System.Threading.Tasks;

namespace Ninja_Bot.Modules
{
    public class ChangeVillage : ModuleBase<SocketCommandContext>
    {
        [Command("Đặt Làng")]
        [Remarks("Make the bot say something"), MinPermissions(Common.Duty.Kage)]
        public async Task Village(SocketGuildUser user, [Remainder] SocketRole role)
        {
            if (CommandHandler.IsDisabled)
                return;

            await user.AddRoleAsync(role);
            // The verb in the reply depends on whether the role is named exactly Kage.
            await ReplyAsync($"{user.Mention} bây giờ bạn {((role.Name == "Kage") ? "là" : "thuộc")} **{role}**");
        }
    }
}
