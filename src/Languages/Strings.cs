/*
 * Compile-time constants, so their values are built into each caller rather than read at run time.
 */
namespace ArtHistoryFlashcards.Languages
{
    /// <summary>
    /// The texts BackupRestore shows.
    /// </summary>
    public static class Strings
    {
        public const string SomethingWrong = "Something went wrong";
        public const string CreateBackup = "Creating a backup";
        public const string RestoreBackup = "Restoring a backup";
        public const string RemoveBackup = "Removing a backup";
        public const string ImportMessage = "Restoring from My Documents";
        public const string ExportMessage = "Exporting to My Documents";
    }
}
