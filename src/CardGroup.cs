/*
 * Holds a named group of card sets whose data lives in an XML element, with the name read from an
 * attribute of that element. The card set list is filled lazily from child elements on first read
 * of CardSets, and new sets get a fresh child element appended to the same tree. The group watches
 * its own property notifications: while it is dirty it sits in ModifiedItemsContainer.Items, and
 * when it turns clean it leaves that list and clears the dirty flag of each card set loaded so
 * far.
 */
namespace ArtHistoryFlashcards
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Ink;
    using System.Windows.Media.Animation;
    using System.Xml.Linq;
    using System.Xml.XPath;
    public class CardGroup : EditingBase, ISerialization
    {
        private ObservableCollection<CardSet> cardSets;

        private bool cardSetsLoaded;

        private ReadOnlyObservableCollection<CardSet> readOnlyCardSets;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public CardGroup(XElement storageElement)
            : base(storageElement, (string)storageElement.Attribute(h.av.arg(0x10E8)))
        {
            cardSets = new ObservableCollection<CardSet>();
            // The group subscribes to its own notifications, so every IsDirty change made by
            // EditingBase goes through CardGroup_PropertyChanged.
            PropertyChanged += CardGroup_PropertyChanged;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CardGroup_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == h.av.arg(0x10B2))
            {
                if (IsDirty)
                {
                    // No Contains check is made here; the base setter only notifies when the flag
                    // actually flips.
                    ModifiedItemsContainer.Items.Add(this);
                }
                else
                {
                    if (ModifiedItemsContainer.Items.Contains(this))
                    {
                        ModifiedItemsContainer.Items.Remove(this);
                    }
                    // Only card sets already loaded are cleared, so if CardSets was never read
                    // this list is empty and nothing happens.
                    foreach (CardSet item in cardSets)
                    {
                        item.IsDirty = false;
                    }
                }
            }
        }

        public ReadOnlyObservableCollection<CardSet> CardSets
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                if (!cardSetsLoaded)
                {
                    // The read-only wrapper shares cardSets, so later additions and removals show
                    // through to anyone bound to it.
                    readOnlyCardSets = new ReadOnlyObservableCollection<CardSet>(cardSets);
                    foreach (XElement item in StorageElement.XPathSelectElements(h.av.arg(0x10C4)))
                    {
                        cardSets.Add(new CardSet(item, this));
                    }

                    cardSetsLoaded = true;
                }

                return readOnlyCardSets;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public CardSet AddCardSet()
        {
            _ = CardSets; // the stored card sets are loaded before the new one joins them
            XElement item = new XElement(h.av.arg(0x10D6));
            // Appending the element puts the new set into the stored XML tree, not just into the
            // in-memory list.
            StorageElement.Add(item);
            CardSet cardSet = new CardSet(item, this);
            cardSets.Add(cardSet);
            IsDirty = true;
            return cardSet;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RemoveCardSet(CardSet cardSet)
        {
            cardSets.Remove(cardSet);
            cardSet.OnRemove();
            // Marking the group dirty here puts it into ModifiedItemsContainer.Items through the
            // handler.
            IsDirty = true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnRemove()
        {
            // XElement.Remove detaches the element from its parent and throws if it has none.
            StorageElement.Remove();
            // Clearing the flag runs the handler, which takes the group out of
            // ModifiedItemsContainer.Items and clears its loaded sets.
            IsDirty = false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Save()
        {
            // Writes Name back to the same attribute the constructor read; SetAttributeValue with
            // a null value removes the attribute instead.
            StorageElement.SetAttributeValue(h.av.arg(0x10E8), Name);
        }
    }
}
