/*
 * Holds three settable counts named Correct, Missed and New.
 */
namespace ArtHistoryFlashcards
{
    public class CardStatistics
    {
        public int Correct { get; set; }
        public int Missed { get; set; }
        public int New { get; set; }
    }
}
