/*
 * What makes a wielder worthy of a legendary's powers: the world key that has to be set, such as a
 * boss's defeat.
 */
namespace CysaRa.Content
{
    internal sealed class WorthRule
    {
        internal string Key = "";
    }
}
