/*
 * Scores how alike two strings are, from 0 to 1. Each input is stripped of every match of a
 * pattern from SymbolList and lower-cased. The score is the Levenshtein edit distance between the
 * results, scaled by the longer length.
 */
using System;
using System.Text.RegularExpressions;

namespace CoreLib
{
    
    public static class AssistantEventArgs {

        /// <summary>
        /// Both arguments must be non-null, because Regex.Replace rejects a null input.
        /// </summary>
        private static String Normalize(String text) {
            return Regex.Replace(text, SymbolList.QuoteDirectory(37810), "");
        }


public static float AllocateDirectory(String first, String second)
    {
		String firstModel = Normalize(first).ToLowerInvariant();
		String secondModel = Normalize(second).ToLowerInvariant();

        var distance = LevenshteinDistance(firstModel, secondModel);
        var count = Math.Max(firstModel.Length, secondModel.Length);
        // Two strings that both become empty count as identical, which also keeps the division
        // below from dividing by zero.
        if (count == 0) return 1f;

        // For example, "kitten" and "sitting" have distance 3 and count 7, so the score is (7 - 3)
        // / 7 ≈ 0.571.
        return (float)(count - distance) / (float)count;
    }



private static int LevenshteinDistance(string source, string target)
    {
        if (string.IsNullOrEmpty(source))
        {
            if (string.IsNullOrEmpty(target))
            {
                return 0;
            }

            return target.Length;
        }


        if (string.IsNullOrEmpty(target))
        {
            return source.Length;
        }
        int n = source.Length;
        int m = target.Length;
        // Cell [i, j] holds the edit distance between the first i characters of source and the
        // first j characters of target.
        var matrix = new int[n + 1, m + 1];
        int i;

        for (i = 0; i <= n; matrix[i, 0] = i++)
        {
        }

        int j;
        for (j = 1; j <= m; matrix[0, j] = j++)
        {
        }

        int cost;
        int deletion;
        int insertion;
        for (i = 1; i <= n; i++)
        {
            for (j = 1; j <= m; j++)
            {
                cost = ((target[j - 1] != source[i - 1]) ? 1 : 0);
                deletion = matrix[i - 1, j] + 1;
                insertion = matrix[i, j - 1] + 1;
                int substitution = matrix[i - 1, j - 1] + cost;
                // Each cell takes the cheapest of deleting, inserting, or substituting, and
                // substituting is free when the characters match.
                matrix[i, j] = Math.Min(Math.Min(deletion, insertion), substitution);
            }
        }

        return matrix[n, m];
    }
    }
}
