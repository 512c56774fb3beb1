/*
 * Builds a socket client with all gateway intents and a 100-message cache, then logs in as a bot,
 * starts the connection and sets the playing status. After that it creates the CommandHandler that
 * hooks message and reaction events. Main blocks on StartAsync, and the final infinite delay keeps
 * the process running while events are handled.
 */
using Discord;
using Discord.Commands;
using Discord.WebSocket;
using System;
using System.Threading.Tasks;
using System.Reflection;
using Ninja_Bot.Common;

namespace Ninja_Bot
{
    class Program
    {
        DiscordSocketClient _client;
        CommandHandler _handler;

        static void Main(string[] args)
            => new Program().StartAsync().GetAwaiter().GetResult();

        public async Task StartAsync()
        {
            Console.ForegroundColor = ConsoleColor.Yellow;
            Console.WriteLine("Thank Helper_K very much <3");
            Console.ResetColor();
            var config = new DiscordSocketConfig { GatewayIntents = GatewayIntents.All, MessageCacheSize = 100 };
            // DISCORD_API_URL, where set, sends the REST calls to another server than Discord's.
            var apiUrl = Environment.GetEnvironmentVariable("DISCORD_API_URL");
            // The provider ignores the URL it is given and always builds the client on apiUrl.
            if (apiUrl != null) config.RestClientProvider = url => Discord.Net.Rest.DefaultRestClientProvider.Instance(apiUrl);
            _client = new DiscordSocketClient(config);
            Logger.Info("Current Version: " + Assembly.GetExecutingAssembly().GetName().Version);
            Logger.Info("Logining Async. Current type : " + TokenType.Bot);
            // Only a masked placeholder is logged, never the token itself.
            Logger.Info("Token: ****************************************");
            await _client.LoginAsync(TokenType.Bot, "YOUR_BOT_TOKEN");
            Logger.Info("Starting Async. Current type : " + TokenType.Bot);
            await _client.StartAsync();
            await _client.SetGameAsync("Boruto :3");
            Logger.Info("Initializing Command Handler");
            // The handler is created after the client has started, so it subscribes to events on a
            // live client.
            _handler = new CommandHandler(_client);

            await Task.Delay(-1);
        }
    }
}
