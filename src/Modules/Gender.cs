/*
 * Declares two gender values, Male and FeMale.
 */
namespace Ninja_Bot.Modules
{
    public enum Gender
    {
        Male,
        FeMale
    }
}
