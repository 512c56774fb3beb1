/*
 * Holds an empty AboutMe class and UserInfo, a plain record of a user's Id, name, gender and
 * description.
 */
using Discord;
using Discord.Commands;
using Ninja_Bot.Common;

namespace Ninja_Bot.Modules
{
    public sealed class AboutMe
    {
        
    }

    class UserInfo
    {
        public ulong ID;
        public string Name;
        public Gender Gioitinh;
        public string Describe;

        public UserInfo(ulong id)
        {
            ID = id;
        }
    }
}
