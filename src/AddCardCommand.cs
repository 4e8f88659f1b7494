/*
 * Command that always reports itself executable and, when run, asks the main content on the shared
 * App instance to add a card. Its CanExecuteChanged event keeps a thread-safe handler list, but
 * nothing in this class raises it.
 */
using System;
using System.Windows.Input;
using System.Runtime.CompilerServices;

namespace ArtHistoryFlashcards
{
    public class AddCardCommand : ICommand
    {
        /// <summary>
        /// Backing delegate for CanExecuteChanged; it stays null until the first handler is added.
        /// </summary>
        private EventHandler canExecuteChanged;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool CanExecute(object parameter)
        {
            return true;
        }

        public event EventHandler CanExecuteChanged
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            add
            {
                // Retry loop: build the combined list from a snapshot and publish it only if the
                // field still holds that snapshot, so a concurrent add or remove is not lost.
                EventHandler previous;
                EventHandler eventHandler = this.canExecuteChanged;
                do
                {
                    previous = eventHandler;
                    EventHandler combined = (EventHandler)Delegate.Combine(previous, value);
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
                    EventHandler remaining = (EventHandler)Delegate.Remove(previous, value);
                    eventHandler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.canExecuteChanged, remaining, previous);
                }
                while (eventHandler != previous);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Execute(object parameter)
        {
            App.Instance.MainContent.AddCard();
        }
    }
}
