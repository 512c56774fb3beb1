/*
 * Wires a Discord socket client to command handling. The constructor loads command modules from
 * the entry assembly and subscribes to message and reaction events. Each user message starting
 * with '!' goes to the command service, which logs successes and posts error reasons back to the
 * channel. Other messages from non-bot users go to StringManager.SmartReply. The static IsDisabled
 * flag is read by the modules and by SmartReply, which return early while it is set, and
 * Extensions holds random-pick helpers, mappings between answer numbers 1 to 5 and letters or
 * emoji, and small Discord and image conversions.
 */
using Discord;
using Discord.Commands;
using Discord.WebSocket;
using Ninja_Bot.Modules;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace Ninja_Bot
{
    public class CommandHandler
    {
        /// <summary>
        /// Checked at the top of the shown command methods and of SmartReply; while it is true they
        /// return without replying.
        /// </summary>
        internal static bool IsDisabled { get; set; } = false;

        private readonly DiscordSocketClient Client;
        private readonly CommandService CommandSer;

        public CommandHandler(DiscordSocketClient client)
        {
            Client = client;
            CommandSer = new CommandService();
            // Scans the entry assembly for ModuleBase classes, so command classes such as
            // ChangeName and ChangeVillage are registered without being listed here.
            CommandSer.AddModulesAsync(Assembly.GetEntryAssembly(), null);
            Client.MessageReceived += Client_MessageReceived;
            // Reactions bypass this class and go directly to QuestionHandler.
            Client.ReactionAdded += QuestionHandler.Client_ReactionAdded;
        }

        private async Task Client_MessageReceived(SocketMessage arg)
        {
            // Messages that are not SocketUserMessage, such as system messages, are dropped here.
            if (!(arg is SocketUserMessage message)) return;

            var context = new SocketCommandContext(Client, message);
            int pos = 0;
            // HasCharPrefix moves pos past the prefix, so for "!name" pos becomes 1 and command
            // parsing starts after the '!'.
            if (message.HasCharPrefix('!', ref pos))
            {
                IResult result = await CommandSer.ExecuteAsync(context, pos, null);

                if (result.IsSuccess)
                {
                    Common.Logger.ActionCommand($"{context.User.Username} action a command succesfully");
                }

                // Unknown commands stay silent, so ordinary text that starts with '!' produces no
                // error message, while other failures post their reason.
                if (!result.IsSuccess && result.Error != CommandError.UnknownCommand && !string.IsNullOrEmpty(result.ErrorReason))
                {
                    await context.Channel.SendMessageAsync(result.ErrorReason);
                }
            }
            else
            {
                // Bot authors are skipped so that the bot's own replies do not trigger further
                // replies.
                if (!context.User.IsBot)
                {
                    await StringManager.SmartReply(message, context);
                }
            }
        }
    }

    public static class Extensions
    {
        public static IEnumerable<T> Shuffle<T>(this IEnumerable<T> source)
        {
            // Orders the elements by a fresh Guid each, which gives a random permutation; because
            // the query is lazy, each enumeration shuffles again.
            return source.Select(t => new { Index = Guid.NewGuid(), Value = t }).OrderBy(p => p.Index).Select(p => p.Value);
        }

        /// <summary>
        /// Single throws on an empty source, because Take(1) then yields nothing.
        /// </summary>
        public static T PickRandom<T>(this IEnumerable<T> source) => source.Shuffle().Take(1).Single();

        /// <summary>
        /// Maps the emoji letters A to E to 1 to 5; any other text, including the plain letters,
        /// gives 0.
        /// </summary>
        public static int TextToNumber(this string text)
        {
            switch (text)
            {
                case "🇦": return 1;
                case "🇧": return 2;
                case "🇨": return 3;
                case "🇩": return 4;
                case "🇪": return 5;
                default: return 0;
            }
        }

        /// <summary>
        /// With reaction set, values 1 to 5 return emoji; any other value falls through to the
        /// plain switch, which returns "" for it, so 7 gives "" either way.
        /// </summary>
        public static string NumberToText(this int num, bool reaction = false)
        {
            if (reaction)
            {
                switch (num)
                {
                    case 1: return "🇦";
                    case 2: return "🇧";
                    case 3: return "🇨";
                    case 4: return "🇩";
                    case 5: return "🇪";
                    default: break;
                }
            }
            switch (num)
            {
                case 1: return "A";
                case 2: return "B";
                case 3: return "C";
                case 4: return "D";
                case 5: return "E";
                default: return "";
            }
        }


        public static bool IsVillager(this IRole role)
        {
            // Uses a substring match on the role name, so any role whose name contains either word
            // counts.
            return role.Name.Contains("Làng") || role.Name.Contains("Akatsuki");
        }

        public static string NotNullName(this IGuildUser user)
        {
            return !string.IsNullOrEmpty(user.Nickname) ? user.Nickname : user.Username;
        }

        public static System.IO.Stream ToStream(this System.Drawing.Image image, System.Drawing.Imaging.ImageFormat format)
        {
            // Position is reset to 0 so the caller reads the image from the start, and the caller
            // owns the returned stream.
            var ms = new System.IO.MemoryStream();
            image.Save(ms, format);
            ms.Position = 0;
            return ms;
        }
    }
}
