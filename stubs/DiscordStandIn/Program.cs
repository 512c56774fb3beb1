// A stand-in for the Discord server: it serves the bot on 127.0.0.1 at the port given on its command
// line, and a person types as members at its console.
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace DiscordStandIn
{
    public static class Program
    {
        public static async Task Main(string[] args)
        {
            var standIn = new StandIn(Path.Combine(AppContext.BaseDirectory, "guild.json"));
            standIn.Did += Console.WriteLine;
            await standIn.StartAsync(int.Parse(args[0]));
            Console.WriteLine($"Discord stand-in at 127.0.0.1:{args[0]}, channel {StandIn.ChannelId}. Type `name: text` or `name react 🇦`.");
            for (var line = Console.ReadLine(); line != null; line = Console.ReadLine())
            {
                var typed = Regex.Match(line, @"^\s*(\S+?)(?::\s?(.*)| react (\S+))\s*$");
                try
                {
                    if (!typed.Success) Console.WriteLine("Type `name: text` or `name react 🇦`.");
                    else if (typed.Groups[3].Success) await standIn.React(typed.Groups[1].Value, typed.Groups[3].Value);
                    else await standIn.Say(typed.Groups[1].Value, typed.Groups[2].Value);
                }
                catch (Exception e) when (e is ArgumentException || e is System.Collections.Generic.KeyNotFoundException)
                {
                    Console.WriteLine(e.Message);
                }
            }
            await standIn.WaitForShutdownAsync();
        }
    }
}
