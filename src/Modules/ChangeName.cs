/*
 * Command gated by MinPermissions at Duty.Kage that sets a guild member's nickname and then
 * announces the new name in the channel.
 */
using Discord;
using Discord.WebSocket;
using Discord.Commands;
using Ninja_Bot.Common;
using System;
using System.Threading.Tasks;

namespace Ninja_Bot.Modules
{
    public class ChangeName : ModuleBase<SocketCommandContext>
    {
        [MinPermissions(Common.Duty.Kage)]
        [Command("Đặt Tên"), Alias("name")]
        public async Task Nick(IGuildUser user, [Remainder] string name)
        {
            if (CommandHandler.IsDisabled)
                return;

            await user.ModifyAsync(x => x.Nickname = name);
            await ReplyAsync($"{user.Mention} bây giờ bạn là **{name}**");
        }
    }
}
