/*
 * Hosts a printable page of four flashcards, each with a front slot and a back slot.
 * InitializeComponent loads the page layout once and binds the root grid and the eight named
 * content controls to fields. Navigating to the page does nothing extra.
 */
namespace ArtHistoryFlashcards {
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.CompilerServices;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Media.Animation;
    using System.Windows.Navigation;
    
    
    public class Print4 : Page {
        
        internal Grid LayoutRoot;
        
        internal ContentControl card1front;
        
        internal ContentControl card1back;
        
        internal ContentControl card2front;
        
        internal ContentControl card2back;
        
        internal ContentControl card3front;
        
        internal ContentControl card3back;
        
        internal ContentControl card4front;
        
        internal ContentControl card4back;
        
        private bool contentLoaded;
        
        public Print4() {
            this.InitializeComponent();
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnNavigatedTo(NavigationEventArgs e) {
        }
        
        /// <summary>
        /// The contentLoaded flag turns repeat calls into no-ops, so the XAML is loaded and the
        /// fields are looked up only once.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent() {
            if (this.contentLoaded) {
                return;
            }
            this.contentLoaded = true;
            System.Windows.Application.LoadComponent(this, new System.Uri("/ArtHistoryFlashcards;component/Print4.xaml", System.UriKind.Relative));
            this.LayoutRoot = ((Grid)(this.FindName("LayoutRoot")));
            this.card1front = ((ContentControl)(this.FindName("card1front")));
            this.card1back = ((ContentControl)(this.FindName("card1back")));
            this.card2front = ((ContentControl)(this.FindName("card2front")));
            this.card2back = ((ContentControl)(this.FindName("card2back")));
            this.card3front = ((ContentControl)(this.FindName("card3front")));
            this.card3back = ((ContentControl)(this.FindName("card3back")));
            this.card4front = ((ContentControl)(this.FindName("card4front")));
            this.card4back = ((ContentControl)(this.FindName("card4back")));
        }
    }
}
