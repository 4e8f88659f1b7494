/*
 * Control that accepts files dropped onto it and imports each GIF, JPEG or PNG file as an image
 * through the main content on the shared App instance; other files are skipped.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Controls.Primitives;
using System.IO;
using Telerik.Windows.Controls;
using VideoPlayer;
using System.Windows.Browser;
using Telerik.Windows.Controls.Navigation;
using System.Windows.Automation.Peers;
using System.Windows.Automation;
using System.Xml.XPath;
using System.Runtime.CompilerServices;

namespace ArtHistoryFlashcards
{
    public class CardFaceControl : Control
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnDrop(DragEventArgs e)
        {
            base.OnDrop(e);

            var dataObject = e.Data;
            var fileNames = (FileInfo[])dataObject.GetData(DataFormats.FileDrop);

            for (int i = 0; i < fileNames.Length; i++)
            {
                var fileName = fileNames[i];

                if (IsSupported(fileName.Extension))
                {
                    // Each supported file is opened for reading, and the resulting stream goes to
                    // ImportImage, one call per file in drop order.
                    App.Instance.MainContent.ImportImage(fileName.OpenRead());
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool IsSupported(string extension)
        {
            // The comparison ignores case, so ".JPG" and ".Png" pass; the extension includes its
            // leading dot.
            return extension.Equals(".gif", StringComparison.InvariantCultureIgnoreCase) ||
                   extension.Equals(".jpg", StringComparison.InvariantCultureIgnoreCase) ||
                   extension.Equals(".jpeg", StringComparison.InvariantCultureIgnoreCase) ||
                   extension.Equals(".png", StringComparison.InvariantCultureIgnoreCase);
        }
    }
}
