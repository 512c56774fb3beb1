/*
 * Lists the kinds of log entry: a command-action kind and four severity levels.
 */
namespace Ninja_Bot.Common
{
    public enum LogLevel
    {
        ActionCommand,
        Debug,
        Error,
        Info,
        Warn
    }
}
