/*
 * Grades reactions on quiz messages: a reaction by a non-bot guild user on a message whose id is a
 * key in the shared static CurrentAnswer map is turned into an answer position. A correct pick
 * announces the winner and drops the question, so later reactions on that message are ignored; a
 * wrong pick is announced and that user's reaction is removed.
 */
using Discord.WebSocket;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Ninja_Bot.Modules
{
    public class QuestionHandler
    {
        public static Dictionary<ulong, Question> CurrentAnswer = new Dictionary<ulong, Question>();
        public static int CountQ { get; set; }
        public static async Task Client_ReactionAdded(Discord.Cacheable<Discord.IUserMessage, ulong> arg1, Discord.Cacheable<Discord.IMessageChannel, ulong> arg2, SocketReaction arg3)
        {
            if (arg3.User.GetValueOrDefault() is Discord.IGuildUser user && user != null && !user.IsBot)
                if (CurrentAnswer.ContainsKey(arg1.Id))
                    if (arg3.Emote.Name.TextToNumber() != 0 && arg3.Emote.Name.TextToNumber() <= CurrentAnswer[arg1.Id].Answers.Count)
                    {
                        var result = arg3.Emote.Name.TextToNumber() - 1;
                        if (CurrentAnswer[arg1.Id].Answers[result].IsTrue)
                        {
                            await arg3.Channel.SendMessageAsync($"Chúc mừng {user.NotNullName()} đã trả lời đúng và nhanh nhất");
                            CurrentAnswer.Remove(arg3.MessageId);
                        }
                        else
                        {
                            await arg3.Channel.SendMessageAsync($"Chúc {user.NotNullName()} may mắn lần sau!");
                            await (await arg1.GetOrDownloadAsync()).RemoveReactionAsync(arg3.Emote, user);
                        }
                    }
        }
    }
}
