// A stand-in for the Discord server: the gateway and the REST calls that Ninja Bot makes through
// Discord.Net 3 (API v10), over the one guild in guild.json. Every answer is computed from that
// guild's state and the request; each thing the bot does is told through Did.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace DiscordStandIn
{
    public class StandIn
    {
        public const string ChannelId = "334884602223132672";
        const int GuildMembers = 1 << 1, GuildPresences = 1 << 8, MessageContent = 1 << 15;

        readonly JsonObject guild;
        readonly JsonObject bot;
        readonly object gate = new object();
        readonly Dictionary<string, JsonObject> messages = new Dictionary<string, JsonObject>();
        readonly Dictionary<string, HashSet<string>> reactions = new Dictionary<string, HashSet<string>>();
        readonly Dictionary<string, string> lastBotReacted = new Dictionary<string, string>();
        readonly Dictionary<string, JsonObject> dmRecipients = new Dictionary<string, JsonObject>();
        readonly Dictionary<string, JsonArray> invites = new Dictionary<string, JsonArray>();
        readonly List<Session> sessions = new List<Session>();
        long counter;
        string host;
        WebApplication app;

        /// <summary>One line for each thing the bot does at the server.</summary>
        public event Action<string> Did;

        public StandIn(string guildFile)
        {
            guild = JsonNode.Parse(File.ReadAllText(guildFile)).AsObject();
            bot = Members.First(m => (bool?)m["bot"] == true);
        }

        public IEnumerable<JsonObject> Members => guild["members"].AsArray().Select(m => m.AsObject());

        public JsonObject Find(string username) =>
            Members.FirstOrDefault(m => string.Equals((string)m["username"], username, StringComparison.OrdinalIgnoreCase))
            ?? throw new ArgumentException($"No member {username}");

        public bool HasRole(string username, string role)
        {
            lock (gate) return Find(username)["roles"].AsArray().Any(r => (string)r == role);
        }

        public async Task StartAsync(int port)
        {
            host = $"127.0.0.1:{port}";
            var builder = WebApplication.CreateBuilder();
            builder.Logging.ClearProviders();
            builder.WebHost.UseUrls("http://" + host);
            app = builder.Build();
            app.UseWebSockets();
            app.Map("/gateway", Gateway);
            // Nothing under this prefix checks the Authorization header or applies rate limits,
            // unlike Discord, which answers 401 to a missing or bad bot token and 429 past a
            // limit.
            const string api = "/api/v10/";
            // The session start limit is fixed at 1000 remaining and never goes down, unlike
            // Discord, which counts each identify against it.
            app.MapGet(api + "gateway/bot", () => Results.Json(new JsonObject
            {
                ["url"] = $"ws://{host}/gateway", ["shards"] = 1,
                ["session_start_limit"] = new JsonObject { ["total"] = 1000, ["remaining"] = 1000, ["reset_after"] = 0, ["max_concurrency"] = 1 }
            }));
            app.MapPost(api + "channels/{channel}/messages", PostMessage);
            app.MapPut(api + "channels/{channel}/messages/{message}/reactions/{emoji}/@me",
                (string channel, string message, string emoji) => React(bot, channel, message, emoji));
            app.MapDelete(api + "channels/{channel}/messages/{message}/reactions/{emoji}/{user}", RemoveReaction);
            // Only nick is read from the body, while Discord also applies roles, mute, deaf and
            // channel moves sent in the same call.
            app.MapMethods(api + "guilds/{g}/members/{user}", new[] { "PATCH" }, ModifyMember);
            // No permission or role hierarchy check is made, unlike Discord, which refuses with
            // 403 when the bot lacks Manage Roles or the role is not below its highest one.
            app.MapPut(api + "guilds/{g}/members/{user}/roles/{role}", (string user, string role) => ChangeRole(user, role, true));
            app.MapDelete(api + "guilds/{g}/members/{user}/roles/{role}", (string user, string role) => ChangeRole(user, role, false));
            app.MapPost(api + "users/@me/channels", CreateDM);
            // Invites stay listed after their max age has passed, unlike Discord, which drops
            // expired invites.
            app.MapGet(api + "channels/{channel}/invites", (string channel) =>
            {
                lock (gate) return Results.Json(Invites(channel).DeepClone());
            });
            app.MapPost(api + "channels/{channel}/invites", CreateInvite);
            app.MapFallback((HttpContext c) =>
            {
                Console.WriteLine($"404 {c.Request.Method} {c.Request.Path}");
                return Results.NotFound();
            });
            await app.StartAsync();
        }

        public Task WaitForShutdownAsync() => app.WaitForShutdownAsync();

        public Task StopAsync() => app.StopAsync();

        /// <summary>Posts text as a member in the channel, or in its DM with the bot; "@username" becomes that member's mention.</summary>
        public Task Say(string username, string text, bool dm = false)
        {
            JsonObject message;
            lock (gate)
            {
                var author = Find(username);
                foreach (var m in Members.OrderByDescending(m => ((string)m["username"]).Length))
                    text = text.Replace("@" + m["username"], $"<@{m["id"]}>");
                message = Message(dm ? DMChannel(author) : ChannelId, author, text, new JsonArray());
            }
            return Dispatch("MESSAGE_CREATE", message);
        }

        /// <summary>Adds a member's reaction to the bot's last message in the channel that the bot reacted on.</summary>
        public Task React(string username, string emoji)
        {
            string message;
            lock (gate) message = lastBotReacted[ChannelId];
            return React(Find(username), ChannelId, message, emoji);
        }

        async Task<IResult> PostMessage(string channel, JsonObject body)
        {
            JsonObject message;
            lock (gate) message = Message(channel, bot, (string)body["content"] ?? "", body["embeds"]?.DeepClone().AsArray() ?? new JsonArray());
            var fields = message["embeds"].AsArray().SelectMany(e => e["fields"]?.AsArray() ?? new JsonArray())
                .Select(f => $" [{f["name"].ToString().Trim()}: {f["value"].ToString().Trim()}]");
            Did?.Invoke($"{Where(channel)} {bot["username"]}: {message["content"]}{string.Concat(fields)}");
            await Dispatch("MESSAGE_CREATE", message);
            return Results.Json(message);
        }

        async Task<IResult> React(JsonObject member, string channel, string message, string emoji)
        {
            lock (gate)
            {
                if (!messages.ContainsKey(message)) return Results.NotFound();
                if (!Reactions(message, emoji).Add((string)member["id"])) return Results.NoContent();
                if (member == bot) lastBotReacted[channel] = message;
            }
            if (member == bot) Did?.Invoke($"{bot["username"]} reacted {emoji} on {message}");
            await Dispatch("MESSAGE_REACTION_ADD", ReactionEvent(member, channel, message, emoji, true));
            return Results.NoContent();
        }

        async Task<IResult> RemoveReaction(string channel, string message, string emoji, string user)
        {
            JsonObject member;
            lock (gate)
            {
                member = user == "@me" ? bot : Members.FirstOrDefault(m => (string)m["id"] == user);
                if (member == null || !Reactions(message, emoji).Remove((string)member["id"])) return Results.NotFound();
            }
            Did?.Invoke($"{bot["username"]} removed {member["username"]}'s reaction {emoji} on {message}");
            await Dispatch("MESSAGE_REACTION_REMOVE", ReactionEvent(member, channel, message, emoji, false));
            return Results.NoContent();
        }

        async Task<IResult> ModifyMember(string user, JsonObject body)
        {
            JsonObject member, update;
            lock (gate)
            {
                member = Members.FirstOrDefault(m => (string)m["id"] == user);
                if (member == null) return Results.NotFound();
                if (body.ContainsKey("nick")) member["nick"] = (string)body["nick"];
                update = Member(member);
            }
            Did?.Invoke($"{member["username"]}'s nickname: {member["nick"]}");
            await Dispatch("GUILD_MEMBER_UPDATE", MemberUpdate(update), GuildMembers);
            return Results.Json(update);
        }

        async Task<IResult> ChangeRole(string user, string roleId, bool add)
        {
            JsonObject update;
            string role;
            lock (gate)
            {
                var member = Members.FirstOrDefault(m => (string)m["id"] == user);
                role = (string)guild["roles"].AsArray().FirstOrDefault(r => (string)r["id"] == roleId)?["name"];
                if (member == null || role == null) return Results.NotFound();
                var roles = member["roles"].AsArray();
                var held = roles.FirstOrDefault(r => (string)r == role);
                if (add && held == null) roles.Add(role);
                if (!add && held != null) roles.Remove(held);
                update = Member(member);
                Did?.Invoke(add ? $"role {role} added to {member["username"]}" : $"role {role} removed from {member["username"]}");
            }
            await Dispatch("GUILD_MEMBER_UPDATE", MemberUpdate(update), GuildMembers);
            return Results.NoContent();
        }

        IResult CreateDM(JsonObject body)
        {
            lock (gate)
            {
                var recipient = Members.FirstOrDefault(m => (string)m["id"] == (string)body["recipient_id"]);
                if (recipient == null) return Results.NotFound();
                return Results.Json(new JsonObject
                {
                    ["id"] = DMChannel(recipient), ["type"] = 1, ["last_message_id"] = null, ["recipients"] = new JsonArray(User(recipient))
                });
            }
        }

        string DMChannel(JsonObject recipient)
        {
            var id = dmRecipients.FirstOrDefault(d => d.Value == recipient).Key ?? NewId();
            dmRecipients[id] = recipient;
            return id;
        }

        IResult CreateInvite(string channel, JsonObject body)
        {
            lock (gate)
            {
                var found = guild["channels"].AsArray().FirstOrDefault(c => (string)c["id"] == channel);
                if (found == null) return Results.NotFound();
                var invite = new JsonObject
                {
                    ["code"] = Convert.ToHexString(RandomNumberGenerator.GetBytes(4)).ToLowerInvariant(),
                    ["guild"] = new JsonObject { ["id"] = guild["id"]?.DeepClone(), ["name"] = guild["name"]?.DeepClone() },
                    ["channel"] = new JsonObject { ["id"] = channel, ["name"] = found["name"]?.DeepClone(), ["type"] = found["type"]?.DeepClone() },
                    ["inviter"] = User(bot), ["uses"] = 0, ["max_uses"] = (int?)body["max_uses"] ?? 0,
                    ["max_age"] = (int?)body["max_age"] ?? 86400, ["temporary"] = (bool?)body["temporary"] ?? false,
                    ["created_at"] = DateTimeOffset.UtcNow.ToString("o")
                };
                Invites(channel).Add(invite);
                Did?.Invoke($"invite {invite["code"]} made for #{found["name"]}, max age {invite["max_age"]} s, max uses {invite["max_uses"]}");
                return Results.Json(invite.DeepClone());
            }
        }

        async Task Gateway(HttpContext context)
        {
            if (!context.WebSockets.IsWebSocketRequest)
            {
                context.Response.StatusCode = 400;
                return;
            }
            var session = new Session(await context.WebSockets.AcceptWebSocketAsync());
            await session.Send(new JsonObject { ["op"] = 10, ["d"] = new JsonObject { ["heartbeat_interval"] = 41250 } });
            try
            {
                for (var text = await session.Receive(); text != null; text = await session.Receive())
                {
                    var frame = JsonNode.Parse(text);
                    var data = frame["d"];
                    // Only opcodes 1, 2 and 3 are handled and any other, resume among them, is
                    // ignored, unlike Discord, which answers a resume and closes the socket with
                    // code 4001 on an unknown opcode.
                    switch ((int)frame["op"])
                    {
                        case 1:
                            await session.Send(new JsonObject { ["op"] = 11 });
                            break;
                        case 2:
                            // The token is never checked and any intents are accepted, unlike
                            // Discord, which closes with 4004 on a bad token and with 4014 when
                            // privileged intents such as members, presences or message content are
                            // not enabled for the app.
                            session.Intents = (int?)data["intents"] ?? 0;
                            TakePresence(data["presence"]);
                            await Identify(session);
                            break;
                        case 3:
                            TakePresence(data);
                            break;
                    }
                }
            }
            catch (WebSocketException) { }
            lock (gate) sessions.Remove(session);
        }

        async Task Identify(Session session)
        {
            JsonObject ready, create;
            await session.Lock.WaitAsync();
            try
            {
                lock (gate)
                {
                    ready = new JsonObject
                    {
                        ["v"] = 10, ["user"] = User(bot), ["session_id"] = NewId(), ["resume_gateway_url"] = $"ws://{host}/gateway",
                        ["guilds"] = new JsonArray(new JsonObject { ["id"] = guild["id"]?.DeepClone(), ["unavailable"] = true }),
                        ["private_channels"] = new JsonArray(), ["relationships"] = new JsonArray(), ["read_state"] = new JsonArray(),
                        ["application"] = new JsonObject { ["id"] = bot["id"]?.DeepClone(), ["flags"] = 0 }
                    };
                    create = GuildCreate(session.Intents);
                    sessions.Add(session);
                }
                await session.SendRaw(Frame("READY", ready, session));
                await session.SendRaw(Frame("GUILD_CREATE", create, session));
            }
            finally { session.Lock.Release(); }
        }

        void TakePresence(JsonNode presence)
        {
            var game = presence?["activities"]?.AsArray().FirstOrDefault()?["name"];
            if (game != null) Did?.Invoke($"{bot["username"]} plays {game}");
        }

        async Task Dispatch(string type, JsonObject data, int intent = 0)
        {
            List<Session> targets;
            lock (gate) targets = sessions.Where(s => intent == 0 || (s.Intents & intent) != 0).ToList();
            foreach (var session in targets)
            {
                var copy = data.DeepClone().AsObject();
                // Content and embeds are blanked for every message when the session lacks the
                // message content intent, unlike Discord, which still sends them for DMs, for
                // messages that mention the bot and for the bot's own messages, and which also
                // blanks attachments and components.
                if (type == "MESSAGE_CREATE" && (session.Intents & MessageContent) == 0)
                {
                    copy["content"] = "";
                    copy["embeds"] = new JsonArray();
                }
                await session.Send(Frame(type, copy, session));
            }
        }

        static JsonObject Frame(string type, JsonObject data, Session session) =>
            new JsonObject { ["op"] = 0, ["t"] = type, ["s"] = Interlocked.Increment(ref session.Sequence), ["d"] = data };

        JsonObject GuildCreate(int intents)
        {
            var create = new JsonObject
            {
                ["id"] = guild["id"]?.DeepClone(), ["name"] = guild["name"]?.DeepClone(), ["owner_id"] = guild["owner_id"]?.DeepClone(),
                ["unavailable"] = false, ["large"] = false, ["member_count"] = Members.Count(),
                ["joined_at"] = "2017-07-01T00:00:00+00:00", ["features"] = new JsonArray(), ["emojis"] = new JsonArray(),
                ["stickers"] = new JsonArray(), ["threads"] = new JsonArray(), ["voice_states"] = new JsonArray(),
                ["guild_scheduled_events"] = new JsonArray(), ["stage_instances"] = new JsonArray(),
                ["roles"] = new JsonArray(guild["roles"].AsArray().Select(r => (JsonNode)r.DeepClone()).ToArray()),
                ["channels"] = new JsonArray(guild["channels"].AsArray().Select(c =>
                {
                    var channel = c.DeepClone().AsObject();
                    channel["guild_id"] = guild["id"]?.DeepClone();
                    channel["permission_overwrites"] = new JsonArray();
                    return (JsonNode)channel;
                }).ToArray()),
                ["members"] = new JsonArray(Members.Where(m => (intents & GuildMembers) != 0 || m == bot).Select(m => (JsonNode)Member(m)).ToArray()),
                ["presences"] = new JsonArray(Members.Where(m => (intents & GuildPresences) != 0 && (string)m["status"] != "offline")
                    .Select(m => (JsonNode)new JsonObject
                    {
                        ["user"] = new JsonObject { ["id"] = m["id"]?.DeepClone() }, ["status"] = m["status"]?.DeepClone(),
                        ["activities"] = new JsonArray(), ["client_status"] = new JsonObject()
                    }).ToArray())
            };
            return create;
        }

        JsonObject Message(string channel, JsonObject author, string content, JsonArray embeds)
        {
            // Only user mentions are read from the content: mention_roles stays empty and
            // mention_everyone stays false even when the text has role or everyone mentions,
            // unlike Discord.
            var mentions = Regex.Matches(content, @"<@!?(\d+)>").Select(m => Members.FirstOrDefault(x => (string)x["id"] == m.Groups[1].Value))
                .Where(m => m != null).Distinct().Select(m => (JsonNode)User(m)).ToArray();
            var message = new JsonObject
            {
                ["id"] = NewId(), ["channel_id"] = channel, ["author"] = User(author), ["content"] = content,
                ["timestamp"] = DateTimeOffset.UtcNow.ToString("o"), ["edited_timestamp"] = null, ["tts"] = false,
                ["mention_everyone"] = false, ["mentions"] = new JsonArray(mentions), ["mention_roles"] = new JsonArray(),
                ["attachments"] = new JsonArray(), ["embeds"] = embeds, ["pinned"] = false, ["type"] = 0
            };
            if (!dmRecipients.ContainsKey(channel))
            {
                message["guild_id"] = guild["id"]?.DeepClone();
                message["member"] = Member(author);
            }
            messages[(string)message["id"]] = message;
            return message;
        }

        JsonObject ReactionEvent(JsonObject member, string channel, string message, string emoji, bool added)
        {
            var reaction = new JsonObject
            {
                ["user_id"] = member["id"]?.DeepClone(), ["channel_id"] = channel, ["message_id"] = message,
                ["emoji"] = new JsonObject { ["id"] = null, ["name"] = emoji }, ["burst"] = false, ["type"] = 0
            };
            if (!dmRecipients.ContainsKey(channel))
            {
                reaction["guild_id"] = guild["id"]?.DeepClone();
                if (added) reaction["member"] = Member(member);
            }
            return reaction;
        }

        JsonObject MemberUpdate(JsonObject member)
        {
            member["guild_id"] = guild["id"]?.DeepClone();
            return member;
        }

        JsonObject User(JsonObject member) => new JsonObject
        {
            ["id"] = member["id"]?.DeepClone(), ["username"] = member["username"]?.DeepClone(), ["discriminator"] = "0",
            ["global_name"] = null, ["avatar"] = null, ["bot"] = (bool?)member["bot"] ?? false
        };

        JsonObject Member(JsonObject member) => new JsonObject
        {
            ["user"] = User(member), ["nick"] = member["nick"]?.DeepClone(),
            ["roles"] = new JsonArray(member["roles"].AsArray()
                .Select(name => guild["roles"].AsArray().First(r => (string)r["name"] == (string)name)["id"].DeepClone()).ToArray()),
            ["joined_at"] = "2017-07-01T00:00:00+00:00", ["deaf"] = false, ["mute"] = false, ["flags"] = 0
        };

        string Where(string channel)
        {
            lock (gate)
                return dmRecipients.TryGetValue(channel, out var recipient) ? $"DM to {recipient["username"]}"
                    : $"#{guild["channels"].AsArray().FirstOrDefault(c => (string)c["id"] == channel)?["name"] ?? channel}";
        }

        HashSet<string> Reactions(string message, string emoji)
        {
            var key = message + " " + emoji;
            if (!reactions.TryGetValue(key, out var users)) reactions[key] = users = new HashSet<string>();
            return users;
        }

        JsonArray Invites(string channel)
        {
            if (!invites.TryGetValue(channel, out var list)) invites[channel] = list = new JsonArray();
            return list;
        }

        /// <summary>
        /// The low 22 bits hold one running counter, unlike Discord snowflakes, which split them
        /// into worker, process and a 12-bit increment.
        /// </summary>
        string NewId() =>
            (((DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() - 1420070400000L) << 22) + Interlocked.Increment(ref counter)).ToString();

        class Session
        {
            public readonly WebSocket Socket;
            public readonly SemaphoreSlim Lock = new SemaphoreSlim(1);
            public int Intents;
            public long Sequence;

            public Session(WebSocket socket) => Socket = socket;

            public async Task Send(JsonObject frame)
            {
                await Lock.WaitAsync();
                try { await SendRaw(frame); }
                catch (WebSocketException) { }
                finally { Lock.Release(); }
            }

            public Task SendRaw(JsonObject frame) =>
                Socket.SendAsync(Encoding.UTF8.GetBytes(frame.ToJsonString()), WebSocketMessageType.Text, true, CancellationToken.None);

            public async Task<string> Receive()
            {
                var buffer = new byte[8192];
                using var text = new MemoryStream();
                WebSocketReceiveResult result;
                do
                {
                    result = await Socket.ReceiveAsync(buffer, CancellationToken.None);
                    if (result.MessageType == WebSocketMessageType.Close) return null;
                    text.Write(buffer, 0, result.Count);
                } while (!result.EndOfMessage);
                return Encoding.UTF8.GetString(text.ToArray());
            }
        }
    }
}
