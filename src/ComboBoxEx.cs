/*
 * Extends the combo box with two dependency properties, PopupContent and PopupContentTemplate,
 * that styles or XAML can set and bind. The static constructor registers both properties before
 * any instance exists. The CLR wrappers only read and write the stored values, and neither change
 * callback does any work.
 */
namespace ArtHistoryFlashcards {
    using System;
    using System.Runtime.CompilerServices;
    using System.Windows;
    using System.Windows.Automation.Peers;
    using System.Windows.Browser;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    
    
    public class ComboBoxEx : ComboBox {
        
        public static readonly DependencyProperty PopupContentProperty;
        
        public static readonly DependencyProperty PopupContentTemplateProperty;
        
        public object PopupContent {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get {
                return this.GetValue(PopupContentProperty);
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set {
                this.SetValue(PopupContentProperty, value);
            }
        }

        /// <summary>
        /// Called on each change of PopupContent; its empty body means a change triggers no extra
        /// work.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void OnPopupContentChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e) {
        }

        public DataTemplate PopupContentTemplate {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get {
                // A stored value that is not a DataTemplate reads back as null because of the as
                // cast.
                return this.GetValue(PopupContentTemplateProperty) as DataTemplate;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set {
                this.SetValue(PopupContentTemplateProperty, value);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void OnPopupContentTemplateChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e) {
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        static ComboBoxEx() {
            // Both properties default to null and are registered with ComboBoxEx as owner, so they
            // exist only on this type and its subclasses.
            ComboBoxEx.PopupContentProperty = DependencyProperty.Register("PopupContent", typeof(System.Object), typeof(ComboBoxEx), new PropertyMetadata(null, new PropertyChangedCallback(ComboBoxEx.OnPopupContentChanged)));
            ComboBoxEx.PopupContentTemplateProperty = DependencyProperty.Register("PopupContentTemplate", typeof(DataTemplate), typeof(ComboBoxEx), new PropertyMetadata(null, new PropertyChangedCallback(ComboBoxEx.OnPopupContentTemplateChanged)));
        }
    }
}
