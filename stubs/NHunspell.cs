// Stand-in for NHunspell, which no registry here serves (its engine is a Windows DLL): the
// spell check that Postprocessing calls, handed on to WeCantSpell.Hunspell.
using WeCantSpell.Hunspell;

namespace NHunspell
{
	public class Hunspell
	{
		private readonly WordList wordList;

		public Hunspell(string affFile, string dicFile)
		{
			wordList = WordList.CreateFromFiles(dicFile, affFile);
		}

		public bool Spell(string word)
		{
			return wordList.Check(word);
		}
	}
}
