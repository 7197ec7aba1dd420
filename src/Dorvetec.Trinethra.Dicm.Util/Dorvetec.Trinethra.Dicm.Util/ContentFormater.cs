/*
 * String helpers for display text: one joins parts, one shortens long text.
 */
using System.Linq;

namespace Dorvetec.Trinethra.Dicm.Util
{
    public class ContentFormater
    {
        /// <summary>
        /// Joins the non-empty values with a space; null when none is left.
        /// </summary>
        public static string CreateCsv(params string[] args)
        {
            if (args == null)
            {
                return null;
            }

            // Example: ("Main St", null, "", "Apt 4") gives "Main St Apt 4"; all empty parts give
            // null.
            string value = string.Join(" ", args.Where(val => !string.IsNullOrEmpty(val)));
            return !string.IsNullOrEmpty(value) ? value : null;
        }

        public static string AppendElipses(string text, int length)
        {
            if (!string.IsNullOrEmpty(text) && text.Length >= length)
            {
                // Text of exactly length characters is cut as well: with length 10, a 10- or
                // 12-character text keeps its first 7 characters plus ..., 10 in all.
                return text.Substring(0, length - 3) + "...";
            }

            return text;
        }
    }
}
