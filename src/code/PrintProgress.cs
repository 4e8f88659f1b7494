using System.Collections.Generic;
using System.Windows.Controls;

namespace ArtHistoryFlashcards
{
	public class PrintProgress : ChildWindow
	{
		public void
		PrintCardSets(List<CardSet> cardSets)
		{
		}
	}
}
