using Discord.Commands;
using Discord.WebSocket;
using System.Threading.Tasks;

namespace Ninja_Bot.Modules
{
    /// <summary>
    /// Greeting module; replies to the caller by mention.
    /// </summary>
    public class Hello : ModuleBase<SocketCommandContext>
    {
        [Command("Chào"), Alias("chào", "hello", "yo", "nhô", "hi", "Hello", "Hi"), Remarks("Make the bot say some thing")]
        public async Task SayHello()
        {
            if (CommandHandler.IsDisabled)
                return;
            // The cast only yields a guild user when the message came from a guild channel.
            SocketGuildUser user = Context.User as SocketGuildUser;
            await ReplyAsync("Chào bạn " + user.Mention);
        }
    }
}
