/*
 * A WPF-style control that lets the user pick a brush from a drop-down list of stock solid colors,
 * or from a color-picker child window opened by a button. OnApplyTemplate fills the list from
 * StockSolidBrushes, binds it to the PART_ComboBoxEx template part and wires that part's events to
 * this control. A brush reaches SelectBrush from the SelectedBrush dependency property, from the
 * combo box's selection or from the child window closing; SelectBrush matches it by color against
 * the list, adds it if no item matches, selects it and raises SelectedBrushChanged. The combo
 * box's drop-down opening and closing are relayed as DropDownOpened and DropDownClosed.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Controls.Primitives;
namespace ArtHistoryFlashcards
{
    public class BrushPickerDropDown : Control
    {
        /// <summary>
        /// Signature for SelectedBrushChanged subscribers; the args carry the brush that was passed
        /// to SelectBrush.
        /// </summary>
        public delegate void
        SelectedBrushChangedHandler( object sender,
        SelectedBrushEventArgs e );

        public BrushPickerDropDown()
        {
            DefaultStyleKey = typeof( BrushPickerDropDown );
        }

        /// <summary>
        /// Null until OnApplyTemplate runs, so the property-changed callbacks must check it or wait
        /// for the template.
        /// </summary>
        private ComboBoxEx COMBO_BOX_EX = null;
        /// <summary>
        /// The one brush SelectBrush appended to the list because no list item had its color; it is
        /// removed when the next unmatched brush is appended, so custom colors replace each other
        /// instead of piling up.
        /// </summary>
        private Brush selected_brush = null;
        /// <summary>
        /// Created in OnApplyTemplate; while it is null, SelectBrush does no list or selection work
        /// and only raises the event.
        /// </summary>
        private ObservableCollection<Brush> items;
        private SelectedBrushChangedHandler
            selectedBrushChanged;

        private EventHandler dropdown_opened;

        private EventHandler dropdown_closed;

        /// <summary>
        /// Each accessor swaps the delegate field without a lock: it builds the combined list from
        /// the value it read, and CompareExchange stores it only if the field still holds that
        /// value. If another thread changed the field in between, CompareExchange returns the newer
        /// value and the loop rebuilds from it.
        /// </summary>
        public event SelectedBrushChangedHandler
            SelectedBrushChanged
        {
            add
            {
                SelectedBrushChangedHandler
                    previousHandler;
                SelectedBrushChangedHandler
                    currentHandler = this.selectedBrushChanged;
                do
                {
                    previousHandler = currentHandler;
                    currentHandler =
                        System.Threading.Interlocked
                            .CompareExchange<SelectedBrushChangedHandler
                                    >(
                            ref this.selectedBrushChanged,
                            (SelectedBrushChangedHandler)System.Delegate
                            .Combine( previousHandler, value ),
                            previousHandler );
                } while( currentHandler != previousHandler );
            }

            // Same retry pattern as add, using Delegate.Remove; removing a handler that was never
            // added leaves the list as it was.
            remove
            {
                SelectedBrushChangedHandler
                    previousHandler;
                SelectedBrushChangedHandler
                    currentHandler = this.selectedBrushChanged;
                do
                {
                    previousHandler = currentHandler;
                    currentHandler =
                        System.Threading.Interlocked
                            .CompareExchange<SelectedBrushChangedHandler
                                    >(
                            ref this.selectedBrushChanged,
                (SelectedBrushChangedHandler)System.Delegate.Remove(
                previousHandler, value ),
                            previousHandler );
                } while( currentHandler != previousHandler );
            }

        }

        /// <summary>
        /// Uses the same lock-free add and remove pattern as SelectedBrushChanged, over
        /// dropdown_opened.
        /// </summary>
        public event EventHandler DropDownOpened
        {
            add
            {
                EventHandler previousHandler;
                EventHandler currentHandler = this.dropdown_opened;
                do
                {
                    previousHandler = currentHandler;
                    currentHandler =
                        System.Threading.Interlocked
                            .CompareExchange<EventHandler>(
                            ref this.dropdown_opened,
                (EventHandler)System.Delegate.Combine( previousHandler, value ),
                            previousHandler );
                } while( currentHandler != previousHandler );
            }

            remove
            {
                EventHandler previousHandler;
                EventHandler currentHandler = this.dropdown_opened;
                do
                {
                    previousHandler = currentHandler;
                    currentHandler =
                        System.Threading.Interlocked
                            .CompareExchange<EventHandler>(
                            ref this.dropdown_opened,
                (EventHandler)System.Delegate.Remove( previousHandler, value ),
                            previousHandler );
                } while( currentHandler != previousHandler );
            }

        }

        /// <summary>
        /// Uses the same lock-free pattern over dropdown_closed.
        /// </summary>
        public event EventHandler DropDownClosed
        {
            add
            {
                EventHandler previousHandler;
                EventHandler currentHandler = this.dropdown_closed;
                do
                {
                    previousHandler = currentHandler;
                    currentHandler =
                        System.Threading.Interlocked.CompareExchange<EventHandler>(
                            ref this.dropdown_closed,
                (EventHandler)System.Delegate.Combine( previousHandler, value ),
                            previousHandler );
                } while( currentHandler != previousHandler );
            }

            remove
            {
                EventHandler previousHandler;
                EventHandler currentHandler = this.dropdown_closed;
                do
                {
                    previousHandler = currentHandler;
                    currentHandler =
                        System.Threading.Interlocked
                            .CompareExchange<EventHandler>(
                            ref this.dropdown_closed,
                (EventHandler)System.Delegate.Remove( previousHandler, value ),
                            previousHandler );
                } while( currentHandler != previousHandler );
            }

        }

        public Brush SelectedBrush
        {
            get
            {
                return GetValue( SelectedBrushProperty ) as
                Brush;
            }

            set
            {
                SetValue( SelectedBrushProperty, value );
            }

        }

        /// <summary>
        /// Runs only when the stored value actually changes, which stops the selection round trip
        /// with the combo box from looping.
        /// </summary>
        static private
        void SelectedBrushProperty_PropertyChanged
            (
            DependencyObject d,
            DependencyPropertyChangedEventArgs e )
        {
            BrushPickerDropDown
                brushPickerDropDown = d as BrushPickerDropDown;
            Brush newBrush = e.NewValue as Brush;
            // The cast result is used without a check, because the property is registered only on
            // this type.
            brushPickerDropDown.SelectBrush( newBrush );
        }

        public bool IsDropDownOpen
        {
            get
            {
                return (bool)GetValue( IsDropDownOpenProperty );
            }

            set
            {
                SetValue( IsDropDownOpenProperty, value );
            }

        }

        /// <summary>
        /// Forwards the new state to the combo box once the template exists; an earlier value is
        /// copied over at the end of OnApplyTemplate. The combo box's own open state does not flow
        /// back into this property.
        /// </summary>
        static private
        void IsDropDownOpenProperty_PropertyChanged
            (
            DependencyObject d,
            DependencyPropertyChangedEventArgs e )
        {
            BrushPickerDropDown brushPickerDropDown = d as
            BrushPickerDropDown;
            bool newIsDropDownOpened = (bool)e.NewValue;
            if( null != brushPickerDropDown.COMBO_BOX_EX )
                brushPickerDropDown.COMBO_BOX_EX.
                    IsDropDownOpen = newIsDropDownOpened;
        }

        /// <summary>
        /// The template must supply both named parts; the casts and member accesses that follow
        /// assume they exist.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            COMBO_BOX_EX = (ComboBoxEx)
                           GetTemplateChild( "PART_ComboBoxEx" );

            // A new list on every template application, seeded with the stock brushes so that
            // color matching in SelectBrush has something to compare against.
            items = new ObservableCollection<Brush>();

            foreach( SolidColorBrush brush in StockSolidBrushes.Brushes )
                items.Add( brush );

            COMBO_BOX_EX.ItemsSource = items;

            // A SelectedBrush set before the template existed only raised the event, because items
            // was null, so it is applied to the list here. This runs before SelectionChanged is
            // subscribed, so this first selection does not echo back through the handler.
            if( SelectedBrush != null )
                SelectBrush( SelectedBrush );

            COMBO_BOX_EX.SelectionChanged +=
                new SelectionChangedEventHandler( COMBO_BOX_EX_SelectionChanged );

            Button OpenColorPickerButton = (Button)
                                           GetTemplateChild( "PART_OpenColorPickerButton" );

            OpenColorPickerButton.Click +=
                new RoutedEventHandler( OpenColorPickerButton_Click );

            COMBO_BOX_EX.DropDownOpened +=
                new EventHandler( COMBO_BOX_EX_DropDownOpened );

            COMBO_BOX_EX.DropDownClosed +=
                new EventHandler( COMBO_BOX_EX_DropDownClosed );

            // Copies an IsDropDownOpen value set before the template was applied.
            COMBO_BOX_EX.IsDropDownOpen = IsDropDownOpen;
        }

        private
        void COMBO_BOX_EX_DropDownClosed
            (
            object sender, EventArgs e )
        {
            OnDropDownClosed();
        }

        private
        void COMBO_BOX_EX_DropDownOpened
            (
            object sender, EventArgs e )
        {
            OnDropDownOpened();
        }

        /// <summary>
        /// Writing SelectedBrush fires the property callback, which calls SelectBrush. That sets
        /// the same item again, so the value does not change and the round trip stops.
        /// </summary>
        private
        void COMBO_BOX_EX_SelectionChanged
            (
            object sender,
            SelectionChangedEventArgs e )
        {
            // Clearing the selection adds no items, so SelectedBrush keeps its value.
            if( e.AddedItems.Count > 0 )
                SelectedBrush =
                    (Brush)e.AddedItems[ 0 ];
        }

        /// <summary>
        /// Raises DropDownOpened with this control as sender, not the inner combo box.
        /// </summary>
        private
        void OnDropDownOpened()
        {
            if( dropdown_opened != null )
                dropdown_opened( this, new EventArgs() );
        }

        private
        void OnDropDownClosed()
        {
            if( dropdown_closed != null )
                dropdown_closed( this, new EventArgs() );
        }

        /// <summary>
        /// Seeds the picker with the current solid color, or with opaque mid-gray (alpha 255, RGB
        /// 128,128,128) when nothing is selected. For any other kind of brush the picker's own
        /// default color is kept.
        /// </summary>
        private
        void OpenColorPickerDialog()
        {
            ColorPicker color_picker =
                new ColorPicker();
            SolidColorBrush current_solid_color_brush =
                SelectedBrush as SolidColorBrush;

            if( current_solid_color_brush != null )
                color_picker.SelectedColor =
                    current_solid_color_brush.Color;

            else if( SelectedBrush == null )
                color_picker.SelectedColor =
                    Color.FromArgb( 255, 128, 128, 128 );

            // The window is shown without waiting; the result is handled in child_window_Closed.
            ChildWindow child_window =
                new ChildWindow();

            child_window.Content = color_picker;

            child_window.Closed +=
                new EventHandler( child_window_Closed );

            child_window.Show();
        }

        /// <summary>
        /// Reads the picker's color each time the window closes, whatever way it was closed, and
        /// wraps that color in a fresh brush.
        /// </summary>
        private
        void child_window_Closed
            (
            object sender, EventArgs e )
        {
            ChildWindow child_window = sender as
                                       ChildWindow;
            ColorPicker color_picker = child_window.Content as
                                       ColorPicker;
            Color newly_selected_color =
                color_picker.SelectedColor;

            // Goes straight to SelectBrush rather than through SelectedBrush. Setting the combo
            // box's SelectedItem inside SelectBrush can raise SelectionChanged, and that handler
            // then writes SelectedBrush in turn.
            SelectBrush( new SolidColorBrush(
                             newly_selected_color ) );
        }

        /// <summary>
        /// Matches by color, not by object. For example, a new SolidColorBrush with the same color
        /// as a stock item selects that stock instance and leaves the list as it is. An unmatched
        /// color replaces the previous custom entry and is appended.
        /// </summary>
        private
        void SelectBrush( Brush brush )
        {
            Brush found_brush = null;

            if( null != items )
            {
                SolidColorBrush check_scb =
                    brush as
                    SolidColorBrush;

                // Only solid brushes can match. Any other brush falls through to the append
                // branch.
                if( null != check_scb )
                    found_brush =
                        items
                            .Where
                            (
                                ( b ) =>
                                {
                                    if( b is SolidColorBrush )
                                    {
                                        SolidColorBrush scb =
                                            (SolidColorBrush)
                                            b;

                                        // The first item with an equal Color wins. This may be an
                                        // earlier custom entry if it shares the color.
                                        return scb.Color ==
                                        check_scb.Color;
                                    }

                                    return false;
                                }
                            )
                            .FirstOrDefault();

                if( null == found_brush )
                {
                    // The brush being replaced can be the currently selected item. Removing it
                    // happens before the new SelectedItem is set below.
                    if( null != selected_brush )
                        items.Remove( selected_brush );

                    items.Add( brush );

                    selected_brush = brush;

                    found_brush = brush;
                }

                // The selected item is the instance from the list, which may be a different object
                // from the brush argument.
                COMBO_BOX_EX.SelectedItem =
                    found_brush;
            }

            // Raised even before the template is applied. Subscribers receive the brush as passed
            // in, not the matched list item.
            OnSelectedBrushChanged( brush );
        }

        private
        void OpenColorPickerButton_Click
            (
            object sender,
            RoutedEventArgs e )
        {
            OpenColorPickerDialog();
        }

        private
        void OnSelectedBrushChanged
            (
            Brush brush )
        {
            if( selectedBrushChanged != null )
                selectedBrushChanged( this,
                new SelectedBrushEventArgs( brush ) );
        }

        /// <summary>
        /// Defaults to null; changes are routed to SelectBrush through the static callback.
        /// </summary>
        public static readonly DependencyProperty
            SelectedBrushProperty =
                DependencyProperty.Register
                (
                    "SelectedBrush",
                    typeof( Brush ),
                    typeof( BrushPickerDropDown ),
                    new PropertyMetadata( null,
                            SelectedBrushProperty_PropertyChanged )
                );

        /// <summary>
        /// Defaults to closed; changes are forwarded to the combo box once it exists.
        /// </summary>
        public static readonly DependencyProperty
            IsDropDownOpenProperty =
                DependencyProperty.Register
                (
                    "IsDropDownOpen",
                    typeof( bool ),
                    typeof( BrushPickerDropDown ),
                    new PropertyMetadata( false,
                            IsDropDownOpenProperty_PropertyChanged )
                );
    }

    /// <summary>
    /// Event data for SelectedBrushChanged. The brush is set once in the constructor and exposed as
    /// a read-only field.
    /// </summary>
    public class SelectedBrushEventArgs : EventArgs
    {
        public readonly Brush SelectedBrush;

        public SelectedBrushEventArgs( Brush selectedBrush )
        {
            SelectedBrush = selectedBrush;
        }
    }
}
