/*
 * Event payload holding a CardSet and a settable SelectFirstCard flag.
 */
using System;
namespace ArtHistoryFlashcards
{
    public class SelectedCardSetChangedEventArgs : EventArgs
    {
        public CardSet CardSet { get; set; }
        public bool SelectFirstCard { get; set; }
    }
}
