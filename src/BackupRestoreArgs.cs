/*
 * Event data reporting which backup operation finished and whether it succeeded; both values are
 * set once in the constructor and are read-only afterwards.
 */
namespace ArtHistoryFlashcards
{
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Ink;
  using System.Windows.Media.Animation;
  using Telerik.Windows.Controls;

  public class BackupRestoreArgs : System.EventArgs
  {
    /// <summary>
    /// Meant to match a RestoreType constant, but any int is accepted without checking.
    /// </summary>
    public readonly int Type;
    public readonly bool Success;

    public BackupRestoreArgs(int type, bool success)
    {
      Type = type;
      Success = success;
    }

    /// <summary>The Type values BackupRestore raises.</summary>
    public static class RestoreType
    {
      public const int Backup = 1;
      public const int Restore = 2;
      public const int Delete = 3;
      public const int Import = 4;
      public const int Export = 5;
    }
  }
}
