namespace ArtHistoryFlashcards
{
    /// <summary>
    /// The values Card.Status holds after a card is answered in normal play mode; a new card's status is "".
    /// </summary>
    public static class Status
    {
        /// <summary>
        /// Changing either text changes the value Card.Status holds for answered cards.
        /// </summary>
        public const string CORRECT = "Correct";
        public const string INCORRECT = "Incorrect";
    }
}
