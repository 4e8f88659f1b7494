namespace ArtHistoryFlashcards
{
    /// <summary>
    /// Where the data lives in a store: the data file, its images and the backups.
    /// </summary>
    public static class Constants
    {
        public const string DBFileName = "ArtHistoryFlashcards.xml";
        public const string ImagesDir = "Images";
        public const string BackupDir = "Backups";
    }
}
