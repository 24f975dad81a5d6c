/*
 * Adds an ordinal check of whether a string holds another string at a given index, e.g.
 * "abcdef".EqualsAt("cd", 2) is true, while index 5 gives false since 5+2 exceeds 6.
 */
namespace Splatform
{
    public static class ExtentionMethods
    {
        public static bool EqualsAt(this string original, string substring, int index)
        {
            // perform all of the checks
            if (index + substring.Length > original.Length)
            {
                return false;
            }

            // compare each key character
            for (int i = 0; i < substring.Length; i++)
            {
                if (original[index + i] != substring[i])
                {
                    return false;
                }
            }

            return true;
        }
    }
}
