/*
 * Base for commands that act on one FrameworkElement inside a CardFaceDesigner. Callers set
 * Designer and Element, and each setter raises CanExecuteChanged so bound controls re-query
 * CanExecute, which is true only while both are non-null. Execute forwards to the subclass's
 * OnExecute. DeleteAssetCommand, the subclass in this file, removes the element from the designer.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Runtime.CompilerServices;

namespace ArtHistoryFlashcards
{
    public abstract class AssetCommand : ICommand
    {
        private FrameworkElement element;
        private EventHandler canExecuteChanged;
        private CardFaceDesigner designer;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool CanExecute(object parameter)
        {
            // Both must be set; for example, setting only Element leaves the command disabled.
            return this.Designer != null && this.Element != null;
        }

        public event EventHandler CanExecuteChanged
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            add
            {
                EventHandler previous;
                EventHandler canExecuteChanged = this.canExecuteChanged;
                do
                {
                    // This is the same lock-free pattern as the remove accessor: compare-and-swap
                    // against the snapshot, and retry if another thread changed the field in
                    // between.
                    previous = canExecuteChanged;
                    EventHandler combined = (EventHandler)Delegate.Combine(previous, value);
                    canExecuteChanged = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.canExecuteChanged, combined, previous);
                }
                while (canExecuteChanged != previous);
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            remove
            {
                EventHandler previous;
                EventHandler canExecuteChanged = this.canExecuteChanged;
                do
                {
                    previous = canExecuteChanged;
                    // Delegate.Remove drops the last matching occurrence, and removing a handler
                    // that was never added leaves the list unchanged.
                    EventHandler remaining = (EventHandler)Delegate.Remove(previous, value);
                    canExecuteChanged = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.canExecuteChanged, remaining, previous);
                }
                while (canExecuteChanged != previous);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Execute(object parameter)
        {
            this.OnExecute(parameter);
        }

        /// <summary>
        /// Each concrete asset command implements this with its actual action on Designer and
        /// Element.
        /// </summary>
        protected abstract void OnExecute(object parameter);

        public CardFaceDesigner Designer
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.designer;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                // Unlike the Element setter, this raises CanExecuteChanged even when the same
                // designer is assigned again.
                this.designer = value;

                if (this.canExecuteChanged != null)
                {
                    this.canExecuteChanged.Invoke(this, new EventArgs());
                }
            }
        }

        public FrameworkElement Element
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.element;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                // Reference comparison: reassigning the same element raises no event.
                if (this.element != value)
                {
                    this.element = value;

                    if (this.canExecuteChanged != null)
                    {
                        this.canExecuteChanged.Invoke(this, new EventArgs());
                    }
                }
            }
        }
    }

    public class DeleteAssetCommand : AssetCommand
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnExecute(object parameter)
        {
            // Hands removal of the current element to the designer.
            this.Designer.RemoveElement(this.Element);
        }
    }
}
