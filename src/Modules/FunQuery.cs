/*
 * Runs a multiple-choice quiz command over a static pool of questions, each built with several
 * answers of which exactly one is passed true. The quest command draws a question and bumps the
 * shared QuestionHandler.CountQ counter to number it. It shuffles the answers into a fresh
 * Question and posts them as a numbered list inside a code block. It then adds one numbered emoji
 * reaction per answer and stores the shuffled copy in QuestionHandler.CurrentAnswer under the
 * posted message's id, so a lookup by that id finds the answers in the same order as their
 * reaction numbers.
 */
using Discord;
using Discord.Commands;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace Ninja_Bot.Modules
{
    public class FunQuery : ModuleBase<SocketCommandContext>
    {
        /// <summary>
        /// Shared by every call because it is static, and only read here. Most entries have four
        /// answers but the one about who first acknowledged Naruto has five, so nothing may assume
        /// a fixed count; the reaction loop below follows Answers.Count instead. Each entry passes
        /// true to exactly one Answer.
        /// </summary>
        public static List<Question> Questions = new List<Question>()
        {
            new Question("Ai là người đã cướp nụ hôn đầu của Naruto", new Answer[] {
                new Answer("Hyuga Hinata", false),
                new Answer("Uchiha Sasuke", true),
                new Answer("Haruno Sakura", false),
                new Answer("Yamanaka Ino", false),
            }),
            new Question("Naruto đã trả lời bao nhiêu câu hỏi trong kì thi Chunnin", new Answer[] {
                new Answer("10", false),
                new Answer("1", true),
                new Answer("0", false),
                new Answer("5", false),
            }),
            new Question("Ai là người đã cướp nụ hôn đầu của Sakura", new Answer[] {
                new Answer("Uzumaki Naruto", true),
                new Answer("Lee", false),
                new Answer("Kurama", false),
                new Answer("Hyuga Neji", false),
            }),
            new Question("Ai là ng tao ra tuyệt kỹ Rasengan", new Answer[] {
                new Answer("Namikaze Minato", false),
                new Answer("Otsutsuki Ashura", false),
                new Answer("Uzumaki Naruto", false),
                new Answer("Kishimoto", true),
            }),
            new Question("Ai là mối tình đầu của Naruto", new Answer[] {
                new Answer("Haruno Sakura", false),
                new Answer("Uchiha Sasuke", true),
                new Answer("Nara Shikamaru", false),
                new Answer("Hyuga Hinata", false),
            }),
            new Question("Ai là người đầu tiên công nhận Naruto", new Answer[] {
                new Answer("Iruka", false),
                new Answer("Ichiraku", true),
                new Answer("Hyuga Hinata", false),
                new Answer("Sarutobi Hiruzen", false),
                new Answer("Hatake Kakashi", false),
            }),
            new Question("Naruto đã hôn bao nhiêu người", new Answer[] {
                new Answer("3", false),
                new Answer("4", true),
                new Answer("2", false),
                new Answer("5", false),
            }),
            new Question("Konohamaru đang để ý ai", new Answer[] {
                new Answer("106", false),
                new Answer("Hyuga Hanabi", true),
                new Answer("Moegi", false),
                new Answer("Uzumaki Himawari", false),
            }),
            new Question("Tuyệt chiêu thể thuật mạnh nhất làng lá là gì", new Answer[] {
                new Answer("Sennin Goroshi", true),
                new Answer("Bát môn độn giáp", false),
                new Answer("Nhu quyền", false),
                new Answer("Quyền thuật cóc", false),
            }),
            new Question("Ai là người đầu tiên dính thông não chi thuật của Naruto", new Answer[] {
                new Answer("Zabuza", false),
                new Answer("Inari", true),
                new Answer("Gaara", false),
                new Answer("Sasuke", false),
            }),
            new Question("Ai được mệnh danh là \"vô ảnh nhân\"", new Answer[] {
                new Answer("Uchiha Shisui", true),
                new Answer("Senju Tobirama", false),
                new Answer("Namikaze Minato", false),
                new Answer("Raikage đệ tứ", false),
            }),
            new Question("Boruto có mấy hệ chakra", new Answer[] {
                new Answer("1", false),
                new Answer("2", true),
                new Answer("3", false),
                new Answer("4", false),
            }),
            new Question("Chồng mẹ thỏ tên gì", new Answer[] {
                new Answer("Tenji", true),
                new Answer("Kazuha", false),
                new Answer("Aino", false),
                new Answer("Kirito", false),
            }),
            new Question("Tác dụng của Ngạ Quỷ Đạo là gì", new Answer[] {
                new Answer("Hồi sinh người chết", false),
                new Answer("Hút chakra", true),
                new Answer("Đọc thông tin", false),
                new Answer("Triệu hồi thuật", false),
            }),
            new Question("Cổng thứ 5 của bát môn tên là gì", new Answer[] {
                new Answer("Thương môn", false),
                new Answer("Đỗ môn", true),
                new Answer("Sinh môn", false),
                new Answer("Hưu môn", false),
            }),
            new Question("Cổng thứ 9 trong truyền thuyết có tác dụng mạnh hơn Tử môn là gì", new Answer[] {
                new Answer("Khai môn", false),
                new Answer("Hậu môn", true),
                new Answer("Kinh môn", false),
                new Answer("Cảnh môn", false),
            }),
            new Question("Naruto đã dùng nhẫn thuật gì để chiến thắng Kiba trong kì thi chunnin", new Answer[] {
                new Answer("Hậu môn chi thuật", false),
                new Answer("Phân thân chi thuật", false),
                new Answer("Naruto Rendan", true),
                new Answer("Oiroke no jutsu", false),
            }),
            new Question("Nhẫn thuật đã làm mẹ thỏ sướng tê người là gì", new Answer[] {
                new Answer("Harem no jutsu", false),
                new Answer("Oiroke no jutsu", false),
                new Answer("Gyaku Harem no Jutsu", true),
                new Answer("Chidori", false),
            }),
            new Question("Itachi thích ăn gì nhất", new Answer[] {
                new Answer("Dango", true),
                new Answer("Ramen", false),
                new Answer("Hamburger", false),
                new Answer("Daifuku", false),
            }),
            new Question("Con mắt của Boruto tên là gì", new Answer[] {
                new Answer("Sharingan", false),
                new Answer("Byakugan", false),
                new Answer("Tenseigan", false),
                new Answer("Jougan", true),
            }),
            new Question("Vòng 1 của hokage đệ ngũ là bao nhiêu", new Answer[] {
                new Answer("117", false),
                new Answer("90", false),
                new Answer("106", true),
                new Answer("109", false),
            }),
            new Question("Món mà Boruto thích nhất là món gì", new Answer[] {
                new Answer("Ramen", false),
                new Answer("Dango", false),
                new Answer("Hamburger", false),
                new Answer("Hamburger siêu cay", true),
            }),
            new Question("Ai là người đã giết Kakuzu", new Answer[] {
                new Answer("Naruto", false),
                new Answer("Kakashi", true),
                new Answer("Yamato", false),
                new Answer("Hidan", false),
            }),
            new Question("Gai đã gặp Kisame mấy lần", new Answer[] {
                new Answer("1", false),
                new Answer("2", false),
                new Answer("3", true),
                new Answer("4", false),
            }),
            new Question("Sở trường của Naruto là gì", new Answer[] {
                new Answer("Phân thân", true),
                new Answer("Hiền nhân thuật", false),
                new Answer("Rasengan", false),
                new Answer("Oiroke no jutsu", false),
            }),
            new Question("Sở trường của Rock Lee là gì", new Answer[] {
                new Answer("Thả thính", false),
                new Answer("Thể thuật", true),
                new Answer("Ảo thuật", false),
                new Answer("Nhẫn thuật", false),
            }),
            new Question("Chiêu thức mới của Kakashi là gì", new Answer[] {
                new Answer("Raiton Shiden", true),
                new Answer("Chidori", false),
                new Answer("Raikiri", false),
                new Answer("Raiju Tsuiga", false),
            }),
            new Question("Vì sao Hatake Sakumo chết", new Answer[] {
                new Answer("Tự sát", true),
                new Answer("Bệnh", false),
                new Answer("Già", false),
                new Answer("Bị giết", false),
            })
        };

        /// <summary>
        /// Triggered by quest, q or question. The order of steps matters: the text must be complete
        /// before sending, reactions need the sent message, and registration comes last, once the
        /// message id exists.
        /// </summary>
        [Command("quest"), Alias("q", "question")]
        public async Task Question()
        {
            // When commands are switched off globally the call ends silently, with no counter
            // increment, no message and no registration.
            if (CommandHandler.IsDisabled)
                return;
            // The picked entry is only read from here on; the copy built below carries the answers
            // that are displayed and stored.
            Question quest = Questions.PickRandom();
            // The counter is a static member of QuestionHandler, so numbering is shared by every
            // channel and guild the bot serves, and it rises before sending even if the send later
            // fails: the first call shows 1, the next shows 2, whoever asks.
            QuestionHandler.CountQ++;
            StringBuilder text = new StringBuilder();
            // This bracketed header becomes the first line inside the ini code block sent below.
            text.Append($"[Câu số {QuestionHandler.CountQ}: {quest.Decription}]\n");
            // ToList fixes a single shuffled order; both the printed numbers and the stored copy
            // are taken from this list, so they cannot disagree.
            List<Answer> shuffled = quest.Answers.Shuffle().ToList();
            // Built from the description alone and filled below in shuffled order, so answer n in
            // the message is element n-1 of shuffledQ.Answers.
            Question shuffledQ = new Question(quest.Decription);
            foreach (Answer ans in shuffled)
            {
                shuffledQ.Answers.Add(ans);
                // The label is the 1-based position passed to NumberToText with false, while the
                // reaction loop uses the same helper with true; for the third answer IndexOf gives
                // 2 and the label is built from 3.
                text.Append($"{(shuffled.IndexOf(ans) + 1).NumberToText(false)} - {ans.Decription}\n");
            }
            // Awaited because the returned message is needed both for the reactions and for the id
            // stored below.
            IUserMessage msg = await ReplyAsync($"Đây là câu hỏi của bạn ```ini\n{text}```");
            // One reaction per answer, numbered 1 to Count and added one at a time in order; with
            // five answers the loop runs for i = 1 through 5.
            for (int i = 1; i <= shuffledQ.Answers.Count; i++)
            {
                await msg.AddReactionAsync(new Emoji(i.NumberToText(true)));
            }
            // Registered only after every reaction has been added, so if sending or a reaction
            // throws, no entry is stored. The key is the Discord message id, which is distinct for
            // each message.
            QuestionHandler.CurrentAnswer.Add(msg.Id, shuffledQ);
        }
    }
}
