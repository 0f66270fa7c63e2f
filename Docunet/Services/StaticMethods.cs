/*
 * Shared helpers for platform-specific image paths and for placing a view in page coordinates by
 * summing the offsets of its ancestors.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Docunet.Model.Documents;
using System.Runtime.CompilerServices;
using Xamarin.Essentials;
using Docunet.Views;
using Newtonsoft.Json;
using Prism.Unity;
using Prism.Ioc;
using Prism.Common;
using Dordetro.Core.Utilities;
using Application = Xamarin.Forms.Application;

namespace Docunet.Services
{
    public static class StaticMethods
    {
        /// <summary>
        /// On UWP images live under an images/ folder, so the name gets that prefix; other
        /// platforms use the bare name.
        /// </summary>
        public static string GetImagePath(string imageName)
        {
            string imagePath = string.Empty;

            if (Device.RuntimePlatform == Device.UWP)
            {
                imagePath = "images/";
            }

            imagePath += imageName;

            return imagePath;
        }

        public enum ScreenSplitMode { Regular = 1, Compact = 2 }

        /// <summary>
        /// Adds each ancestor's X and Y to the view's own position, subtracts scroll offsets, and
        /// stops below the App. Every ancestor up to the App must be a VisualElement, or the cast
        /// throws. On iOS the MainPage's Y is skipped.
        /// </summary>
        public static (double x, double y) GetScreenCoordinates(VisualElement view)
        {
            double coordX = view.X;
            double coordY = view.Y;

            if (view.Parent.GetType() != typeof(App))   //needs to stop at the view with no parent
            {
                VisualElement nextParent = (VisualElement)view.Parent;

                while (nextParent != null)
                {
                    coordX += nextParent.X;
                    
                    if(!(nextParent is MainPage) || Device.RuntimePlatform != Device.iOS)
                    {
                        coordY += nextParent.Y;
                    }

                    if(nextParent is ScrollView scrollView)
                    {
                        coordY -= scrollView.ScrollY;
                        coordX -= scrollView.ScrollX;
                    }

                    if (nextParent.Parent.GetType() == typeof(App))
                    {
                        nextParent = null;
                    }
                    else
                    {
                        nextParent = (VisualElement)nextParent.Parent;
                    }
                }
            }
            return (coordX, coordY);
        }

    }



}
