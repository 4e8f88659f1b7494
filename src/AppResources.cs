namespace ArtHistoryFlashcards
{
    /// <summary>
    /// The texts the settings dialog shows.
    /// </summary>
    public static class AppResources
    {
        /// <summary>
        /// Message and caption of the confirmation shown before settings are reset.
        /// </summary>
        public const string SETTINGS_DIALOG_RESET_CONFIRMATION = "Reset all settings to their defaults?";
        public const string SETTINGS_DIALOG_RESET_TITLE = "Reset Settings";
    }
}
