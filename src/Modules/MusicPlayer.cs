/*
 * Handles the "phát" command and its aliases by replying in the invoking channel with a greeting
 * that mentions the calling user.
 */
using Discord;
using Discord.Commands;
using System;
using System.Threading.Tasks;

namespace Ninja_Bot.Modules
{
    class MusicPlayer : ModuleBase<Discord.Commands.SocketCommandContext>
    {
        [Command("phát"),Alias("play", "Plát", "thêm", "add", "Play")]
        public async Task SayHello(String youtubelink)
        {
            await Context.Channel.SendMessageAsync("Chào bạn " + Context.User.Mention);
        }
    }

}
