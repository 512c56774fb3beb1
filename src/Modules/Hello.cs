/*
 * Replies to a greeting command, reachable through several aliases, with a greeting that mentions
 * the caller, unless commands are globally disabled.
 */
using Discord.Commands;
using System.Threading.Tasks;

namespace Ninja_Bot.Modules
{
    public class Hello : ModuleBase<SocketCommandContext>
    {
        [Command("Chào"), Alias("chào", "hello", "yo", "nhô", "hi", "Hello", "Hi"), Remarks("Make the bot say some thing")]
        public async Task SayHello()
        {
            if (CommandHandler.IsDisabled)
                return;
            await ReplyAsync("Chào bạn " + Context.User.Mention);
        }
    }
}
