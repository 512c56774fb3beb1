/*
 * Holds admin and invite commands. disable and enable flip the shared CommandHandler.IsDisabled
 * flag, which other commands read at their start to stop early; link sends the caller an invite to
 * one fixed channel; update swaps the running executable for a downloaded one and restarts.
 */
using Discord;
using Discord.Commands;
using Ninja_Bot.Common;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;

namespace Ninja_Bot.Modules
{
    public class UpdateMoldule : ModuleBase<SocketCommandContext>
    {
        private static string LinkAdd { get; set; }
        [Command("disable"), MinPermissions(Duty.Admin)]
        public async Task Disable()
        {
            CommandHandler.IsDisabled = true;
            Logger.Debug("Bot Disabled");
            await Context.User.SendMessageAsync("Đã Tắt bot");
        }
        [Command("enable"), MinPermissions(Duty.Admin)]
        public async Task Enable()
        {
            CommandHandler.IsDisabled = false;
            Logger.Debug("Bot Enabled");
            await Context.User.SendMessageAsync("Đã bật bot");
        }
        [Command("link")]
        public async Task Link()
        {
            // disable and enable skip this check, so an admin can still switch the bot back on
            // while it is off.
            if (CommandHandler.IsDisabled) return;
            var channel = Context.Client.GetChannel(334884602223132672) as Discord.WebSocket.SocketTextChannel;
            var link = channel.GetInvitesAsync().Result;
            // An existing invite is reused; otherwise a new one is made that lasts 3600 seconds
            // and allows one use.
            if (link.Count >= 1)
            {
                await Context.User.SendMessageAsync($"discord.gg/{link.FirstOrDefault().Code}");
            }
            else
            {
                var newlink = channel.CreateInviteAsync(3600, 1);
                await Context.User.SendMessageAsync($"discord.gg/{newlink.Result.Code}");
            }
        }
        [Command("update"), MinPermissions(Duty.Admin)]
        public async Task Update()
        {
            Logger.Debug("Updating");
            using (var webClient = new WebClient())
            {
                var path = Assembly.GetExecutingAssembly().Location;
                var directory = Path.Combine(Environment.CurrentDirectory, "old");
                if (Directory.Exists(directory)) Directory.Delete(directory, true);
                Directory.CreateDirectory(directory);
                // The running file is moved aside first so the download can be written to its
                // path; the old folder is wiped each time, so only the latest previous build is
                // kept.
                File.Move(path, Path.Combine(directory, "Ninja Bot.exe"));
                webClient.DownloadFile("https://updates.example/releases/Ninja%20Bot.exe?raw=true", path);
                await Context.User.SendMessageAsync("Updated");
                Logger.Debug("Update Completed. Program will restart in 3 seconds");
                await Task.Delay(3000);
                // Starts the new build through dotnet with the same path, then ends this process.
                System.Diagnostics.Process.Start("dotnet", new[] { path });
                Environment.Exit(Environment.ExitCode);
            }
        }
    }
}
