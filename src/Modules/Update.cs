/*
 * Implements an "update" command that swaps the running executable for a downloaded copy at the
 * same path, starts that copy, and ends the current process.
 */
using Discord.Commands;
using Ninja_Bot.Common;
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;

namespace Ninja_Bot.Modules
{
    public class Update : ModuleBase<SocketCommandContext>
    {

        [Command("update")]
        public async static Task Updated()
        {
            using (WebClient webClient = new WebClient())
            {
                Logger.Info("Updating");
                string exec_path = Assembly.GetExecutingAssembly().Location;
                // Frees the original path for the download; overwrite is true so an "\old" file
                // left by an earlier run is replaced.
                File.Move(exec_path, "\\old", true);
                webClient.DownloadFile("https://updates.example/releases/Ninja%20Bot.exe?raw=true", exec_path);
                await Task.Delay(2000);
                Process.Start(exec_path);
                Environment.Exit(0);
            }
        }
    }
    }
