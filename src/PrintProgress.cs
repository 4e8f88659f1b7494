/*
 * Prints the front and back of the cards of several card sets, four or six cards to a page, and
 * moves a progress bar along as each page is laid out. PrintCardSets gathers the cards first. A
 * print button then starts a PrintDocument. Its PrintPage handler fills one Print4 or Print6 page
 * per call and advances the shared _Printed counter. The dialog closes when EndPrint fires.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Printing;

namespace ArtHistoryFlashcards
{
	public partial class PrintProgress : ChildWindow
	{
		List<Card> _Cards = new List<Card>();
		int _CardsPerPage;
		int _Printed;

		public PrintProgress()
		{
			InitializeComponent();
		}

		public void
		PrintCardSets(List<CardSet> cardSets)
		{
			// Cards are appended to the existing list, so calling this twice prints the first sets
			// twice.
			foreach (CardSet cardSet in cardSets)
			{
				_Cards.AddRange(cardSet.Cards);
			}
		}

		void
		BtnPrint_Click(object sender, RoutedEventArgs e)
		{
			// Any sender other than BtnPrint6 gives four cards per page.
			_CardsPerPage = sender == BtnPrint6 ? 6 : 4;
			_Printed = 0;
			ProgressBar.Maximum = _Cards.Count;
			PrintDocument printDocument = new PrintDocument();
			printDocument.PrintPage += printDocument_PrintPage;
			printDocument.EndPrint += (s, args) => DialogResult = true;
			printDocument.Print("Art History Flashcards");
		}

		void
		printDocument_PrintPage(object sender, PrintPageEventArgs e)
		{
			Page page = 6 == _CardsPerPage ? (Page)new Print6() : new Print4();
			// Slot numbers start at 1 to match the names card1front and card1back. The last page
			// stops early and leaves its remaining slots empty: for example, 10 cards at 4 per
			// page print as 4, 4 and 2.
			for (int i = 1; i <= _CardsPerPage && _Printed < _Cards.Count; i++, _Printed++)
			{
				((ContentControl)page.FindName("card" + i + "front")).Content = Storage.LoadCardFace(_Cards[_Printed].storage, true);
				((ContentControl)page.FindName("card" + i + "back")).Content = Storage.LoadCardFace(_Cards[_Printed].storage, false);
			}
			ProgressBar.Value = _Printed;
			e.PageVisual = page;
			// The print system keeps calling the handler while this is true; _Printed carries on
			// across calls.
			e.HasMorePages = _Printed < _Cards.Count;
		}
	}
}
