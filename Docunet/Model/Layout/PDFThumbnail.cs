/*
 * Holds one thumbnail's index, code, image source, cancellation token source and loaded flag, and
 * raises a change notification only for Source, and only on request.
 */
using System.ComponentModel;
using System.Threading;

namespace Docunet.Model.Layout
{
    public class PDFThumbnail : INotifyPropertyChanged
    {
        public PDFThumbnail(int index, string code)
        {
            Code = code;
            Index = index;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string Code { get; set; }

        public int Index { get; set; }

        public Xamarin.Forms.ImageSource Source { get; set; }

        public CancellationTokenSource TokenSource { get; set; }

        public bool IsLoaded { get; set; }

        /// <summary>
        /// Assigning Source raises no event by itself, so callers invoke this afterwards to let
        /// bindings reload the image.
        /// </summary>
        internal void Notify()
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Source)));
        }
    }
}
