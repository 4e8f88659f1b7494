namespace ArtHistoryFlashcards
{
    /// <summary>
    /// One match of a card search: where it was found and the face's text.
    /// </summary>
    public class SearchResult
    {
        public CardGroup CardGroup { get; set; }
        public CardSet CardSet { get; set; }
        public Card Card { get; set; }
        public CardFace CardFace { get; set; }
        public string Text { get; set; }
    }
}
