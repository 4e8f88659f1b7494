/*
 * Runs a regular-expression search over the text of every card face in all card groups and lists
 * the matches in a grid. A BackgroundWorker walks the cards and hands them to the UI thread in
 * batches through one shared SearchData object, pausing until each batch has been consumed. The
 * matching itself runs in the progress handler on the UI thread, where the scope check boxes are
 * read. On completion the collected results are bound to the grid, or cleared if the search was
 * cancelled. Picking a row makes the storage browser select that card; Enter, double-click or OK
 * also closes the window.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ArtHistoryFlashcards {
  public partial class CardSearchWindow : ChildWindow {

    public CardSearchWindow() {
      InitializeComponent();
      _mResultList=new List<SearchResult>();
      SearchWorker=new BackgroundWorker();
      SearchWorker.WorkerReportsProgress=true;
      SearchWorker.WorkerSupportsCancellation=true;
      SearchWorker.DoWork+=SearchWorker_DoWork;
      SearchWorker.ProgressChanged+=SearchWorker_ProgressChanged;
      SearchWorker.RunWorkerCompleted+=SearchWorker_RunWorkerCompleted;
      KeyUp+=CardSearchWindow_KeyUp;
    }

    #region Code

    /// <summary>
    /// While a search is running, this same call cancels it instead of starting another, so the
    /// Search button and Enter also work as a stop.
    /// </summary>
    void _mDoSearch() {
      if(SearchWorker.IsBusy) {
        SearchWorker.CancelAsync();
        return;
      }
      SearchText.SelectAll();
      _mResultList.Clear();
      Results.ItemsSource=null;
      Results.SelectedItem=null;
      ResultCount.Text=_mResultList.Count.ToString();
      string p=SearchText.Text;
      if(string.IsNullOrEmpty(p)) return;
      try {
        // The user's text is used as a pattern, so an invalid expression throws when the Regex is
        // built and is reported by the catch below.
        if(WholeWord.IsChecked??false) p=@"\b"+p+@"\b";
        Regex exp=new Regex(p,RegexOptions.IgnoreCase);
        // Case sensitive replaces the ignore-case expression built on the line above.
        if(CaseSensitive.IsChecked??false) exp=new Regex(p);
        SearchData data=new SearchData {
          SearchText=exp,
          Cards=new List<CardSet>(),
          TotalCards=0
        };
        foreach(CardGroup g in App.Instance.MainContent.StorageBrowser.CardGroups) {
          foreach(CardSet s in g.CardSets) {
            data.TotalCards+=s.Cards.Count;
            data.Cards.Add(s);
          }
        }
        SearchProgressBar.Minimum=0;
        SearchProgressBar.Maximum=data.TotalCards;
        SearchProgressBar.Value=0;
        SearchProgress.Visibility=Visibility.Visible;
        SearchCancelled.Visibility=Visibility.Collapsed;
        // Batch size aims at about one report per pixel of bar width: 1000 cards on a 200-wide bar
        // gives 1000/200+1 = 6 cards per batch; the +1 keeps it at least 1.
        data.ReportCount=data.TotalCards/(int)SearchProgressBar.Width+1;
        SearchWorker.RunWorkerAsync(data);
      }
      catch(Exception e) {
        MessageBox.Show(e.Message);
      }
    }

    void SearchWorker_ProgressChanged(object sender,ProgressChangedEventArgs e) {
      SearchResult sr;
      // ProgressPercentage carries the running card count, not a percentage, which matches the bar
      // maximum set to the total card count.
      SearchProgressBar.Value=e.ProgressPercentage;
      SearchData data=e.UserState as SearchData;
      foreach(Card card in data.Results) {
        if(SearchWorker.CancellationPending) break;
        sr=new SearchResult();
        sr.CardGroup=data.CardSet.CardGroup;
        sr.CardSet=data.CardSet;
        // sr is scratch; the face comparison adds its own copies to the result list for each
        // matching face.
        _mCompareCard(card,data.SearchText,sr);
      }
      ResultCount.Text=_mResultList.Count.ToString();
      // Clearing the flag releases the worker, which spins until this point before it reuses the
      // shared data for the next batch.
      data.DataReady=false;
    }

    void SearchWorker_RunWorkerCompleted(object sender,RunWorkerCompletedEventArgs e) {
      if(e.Cancelled) {
        SearchProgress.Visibility=Visibility.Collapsed;
        SearchCancelled.Visibility=Visibility.Visible;
        // A cancelled search discards whatever partial results were collected.
        _mResultList.Clear();
        ResultCount.Text=_mResultList.Count.ToString();
      }
      else {
        Exception err=e.Result as Exception;
        if(err!=null) MessageBox.Show(err.Message);
        SearchProgress.Visibility=Visibility.Collapsed;
        Results.ItemsSource=_mResultList;
        ResultCount.Text=_mResultList.Count.ToString();
        if(_mResultList.Count>0) {
          Results.SelectedItem=_mResultList.First();
          // Layout is forced so the grid's rows exist before scrolling to the first result.
          Results.UpdateLayout();
          Results.ScrollIntoView(Results.SelectedItem,Results.Columns.First());
        }
      }
    }

    /// <summary>
    /// Runs on the worker thread and reads no controls; it only groups cards into batches and waits
    /// for the UI thread to match each one.
    /// </summary>
    void SearchWorker_DoWork(object sender,DoWorkEventArgs e) {
      e.Result=null;
      try {
        BackgroundWorker bw=sender as BackgroundWorker;
        SearchData data=e.Argument as SearchData;
        int reportCount=0;
        foreach(CardSet s in data.Cards) {
          if(bw.CancellationPending) {
            e.Cancel=true;
            break;
          }
          data.CardSet=s;
          data.Results=new List<Card>();
          foreach(Card card in s.Cards) {
            if(bw.CancellationPending) {
              e.Cancel=true;
              break;
            }
            reportCount++;
            data.Results.Add(card);
            if(data.Results.Count>=data.ReportCount) {
              data.DataReady=true;
              // Both threads share the single SearchData, so the worker busy-waits after reporting
              // until the progress handler clears DataReady, and only then starts a new Results
              // list.
              bw.ReportProgress(reportCount,data);
              while(data.DataReady) Thread.Sleep(1);
              data.Results=new List<Card>();
            }
          }
          // The rest of each set, possibly an empty list, is reported after the set; this also
          // runs after an inner cancellation break, and the outer check then ends the loop.
          data.DataReady=true;
          bw.ReportProgress(reportCount,data);
          while(data.DataReady) Thread.Sleep(1);
        }
      }
      catch(Exception err) {
        // Errors are handed back as the result rather than thrown, and the completion handler
        // shows them.
        e.Result=err;
      }
    }

    /// <summary>
    /// With both sides chosen each face is compared separately, so a card matching on front and
    /// back yields two rows.
    /// </summary>
    void _mCompareCard(Card card,Regex searchText,SearchResult result) {
      result.Card=card;
      if((ScopeBothSides.IsChecked??false)||(ScopeFrontOnly.IsChecked??false))
        _mCompareCardFace(result.Card.FrontFace,searchText,result);
      if((ScopeBothSides.IsChecked??false)||(ScopeBackOnly.IsChecked??false))
        _mCompareCardFace(result.Card.BackFace,searchText,result);
    }

    void _mCompareCardFace(CardFace face,Regex searchText,SearchResult result) {
      result.CardFace=face;
      StringBuilder text=new StringBuilder();
      // Pieces are joined with no separator, so a match can span two of them: "Starry" and "Night"
      // become "StarryNight".
      foreach(string s in result.CardFace.GetCanvasText()) {
        text.Append(s);
      }
      result.Text=text.ToString();
      if(result.Text=="") return;
      MatchCollection matches=searchText.Matches(result.Text);
      if(matches.Count>0) {
        // A new SearchResult is stored because the passed-in one is reused for the other face.
        SearchResult sr=new SearchResult();
        sr.CardGroup=result.CardGroup;
        sr.CardSet=result.CardSet;
        sr.Card=result.Card;
        sr.CardFace=result.CardFace;
        sr.Text=result.Text;
        _mResultList.Add(sr);
      }
    }

    void OKButton_Click(object sender,RoutedEventArgs e) {
      _mSelectItem();
    }

    /// <summary>
    /// Selects the highlighted result if any, stops a running search and closes the window with a
    /// true result.
    /// </summary>
    void _mSelectItem() {
      SearchResult result=Results.SelectedItem as SearchResult;
      if(result!=null) App.Instance.MainContent.StorageBrowser.SelectSearchResult(result);
      SearchWorker.CancelAsync();
      DialogResult=true;
    }

    #endregion

    #region Event Handlers

    void CancelButton_Click(object sender,RoutedEventArgs e) {
      SearchWorker.CancelAsync();
      DialogResult=false;
    }

    void Results_Populating(object sender,System.Windows.Controls.PopulatingEventArgs e) {
      e.Cancel=true;
    }

    void SearchButton_Click(object sender,RoutedEventArgs e) {
      _mDoSearch();
    }

    /// <summary>
    /// A single click only shows the card in the storage browser; the window stays open.
    /// </summary>
    void Results_RowClicked(object sender,DataGridRowClickedArgs e) {
      SearchResult result=Results.SelectedItem as SearchResult;
      if(result!=null) App.Instance.MainContent.StorageBrowser.SelectSearchResult(result);
    }

    void Results_RowDoubleClick(object sender,DataGridRowClickedArgs e) {
      _mSelectItem();
    }

    void SearchText_KeyUp(object sender,KeyEventArgs e) {
      if(e.Key==Key.Enter) _mDoSearch();
    }

    void Results_KeyUp(object sender,KeyEventArgs e) {
      if(e.Key==Key.Enter) _mSelectItem();
    }

    void CardSearchWindow_KeyUp(object sender,KeyEventArgs e) {
      if(e.Key==Key.Escape) {
        SearchWorker.CancelAsync();
        DialogResult=false;
      }
    }

    #endregion

    #region Private Attributes

    /// <summary>
    /// Filled on the UI thread as batches arrive and bound to the grid only when the search
    /// completes.
    /// </summary>
    List<SearchResult> _mResultList;
    BackgroundWorker SearchWorker;

    #endregion

    #region Public Methods

    /// <summary>
    /// Display the card search window and initialize it with the passed in string.
    /// </summary>
    /// <param name="pattern">Regular expression used to prepopulate the search in the card search window</param>
    public void Search(string pattern) {
      // Fills in the pattern without starting a search, and hides progress or cancelled indicators
      // left from an earlier search.
      Show();
      SearchText.Text=pattern;
      SearchProgress.Visibility=Visibility.Collapsed;
      SearchCancelled.Visibility=Visibility.Collapsed;
    }

    #endregion

    #region Private Classes

    /// <summary>
    /// One instance travels to the worker and back through every progress report; CardSet and
    /// Results describe the current batch and DataReady is the hand-off flag between the threads.
    /// </summary>
    private class SearchData {
      public Regex SearchText;
      public List<CardSet> Cards;
      public int ReportCount;
      public CardSet CardSet;
      public List<Card> Results;
      public bool DataReady;
      public int TotalCards;
    }

    #endregion
  }
}
