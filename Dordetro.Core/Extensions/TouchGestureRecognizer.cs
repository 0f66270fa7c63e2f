/*
 * Gesture recognizer element exposing TouchDown, TouchUp and Clear delegate fields; it holds no
 * logic itself.
 */
using System;
using System.ComponentModel;
using Xamarin.Forms;

namespace Dordetro.Core.Extensions
{
    public class TouchGestureRecognizer : Element, IGestureRecognizer, INotifyPropertyChanged
    {
        public Action TouchDown;
        public Action TouchUp;
        public Action Clear;
    }
}
