/*
 * Tests a trivia question answered by reactions. The posted question is matched against
 * FunQuery.Questions, and its answer lines are parsed into answer-text-to-letter pairs. The bot's
 * own reactions are read to get the message id. Members then react: a wrong answer is consoled and
 * its reaction removed, the first right answer is congratulated, and later reactions draw no
 * output.
 */
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Ninja_Bot;
using Ninja_Bot.Modules;
using Xunit;
using static NinjaBot.Tests.BotFixture;

namespace NinjaBot.Tests
{
    [Collection("bot")]
    public class TriviaTests
    {
        readonly BotFixture F;

        public TriviaTests(BotFixture f)
        {
            F = f;
            f.Drain();
        }

        [Fact]
        public async Task QuestionIsAnsweredByReaction()
        {
            await F.Server.Say("Hinata", "!q");
            var posted = await F.Next();
            // Single fails if no question, or more than one, has a description that appears in the
            // post.
            var question = FunQuery.Questions.Single(q => posted.Contains($": {q.Decription}]"));
            // Each answer line of the form "C - text" is mapped from its text to its letter, so
            // the shuffled position of every answer is known.
            var labels = Regex.Matches(posted, @"^([A-E]) - (.*)$", RegexOptions.Multiline).ToDictionary(m => m.Groups[2].Value, m => m.Groups[1].Value);
            Assert.Equal(question.Answers.Count, labels.Count);
            var message = "";
            // The bot reacts once per answer, in order A, B and so on; the last of those lines
            // ends with the message id.
            for (int i = 1; i <= labels.Count; i++)
                Assert.StartsWith($"NinjaBot reacted {i.NumberToText(true)} on ", message = await F.Next());
            // Picks the first right or wrong answer and converts its letter to a reaction; for
            // example, letter C gives 'C' - 'A' + 1 = 3, the third emoji.
            string Reaction(bool right) => (labels[question.Answers.First(a => a.IsTrue == right).Decription][0] - 'A' + 1).NumberToText(true);
            string wrong = Reaction(false), id = message.Split(' ').Last();

            await F.Server.React("Sakura", wrong);
            Assert.Equal(Bot + "Chúc Sakura may mắn lần sau!", await F.Next());
            Assert.Equal($"NinjaBot removed Sakura's reaction {wrong} on {id}", await F.Next());
            // The right answer gets the congratulation, and that reaction is not removed.
            await F.Server.React("Sasuke", Reaction(true));
            Assert.Equal(Bot + "Chúc mừng Sasuke đã trả lời đúng và nhanh nhất", await F.Next());
            await F.Server.React("Gaara", wrong);
            // Once the question is won, even a wrong reaction gets no reply and no removal.
            await F.Quiet();
        }
    }
}
