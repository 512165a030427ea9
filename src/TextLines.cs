using System;

namespace GaltaVik
{
    /// <summary>
    /// Word wrap for the dialog, prompt and message windows.
    /// </summary>
    public static class TextLines
    {
        /// <summary>
        /// Fills lines with the words from nextWord on, each line as long as fits allows,
        /// and returns the index of the first word that did not fit (the next page).
        /// </summary>
        public static int Fill(string[] words, int nextWord, string[] lines, Func<string, bool> fits)
        {
            for (int i = 0; i < lines.Length; i++)
            {
                lines[i] = string.Empty;
                // A line always takes at least one word, even if fits rejects it. This lets an
                // overlong word have a line of its own and keeps the loop moving. Lines left over
                // after the last word stay empty.
                while (nextWord < words.Length && (lines[i].Length == 0 || fits(lines[i] + " " + words[nextWord])))
                    lines[i] += (lines[i].Length == 0 ? "" : " ") + words[nextWord++];
            }
            // Equals words.Length once every word has been placed.
            return nextWord;
        }
    }
}
