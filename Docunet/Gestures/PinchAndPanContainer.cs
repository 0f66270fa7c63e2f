using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Docunet.Gestures
{
    /// <summary>
    /// Shows ImageSource and lets the user zoom it (pinch, or ZoomIn / ZoomOut in steps) between
    /// 1x and 4x, pan it while zoomed (the image edges stay inside the view), and rotate it by a
    /// quarter turn.
    /// </summary>
    public class PinchAndPanContainer : ContentView
    {
        public static readonly BindableProperty ImageSourceProperty = BindableProperty.Create(nameof(ImageSource), typeof(ImageSource), typeof(PinchAndPanContainer), null,
            propertyChanged: (b, o, n) => ((PinchAndPanContainer)b).OnImageSourceChanged((ImageSource)n));

        private const double MinScale = 1;
        private const double MaxScale = 4;
        private const double ScaleStep = 0.5;

        private readonly Image image = new Image { Aspect = Aspect.AspectFit };
        private double startScale = 1;
        private double startX;
        private double startY;

        public PinchAndPanContainer()
        {
            IsClippedToBounds = true;
            Content = image;
            var pinch = new PinchGestureRecognizer();
            pinch.PinchUpdated += OnPinchUpdated;
            GestureRecognizers.Add(pinch);
            var pan = new PanGestureRecognizer();
            pan.PanUpdated += OnPanUpdated;
            GestureRecognizers.Add(pan);
        }

        public ImageSource ImageSource
        {
            get => (ImageSource)GetValue(ImageSourceProperty);
            set => SetValue(ImageSourceProperty, value);
        }

        public void ZoomIn() => SetScale(image.Scale + ScaleStep);

        public void ZoomOut() => SetScale(image.Scale - ScaleStep);

        public void ResetZoom() => SetScale(MinScale);

        /// <summary>
        /// Turns the image a quarter turn clockwise.
        /// </summary>
        public Task RotateTo() => image.RotateTo(image.Rotation + 90, 250);

        private void OnImageSourceChanged(ImageSource source)
        {
            image.Source = source;
            image.Rotation = 0;
            ResetZoom();
        }

        private void SetScale(double scale)
        {
            image.Scale = Math.Max(MinScale, Math.Min(MaxScale, scale));
            SetTranslation(image.TranslationX, image.TranslationY);
        }

        /// <summary>
        /// Keeps the zoomed image covering the view: each offset is limited to the overhang, half
        /// the size times (scale - 1), so at 1x the image is centred.
        /// </summary>
        private void SetTranslation(double x, double y)
        {
            double maxX = Math.Max(0, Width) * (image.Scale - 1) / 2;
            double maxY = Math.Max(0, Height) * (image.Scale - 1) / 2;
            image.TranslationX = Math.Max(-maxX, Math.Min(maxX, x));
            image.TranslationY = Math.Max(-maxY, Math.Min(maxY, y));
        }

        private void OnPinchUpdated(object sender, PinchGestureUpdatedEventArgs e)
        {
            if (e.Status == GestureStatus.Started)
            {
                startScale = image.Scale;
            }
            else if (e.Status == GestureStatus.Running)
            {
                // e.Scale is relative to the previous update.
                SetScale(image.Scale + (e.Scale - 1) * startScale);
            }
        }

        private void OnPanUpdated(object sender, PanUpdatedEventArgs e)
        {
            if (e.StatusType == GestureStatus.Started)
            {
                startX = image.TranslationX;
                startY = image.TranslationY;
            }
            else if (e.StatusType == GestureStatus.Running)
            {
                SetTranslation(startX + e.TotalX, startY + e.TotalY);
            }
        }
    }
}
