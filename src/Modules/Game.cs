/*
 * Declares a Discord.Net command module, bound to socket command contexts, that defines no
 * commands.
 */
using Discord.Commands;
using Discord;

namespace Ninja_Bot.Modules
{
    public class Game : ModuleBase<SocketCommandContext>
    {
        public Game()
        { }
    }
}
