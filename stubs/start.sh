#!/usr/bin/env bash
# Starts the Discord stand-in (stubs/DiscordStandIn) at 127.0.0.1:${1:-5050} with its console for
# typing as members, and Ninja Bot's build output pointed at it; the bot stops with the stand-in.
set -e
cd "$(dirname "$0")/.."
port=${1:-5050}
dotnet build NinjaBot.slnx -nologo -v q
(cd src/bin/Debug/net10.0 && DISCORD_API_URL=http://127.0.0.1:$port/api/v10/ exec dotnet "Ninja Bot.dll") &
trap 'kill $!' EXIT
dotnet stubs/DiscordStandIn/bin/Debug/net10.0/DiscordStandIn.dll "$port"
