namespace ArtHistoryFlashcards
{
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;
    using System.Xml.Linq;
    public class CardSet : EditingBase, ISerialization
    {
        private ObservableCollection<Card> cards;

        private ReadOnlyObservableCollection<Card> readOnlyCards;

        public CardSet(XElement storageElement, CardGroup cardGroup)
            : base(storageElement, (string)storageElement.Attribute(h.av.arg(0x10E8)))
        {
            CardGroup = cardGroup;
            PropertyChanged += CardSet_PropertyChanged;
        }

        private void CardSet_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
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

        public CardGroup CardGroup { get; private set; }

        public bool IsLoaded { get; set; }

        public ReadOnlyObservableCollection<Card> Cards
        {
            get
            {
                LoadCards();
                return readOnlyCards;
            }
        }

        private void LoadCards()
        {
            if (readOnlyCards == null)
            {
                cards = new ObservableCollection<Card>(StorageElement.Elements(Storage.CardElementName).Select(e => new Card(e, this)));
                readOnlyCards = new ReadOnlyObservableCollection<Card>(cards);
            }
        }

        public Card AddCard()
        {
            Card card = new Card(new XElement(Storage.CardElementName), this);
            AddCard(card, Cards.Count, true);
            return card;
        }

        public void AddCard(Card card, int index, bool add)
        {
            LoadCards();
            card.AddAt(StorageElement, index, add);
            cards.Insert(index, card);
            card.IsDirty = true;
        }

        public void RemoveCard(Card card)
        {
            LoadCards();
            if (cards.Remove(card))
            {
                card.Remove();
            }
        }

        public void OnRemove()
        {
            StorageElement.Remove();
            IsDirty = false;
        }

        public void Save()
        {
            StorageElement.SetAttributeValue(h.av.arg(0x10E8), Name);
        }
    }
}
