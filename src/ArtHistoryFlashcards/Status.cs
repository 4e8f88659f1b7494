namespace ArtHistoryFlashcards
{
    /// <summary>
    /// The values Card.Status holds in normal play mode. A new card's status is "".
    /// </summary>
    public static class Status
    {
        public const string NEW = "";
        public const string CORRECT = "Correct";
        public const string INCORRECT = "Incorrect";
    }
}
