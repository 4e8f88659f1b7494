namespace ArtHistoryFlashcards
{
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Ink;
  using System.Windows.Media.Animation;
  using Telerik.Windows.Controls;

  public class BackupRestoreArgs : System.EventArgs
  {
    public readonly int Type;
    public readonly bool Success;
  }
}
