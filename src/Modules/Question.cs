/*
 * Models a quiz question as its text plus an ordered answer list, each answer flagged correct or
 * not (not correct by default); the list order is what numbered reactions index into.
 */
using System.Collections.Generic;
using System.Linq;

namespace Ninja_Bot.Modules
{
    public class Question
    {
        public string Decription;
        public List<Answer> Answers;
        public Question(string quest, params Answer[] answers)
        {
            Decription = quest;
            Answers = answers.ToList();
        }
    }
    public class Answer
    {
        public bool IsTrue;
        public string Decription;
        public Answer(string decription, bool truean = false)
        {
            IsTrue = truean;
            Decription = decription;
        }
    }
}
