// Stand-in for the MinimumEditDistance library, which no registry here serves: the Levenshtein
// edit distance that Postprocessing calls, with insertion and deletion costing 1 and a
// substitution costing the given cost.
using System;

namespace MinimumEditDistance
{
	public static class Levenshtein
	{
		public static int CalculateDistance(string first, string second, int cost)
		{
			int[] previous = new int[second.Length + 1];
			int[] current = new int[second.Length + 1];
			for (int j = 0; j <= second.Length; j++) previous[j] = j;

			for (int i = 1; i <= first.Length; i++)
			{
				current[0] = i;
				for (int j = 1; j <= second.Length; j++)
				{
					int substitution = previous[j - 1] + (first[i - 1] == second[j - 1] ? 0 : cost);
					current[j] = Math.Min(substitution, Math.Min(previous[j], current[j - 1]) + 1);
				}
				int[] swap = previous;
				previous = current;
				current = swap;
			}

			return previous[second.Length];
		}
	}
}
