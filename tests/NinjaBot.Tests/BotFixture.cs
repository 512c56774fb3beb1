using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using DiscordStandIn;
using Xunit;

namespace NinjaBot.Tests
{
    /// <summary>
    /// The Discord stand-in on a free port and the bot's own build output as a child process pointed
    /// at it; tests type as members and await what the bot does next.
    /// </summary>
    public sealed class BotFixture : IAsyncLifetime
    {
        public const string Bot = "#general NinjaBot: ";
        /// <summary>
        /// Climbs from the test output, such as tests/NinjaBot.Tests/bin/Debug/net10.0/, five
        /// levels to the repository root and takes src/bin/Debug/net10.0, reusing the test's own
        /// configuration folder name.
        /// </summary>
        public static readonly string BuildOutput = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory,
            "../../../../../src/bin", new DirectoryInfo(AppContext.BaseDirectory).Parent.Name, "net10.0"));

        public readonly StandIn Server = new StandIn(Path.Combine(AppContext.BaseDirectory, "guild.json"));
        public readonly List<string> StartLines = new List<string>();
        public string WorkingDirectory = BuildOutput;
        public Dictionary<string, string> Variables = new Dictionary<string, string>();
        public Process Process;
        readonly Channel<string> did = Channel.CreateUnbounded<string>();

        public async Task InitializeAsync()
        {
            Server.Did += line => did.Writer.TryWrite(line);
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            await Server.StartAsync(port);
            var start = new ProcessStartInfo("dotnet", new[] { "Ninja Bot.dll" }) { WorkingDirectory = WorkingDirectory, RedirectStandardOutput = true };
            start.Environment["DISCORD_API_URL"] = $"http://127.0.0.1:{port}/api/v10/";
            // Applied after DISCORD_API_URL, so an entry with the same name replaces it.
            foreach (var variable in Variables) start.Environment[variable.Key] = variable.Value;
            Process = Process.Start(start);
            Process.BeginOutputReadLine();
            // An early !hello can reach no gateway session while the bot is still connecting, so
            // it is sent again each time two seconds pass with no line, until a greeting arrives
            // or 60 seconds run out.
            for (var deadline = DateTime.Now.AddSeconds(60); !StartLines.Any(l => l.StartsWith(Bot + "Chào bạn"));)
            {
                Assert.True(DateTime.Now < deadline, "The bot did not answer: " + string.Join(" | ", StartLines));
                await Server.Say("Hashirama", "!hello");
                try
                {
                    while (true) StartLines.Add(await Next(2));
                }
                catch (OperationCanceledException) { }
            }
        }

        public async Task DisposeAsync()
        {
            if (!Process.HasExited) Process.Kill(true);
            await Server.StopAsync();
        }

        public string M(string username) => $"<@{Server.Find(username)["id"]}>";

        /// <summary>
        /// Throws OperationCanceledException when no line comes within the given seconds, which
        /// fails any test awaiting it.
        /// </summary>
        public async Task<string> Next(int seconds = 10)
        {
            using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(seconds));
            return await did.Reader.ReadAsync(timeout.Token);
        }

        public void Drain()
        {
            while (did.Reader.TryRead(out _)) { }
        }

        /// <summary>Types text as a member and checks the lines the bot answers with, in order.</summary>
        public async Task Step(string username, string text, params string[] lines)
        {
            await Server.Say(username, text);
            foreach (var line in lines) Assert.Equal(line, await Next());
        }

        /// <summary>Types text that must get no answer.</summary>
        public async Task Silent(string username, string text)
        {
            await Server.Say(username, text);
            await Quiet();
        }

        /// <summary>Nothing more was done: the next line is the answer to another member's !hello.</summary>
        public Task Quiet() => Step("Hashirama", "!hello", Bot + "Chào bạn " + M("Hashirama"));
    }

    [CollectionDefinition("bot")]
    public class BotCollection : ICollectionFixture<BotFixture> { }
}
