using Discord.Commands;
using Ninja_Bot.Services;
using Discord;
using Ninja_Bot.Models;

namespace Ninja_Bot.Modules
{
    /// <summary>
    /// Discord.Net discovers public ModuleBase subclasses as command groups; defines no commands.
    /// </summary>
    public class Game : ModuleBase<SocketCommandContext>
    {
        public Game()
        { }
    }
}
