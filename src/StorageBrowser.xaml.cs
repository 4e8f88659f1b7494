/*
 * Backs a tree view that lists card groups and their card sets loaded from storage, and turns
 * toolbar clicks into create, rename, delete, save, backup, restore, import, export, print and
 * play actions. Load fills the private _CardGroups collection from Storage.Load and binds it to
 * the tree, and Unload clears both. Most members read that collection, so they expect Load to have
 * run first. Selection changes go out to listeners through SelectedCardSetChanged. Import turns a
 * text file into card XML elements under the selected card set's storage element, saves, and then
 * closes the main window.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Xml.Linq;

using Telerik.Windows.Controls;

namespace ArtHistoryFlashcards
{
	public partial class StorageBrowser : UserControl
	{
		/// <summary>
		/// Raised by RaiseSelectedCardSetChanged with the card set to show, or with null when a
		/// group is clicked or the browser unloads.
		/// </summary>
		public event EventHandler<SelectedCardSetChangedEventArgs> SelectedCardSetChanged;

		public StorageBrowser()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Resets IsDirty on each loaded group; before Load, or after Unload, _CardGroups is null
		/// and the foreach throws.
		/// </summary>
		public void
		ClearDirtyCardGroups()
		{
			foreach (CardGroup cardGroup in _CardGroups)
			{
				cardGroup.IsDirty = false;
			}
		}
		/// <summary>
		/// Set and bound as the tree's ItemsSource by Load and set to null by Unload; its change
		/// notifications let adds and removes show up in the tree.
		/// </summary>
		ObservableCollection<CardGroup> _CardGroups;
		/// <summary>
		/// Builds a new list on each read, so adding to or removing from the returned list does not
		/// change the tree.
		/// </summary>
		public List<CardGroup> CardGroups
		{
			get
			{
				List<CardGroup>
				cardGroups = new List<CardGroup>();
				foreach (CardGroup cardGroup in _CardGroups)
				{
					cardGroups.Add(cardGroup);
				}
				return cardGroups;
			}
		}

		/// <summary>
		/// Leaves Delete alone while the selected node is an EditingBase in edit mode, so the key
		/// edits the name text instead of removing the node.
		/// </summary>
		void
		TreeViewStorage_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == System.Windows.Input.Key.Delete)
			{
				EditingBase editingBase = TreeViewStorage.SelectedItem as EditingBase;
				if (editingBase == null || !editingBase.IsEditing)
				{
					RemoveSelectedItem();
				}
			}
		}

		/// <summary>
		/// Reads the IsSelected flags rather than the tree's single SelectedItem, in tree order
		/// with each group before its own sets; a group and one of its sets can both be in the
		/// list.
		/// </summary>
		IList
		GetSelectedItems
		{
			get
			{
				List<EditingBase> selectedItems = new List<EditingBase>();
				foreach (CardGroup cardGroup in _CardGroups)
				{
					if (cardGroup.IsSelected)
					{
						selectedItems.Add(cardGroup);
					}
					foreach (CardSet cardSet in cardGroup.CardSets)
					{
						if (cardSet.IsSelected)
						{
							selectedItems.Add(cardSet);
						}
					}
				}
				return selectedItems;
			}
		}

		/// <summary>
		/// Asks once, then walks the list forward: with c = 3 the indexes are 3-3=0, then 1, then
		/// 2. Groups leave _CardGroups, get OnRemove and mark Storage dirty; sets are removed
		/// through their own group. Focus and a change event with the tree's current selection
		/// follow even when the user cancels.
		/// </summary>
		void
		RemoveSelectedItem()
		{
			IList selectedItems = GetSelectedItems;
			var c = selectedItems.Count;
			if (c > 0)
			{
				if (MessageBox.Show("Delete the selected card groups and card sets?", "Confirm", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
				{
					while (c > 0)
					{
						object selectedItem = selectedItems[selectedItems.Count - c];
						var cardGroup = selectedItem as CardGroup;
						if (cardGroup != null)
						{
							_CardGroups.Remove(cardGroup);
							cardGroup.OnRemove();
							Storage.IsDirty = true;
						}
						else
						{
							var cardSet = selectedItem as CardSet;
							if (cardSet != null)
							{
								cardSet.CardGroup.RemoveCardSet(cardSet);
							}
						}
						--c;
					}
				}
				TreeViewStorage.Focus();
				RaiseSelectedCardSetChanged(TreeViewStorage.SelectedItem as CardSet, true);
			}
		}

		/// <summary>
		/// Selecting the new group right after adding it makes the tree highlight the new node.
		/// </summary>
		void
		NewCardGroup()
		{
			var cardGroup = Storage.CreateCardGroup("New Card Group");
			_CardGroups.Add(cardGroup);
			TreeViewStorage.SelectedItem = cardGroup;
		}

		/// <summary>
		/// Does nothing when neither a group nor a set is selected; the new set is selected as the
		/// last entry of its group's CardSets.
		/// </summary>
		void
		NewCardSet()
		{
			CardGroup cardGroup = SelectedCardGroup;
			if (null != cardGroup)
			{
				CardSet cardSet = cardGroup.AddCardSet();
				cardSet.Name = "New Set";
				TreeViewStorage.SelectedItem = cardGroup.CardSets.Last();
			}
		}

		/// <summary>
		/// A selected set stands for its parent group, so "New Card Set" works with either kind of
		/// node selected.
		/// </summary>
		CardGroup
		SelectedCardGroup
		{
			get
			{
				CardGroup cardGroup = TreeViewStorage.SelectedItem as CardGroup;
				if (cardGroup != null)
				{
					return cardGroup;
				}
				CardSet cardSet = TreeViewStorage.SelectedItem as CardSet;
				if (cardSet != null)
				{
					return cardSet.CardGroup;
				}
				return null;
			}
		}

		private void
		TreeViewStorage_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
		{
		}

		/// <summary>
		/// Copies the delegate to a local before the null check, so a handler removed in between
		/// cannot cause a call on null.
		/// </summary>
		public void
		RaiseSelectedCardSetChanged(CardSet cardSet, bool selectFirstCard)
		{
			EventHandler<SelectedCardSetChangedEventArgs> handler = SelectedCardSetChanged;
			if (handler != null)
			{
				handler(this, new SelectedCardSetChangedEventArgs { CardSet = cardSet, SelectFirstCard = selectFirstCard });
			}
		}

		/// <summary>
		/// The clicked element's DataContext is the CardSet its template is bound to.
		/// </summary>
		private void
		CardSet_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			RaiseSelectedCardSetChanged((sender as FrameworkElement).DataContext as CardSet, true);
		}

		/// <summary>
		/// The menu positions match the cases in Menu_Closed (0 new group, 1 new set), so "New Card
		/// Set" is only offered when SelectedCardGroup has a group to add to.
		/// </summary>
		void
		BtnNew_Click(object sender, RoutedEventArgs e)
		{
			IEnumerable strings = null;
			if (SelectedCardGroup == null)
			{
				strings = new string[] { "New Card Group"
			                           ,
			};
			}
			else
			{
				strings = new string[] { "New Card Group"
			                           , "New Card Set"
			                      	   ,
				};
			}
			Menu m = new Menu();
			m.ItemsSource = strings;
			m.Closed += new EventHandler(Menu_Closed);
			m.Show(new Point(6, 130));
		}

		/// <summary>
		/// A null SelectedIndex means the menu closed without a choice, and nothing is created.
		/// </summary>
		void
		Menu_Closed(object sender, EventArgs e)
		{
			Menu m = sender as Menu;
			var index = m.SelectedIndex;
			if (index != null)
			{
				switch (index.Value)
				{
				case 0:
					NewCardGroup();
					break;
				case 1:
					NewCardSet();
					break;
				default:
					break;
				}
			}
		}

		void
		BtnRename_Click(object sender, RoutedEventArgs e)
		{
			TreeViewStorage.BeginEdit();
		}

		void
		BtnDelete_Click(object sender, RoutedEventArgs e)
		{
			RemoveSelectedItem();
		}

		void
		BtnSave_Click(object sender, RoutedEventArgs e)
		{
			App.Instance.Save(false);
		}

		void
		BtnBackup_Click(object sender, RoutedEventArgs e)
		{
			BackupRestore backupRestore = new BackupRestore();
			if (backupRestore.Backup())
			{
				backupRestore.Show();
			}
		}

		/// <summary>
		/// Import needs a selected set as its target. Current data is saved first, then the chosen
		/// .txt file is imported and saved, and the main window is closed; the using block disposes
		/// the file stream.
		/// </summary>
		void
		BtnImport_Click(object sender, RoutedEventArgs e)
		{
			CardSet cardSetImport = TreeViewStorage.SelectedItem as CardSet;
			if (null == cardSetImport)
			{
				MessageBox.Show("You must select a Card Set for import first.", "Import", MessageBoxButton.OK);
				return;
			}

			App.Instance.Save(false);

			FileStream fileStream = MainContent.BrowseForFile("Import Card Set|*.txt");
			if (null != fileStream)
			{
				using (fileStream)
				{
					Import(fileStream, cardSetImport);
					MessageBox.Show("Import complete.  The application will now restart.", "Import", MessageBoxButton.OK);
					App.Current.MainWindow.Close();
				}
			}
		}

		/// <summary>
		/// A line starting "*Name*" begins a card, and its remaining text with leading spaces
		/// trimmed becomes the name asset. Later lines, up to one starting "**" or the end of the
		/// file, become the second asset, one paragraph per line. Example: "*Name* Mona Lisa", "oil
		/// on poplar", "**" gives one card named "Mona Lisa" with one paragraph "oil on poplar".
		/// Returns before reading when the set has no storage element.
		/// </summary>
		void
		Import(System.IO.FileStream fileStream, CardSet cardSetImport)
		{
			XElement storageElement = cardSetImport.StorageElement;
			if (null == storageElement)
			{
				return;
			}

			var streamReader = new StreamReader(fileStream);
			string line = string.Empty;
			line = streamReader.ReadLine();
			// line carries over between passes: after a card block it holds the "**" line that
			// ended it, which fails the "*Name*" test and is skipped by the else branch.
			do
			{
				if (line != null && line.StartsWith("*Name*"))
				{
					line = line.Remove(0, 6).TrimStart(new char[] { ' ' });

					XElement xElement = XElement.Parse(String.Format("<Card id=\"{0}\"></Card>", 1));

					RichTextBox richTextBoxName = new RichTextBox();
					richTextBoxName.BorderThickness = new Thickness(0);
					richTextBoxName.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Transparent);
					{
						Run run = new Run();
						run.Text = line;
						Paragraph paragraph = new Paragraph();
						paragraph.Inlines.Add(run);
						richTextBoxName.Blocks.Add(paragraph);
					}
					XElement RTBnameXml;
					RTBnameXml = XElement.Parse(String.Format("<name>{0}sep{0}{1}sep{0}{1}</name>", "0", "\\VSP;"));
					Storage.SaveTextAsset(RTBnameXml, richTextBoxName);
					xElement.Add(RTBnameXml);

					RichTextBox richTextBoxImage = new RichTextBox();
					richTextBoxImage.BorderThickness = new Thickness(0);
					richTextBoxImage.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Transparent);

					line = streamReader.ReadLine();
					while (null != line && !line.StartsWith("**"))
					{
						if (line.StartsWith("**Image** "))
						{
							line = line.Remove(0, 2).TrimStart(new char[] { ' ' });
						}
						Run run = new Run();
						run.Text = line;
						Paragraph paragraph = new Paragraph();
						paragraph.Inlines.Add(run);
						richTextBoxImage.Blocks.Add(paragraph);
						// A read error ends the block as if the file had ended, and the card built
						// so far is still added.
						try
						{
							line = streamReader.ReadLine();
						}
						catch
						{
							line = null;
						}
					}
					XElement RTBimageXml;
					RTBimageXml = XElement.Parse(String.Format("<name>{0}sep{0}{1}sep{0}{1}</name>", "0", "\\VSP;"));
					Storage.SaveTextAsset(RTBimageXml, richTextBoxImage);
					xElement.Add(RTBimageXml);

					storageElement.Add(xElement);
				}
				else
				{
					line = streamReader.ReadLine();
				}
			}
			while (line != null);
			// One Storage.Save call writes all imported cards after the whole file is read.
			Storage.Save();
		}

		/// <summary>
		/// Prints every set of a selected group plus each individually selected set, as
		/// GetSelectedCardSets collects them.
		/// </summary>
		void
		btnPrint_Click(object sender, RoutedEventArgs e)
		{
			PrintProgress printProgress = new PrintProgress();
			printProgress.Show();
			printProgress.PrintCardSets(GetSelectedCardSets());
		}

		private void
		CardGroup_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			RaiseSelectedCardSetChanged(null, false);
		}

		/// <summary>
		/// Unloads first so the tree and the shown card set are cleared during the restore; Load
		/// runs again from the Done handler.
		/// </summary>
		void
		BtnRestore_Click(object sender, RoutedEventArgs e)
		{
			Unload();
			var backupRestore = new BackupRestore();
			backupRestore.Done += new EventHandler<BackupRestoreArgs>(
			backupRestore_Done);
			backupRestore.ImportIsolatedStorage();
		}

		void
		backupRestore_Done(object sender, BackupRestoreArgs e)
		{
			// Detaching here means this handler runs once per restore.
			BackupRestore backupRestore = (BackupRestore)sender;
			backupRestore.Done -= new EventHandler
			<BackupRestoreArgs>(backupRestore_Done);
			Load();
		}

		private void
		BtnExport_Click(object sender, RoutedEventArgs e)
		{
			BackupRestore backupRestore = new BackupRestore();
			backupRestore.ExportIsolatedStorage();
		}

		private void
		LayoutRoot_Loaded(object sender, RoutedEventArgs e)
		{
			Load();
		}

		private void
		LayoutRoot_Unloaded(object sender, RoutedEventArgs e)
		{
			Unload();
		}

		/// <summary>
		/// Wraps Storage.Load's result in a new collection and rebinds the tree, then clears the
		/// modified list and dirty flag because the shown data now matches storage.
		/// </summary>
		public void
		Load()
		{
			_CardGroups = new ObservableCollection<CardGroup>(Storage.Load());
			TreeViewStorage.ItemsSource = _CardGroups;
			ModifiedItemsContainer.Items.Clear();
			Storage.IsDirty = false;
		}

		/// <summary>
		/// Tells listeners that no set is selected before dropping the binding and the data;
		/// members that read _CardGroups need Load again after this.
		/// </summary>
		public void
		Unload()
		{
			RaiseSelectedCardSetChanged(null, false);
			TreeViewStorage.ItemsSource = null;
			_CardGroups = null;
			ModifiedItemsContainer.Items.Clear();
			Storage.IsDirty = false;
		}

		public void
		SelectSearchResult(SearchResult result)
		{
			RaiseSelectedCardSetChanged(result.CardSet, false);
			var thumbnailList = App.Instance.MainContent.ThumbnailList;
			thumbnailList.SelectedCard = result.Card;
			thumbnailList.SelectedCard = result.Card;
		}

		private void
		BtnPlayAll_Click(object sender, RoutedEventArgs e)
		{
			App.Instance.MainContent.StartPlay(MainContent.PlayMode.All);
		}

		private void
		BtnPlaySelected_Click(object sender, RoutedEventArgs e)
		{
			App.Instance.MainContent.StartPlay(MainContent.PlayMode.Selected);
		}

		/// <summary>
		/// A set counts when it or its group is selected, and it is added once even when both are.
		/// </summary>
		public List<CardSet>
		GetSelectedCardSets()
		{
			List<CardSet> cardSets = new List<CardSet>();
			{
				foreach (var cardGroup in _CardGroups)
				{
					foreach (var cardSet in cardGroup.CardSets)
					{
						if (cardGroup.IsSelected || cardSet.IsSelected)
						{
							cardSets.Add(cardSet);
						}
					}
				}
			}
			return cardSets;
		}

		public List<CardSet>
		GetAllCardSets()
		{
			List<CardSet> cardSets = new List<CardSet>();
			{
				foreach (var cardGroup in _CardGroups)
				{
					foreach (var cardSet in cardGroup.CardSets)
					{
						cardSets.Add(cardSet);
					}
				}
			}
			return cardSets;
		}

		/// <summary>
		/// Walks every set of every group on each read and sums Cards.Count().
		/// </summary>
		public int TotalCardCount
		{
			get
			{
				int count = 0;
				foreach (var cardGroup in _CardGroups)
				{
					foreach (var cardSet in cardGroup.CardSets)
					{
						count += cardSet.Cards.Count();
					}
				}
				return count;
			}
		}
	}
}
