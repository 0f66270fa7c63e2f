/*
 * A Xamarin.Forms Frame subclass adding no behaviour of its own.
 */
using Xamarin.Forms;

namespace Dordetro.Core.Extensions
{
    public class BorderButtonFrame : Frame
    {
        public BorderButtonFrame() : base()
        {
        }
    }
}
