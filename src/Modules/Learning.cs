/*
 * Declares an empty internal class that defines no members or commands.
 */
namespace Ninja_Bot.Modules
{
    class Learning
    {
    }
}
