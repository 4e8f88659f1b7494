/*
 * Command that deletes cards through the main content on the shared App instance. It is enabled
 * only while SelectedCards is non-null, and assigning a different list raises CanExecuteChanged so
 * bound controls re-query CanExecute. Execute deletes the cards passed as the command parameter,
 * not the SelectedCards list.
 */
using System;
using System.Collections;
using System.Windows.Input;
using System.Runtime.CompilerServices;

namespace ArtHistoryFlashcards
{
    public class DeleteCardCommand : ICommand
    {
        private IList selectedCards;
        private EventHandler canExecuteChanged;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool CanExecute(object parameter)
        {
            // An empty list that is not null still counts as executable.
            return (this.SelectedCards != null);
        }

        public event EventHandler CanExecuteChanged
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            add
            {
                EventHandler previous;
                EventHandler eventHandler = this.canExecuteChanged;
                do
                {
                    previous = eventHandler;
                    EventHandler combined = (EventHandler)Delegate.Combine(previous, value);
                    // Publishes the combined delegate only if no other thread changed the field
                    // since the snapshot, and otherwise retries.
                    eventHandler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.canExecuteChanged, combined, previous);
                }
                while (eventHandler != previous);
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            remove
            {
                EventHandler previous;
                EventHandler eventHandler = this.canExecuteChanged;
                do
                {
                    previous = eventHandler;
                    // Removing a handler that was never added yields the same list, so the swap
                    // succeeds with no change.
                    EventHandler remaining = (EventHandler)Delegate.Remove(previous, value);
                    eventHandler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.canExecuteChanged, remaining, previous);
                }
                while (eventHandler != previous);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Execute(object parameter)
        {
            // Because of the as cast, a parameter that is not an IList reaches DeleteCards as
            // null.
            App.Instance.MainContent.DeleteCards(parameter as IList);
        }

        public IList SelectedCards
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.selectedCards;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                // Reference comparison: assigning the same list again raises no event.
                if (selectedCards != value)
                {
                    this.selectedCards = value;
                    if (this.canExecuteChanged != null)
                    {
                        this.canExecuteChanged(this, new EventArgs());
                    }
                }
            }
        }
    }
}
