/*
 * Wraps one card-set element of the XML data and the cards under it. The constructor hands the
 * base one attribute of the element, and Save writes Name back to that same attribute. The cards
 * are built from the child card elements the first time Cards, AddCard or RemoveCard needs them.
 * AddCard and RemoveCard change the private collection and the XML together, and outside code only
 * sees a read-only view. A PropertyChanged handler keeps the set in ModifiedItemsContainer.Items
 * while IsDirty is true and drops it once IsDirty is false.
 */
namespace ArtHistoryFlashcards
{
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Xml.Linq;
    public class CardSet : EditingBase, ISerialization
    {
        /// <summary>
        /// Built by LoadCards and changed only through AddCard and RemoveCard, so it stays in step
        /// with the card elements of StorageElement.
        /// </summary>
        private ObservableCollection<Card> cards;

        /// <summary>
        /// Null until LoadCards has run; LoadCards uses that null as its "not loaded yet" test.
        /// </summary>
        private ReadOnlyObservableCollection<Card> readOnlyCards;

        private CardGroup cardGroup;

        /// <summary>
        /// LoadCards does not read this flag; whether cards are loaded is told by readOnlyCards
        /// alone.
        /// </summary>
        private bool isLoaded;

        /// <summary>
        /// The base receives the element and the value of one of its attributes, the attribute Save
        /// overwrites with Name later; a missing attribute gives null through the explicit string
        /// conversion.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public CardSet(XElement storageElement, CardGroup cardGroup)
            : base(storageElement, (string)storageElement.Attribute(h.av.arg(0x10E8)))
        {
            CardGroup = cardGroup;
            // The set listens to its own property changes so that it can join or leave the
            // modified-items list.
            PropertyChanged += CardSet_PropertyChanged;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CardSet_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only one property name is acted on; the current IsDirty value decides between adding
            // and removing.
            if (e.PropertyName == h.av.arg(0x10B2))
            {
                if (IsDirty)
                {
                    ModifiedItemsContainer.Items.Add(this);
                }
                else if (ModifiedItemsContainer.Items.Contains(this))
                {
                    ModifiedItemsContainer.Items.Remove(this);
                }
            }
        }

        public CardGroup CardGroup
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.cardGroup;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set
            {
                this.cardGroup = value;
            }
        }

        public bool IsLoaded
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return isLoaded;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                isLoaded = value;
            }
        }

        public ReadOnlyObservableCollection<Card> Cards
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // Every read goes through the lazy load, so the first read parses all card
                // elements and later reads return the same wrapper.
                LoadCards();
                return readOnlyCards;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void LoadCards()
        {
            if (readOnlyCards == null)
            {
                // Each child element named Storage.CardElementName becomes one Card, in document
                // order; other children are skipped.
                cards = new ObservableCollection<Card>(StorageElement.Elements(Storage.CardElementName).Select(e => new Card(e, this)));
                // The wrapper is a live view of cards, so later inserts and removals show through
                // it and raise its change events.
                readOnlyCards = new ReadOnlyObservableCollection<Card>(cards);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Card AddCard()
        {
            // The new card starts from an empty detached element. Passing Cards.Count as the index
            // appends it: with 3 cards it goes to index 3.
            Card card = new Card(new XElement(Storage.CardElementName), this);
            AddCard(card, Cards.Count, true);
            return card;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AddCard(Card card, int index, bool add)
        {
            // Must run before the Insert below, which would otherwise hit a null collection.
            LoadCards();
            card.AddAt(StorageElement, index, add);
            // The index must lie in 0..Count, or Insert throws ArgumentOutOfRangeException.
            cards.Insert(index, card);
            card.IsDirty = true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RemoveCard(Card card)
        {
            LoadCards();
            // card.Remove runs only when the card was in this set, so a foreign card or a second
            // removal does nothing.
            if (cards.Remove(card))
            {
                card.Remove();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnRemove()
        {
            // Detaches the set's own element from the document. IsDirty is then cleared so the
            // handler takes the set off the modified list.
            StorageElement.Remove();
            IsDirty = false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Save()
        {
            // When Name is null, SetAttributeValue removes the attribute instead of writing an
            // empty one.
            StorageElement.SetAttributeValue(h.av.arg(0x10E8), Name);
            IsDirty = false;
        }
    }
}
