/*
 * Builds the visual tree for one update entry in code: a grid holding a coloured bar, a title and
 * details column, and an install and progress column, wrapped in a stack layout with its own name
 * scope. Item values are read through the grid's BindingContext, while font sizes and the install
 * command come from DetailContainer's BindingContext, so every item follows one page-level text
 * scale and shares one command. FindResource looks in the page's resources before the
 * application's, and OnPlatformMargin picks a margin for the running platform.
 */
using Prism.Navigation;
using Syncfusion.XForms.ProgressBar;
using Dordetro.Core.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Docunet.Views
{
    public partial class UpdatesDetailPage : ContentPage, IDestructible
    {
        /// <summary>
        /// Each call creates a fresh set of controls, bindings and name scope, so no control is
        /// shared between two items.
        /// </summary>
        private object LoadDataTemplate()
        {
            // The first column sizes to the colour bar, the middle column takes the remaining
            // width, and the last is fixed at 80 on phones and 160 on other idioms.
            var FrameTemplate = new Grid
            {
                StyleId = "UpdateItemTemplate",
                ColumnDefinitions =
                {
                    new ColumnDefinition{Width = new GridLength(0, GridUnitType.Auto) },
                    new ColumnDefinition(),
                    new ColumnDefinition{Width = Device.Idiom == TargetIdiom.Phone ? new GridLength(80) : new GridLength(160) },
                }
            };
            // A dynamic resource rather than a fixed colour, so a change to the
            // "webviewBackground" entry reaches items already on screen.
            FrameTemplate.SetDynamicResource(VisualElement.BackgroundColorProperty, "webviewBackground");

            var colourBar = new BoxView
            {
                Margin = new Thickness(4, 0),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.FillAndExpand,
                WidthRequest = 5
            };
            Grid.SetColumn(colourBar, 0);
            // Paths of the form "BindingContext.X" with the grid as source read the item through
            // the grid's context, so they follow whatever item the grid is given.
            colourBar.SetBinding(VisualElement.BackgroundColorProperty, new Binding("BindingContext.MandatoryOptionalColour", source: FrameTemplate));
            FrameTemplate.Children.Add(colourBar);

            var detailsStack = new StackLayout
            {
                Orientation = StackOrientation.Vertical
            };
            Grid.SetColumn(detailsStack, 1);

            var titleLabel = new Label
            {
                Margin = new Thickness(0, 4, 0, 0),
                LineBreakMode = LineBreakMode.WordWrap,
                VerticalTextAlignment = TextAlignment.Center
            };
            // The size comes from the page-level TextScaleFactor through a converter, so changing
            // the scale resizes every item at once; the title and update labels share one
            // converter and the details label uses the subtitle one.
            titleLabel.SetBinding(Label.FontSizeProperty, new Binding("BindingContext.TextScaleFactor", converter: (IValueConverter)FindResource("TitleTextSizeConverter"), source: DetailContainer));
            titleLabel.SetBinding(Label.TextProperty, new Binding("BindingContext.Title", source: FrameTemplate));
            titleLabel.SetBinding(Label.TextColorProperty, new Binding("BindingContext.TitleTextColour", source: FrameTemplate));
            detailsStack.Children.Add(titleLabel);

            var detailsLabel = new Label
            {
                StyleId = "DetailsLabel",
                Margin = new Thickness(0, 0, 0, 0),
                FontAttributes = FontAttributes.Italic,
                LineBreakMode = LineBreakMode.WordWrap,
                VerticalTextAlignment = TextAlignment.Center
            };
            detailsLabel.SetBinding(Label.FontSizeProperty, new Binding("BindingContext.TextScaleFactor", converter: (IValueConverter)FindResource("SubTitleTextSizeConverter"), source: DetailContainer));
            detailsLabel.SetBinding(Label.TextProperty, new Binding("BindingContext.DetailsText", source: FrameTemplate));
            detailsLabel.SetDynamicResource(Label.TextColorProperty, "inactiveText");
            detailsStack.Children.Add(detailsLabel);

            FrameTemplate.Children.Add(detailsStack);

            var updateStack = new StackLayout
            {
                Spacing = 0
            };
            Grid.SetColumn(updateStack, 2);

            var updateLabel = new Label
            {
                Margin = OnPlatformMargin(new Thickness(0, 4, 4, 0), new Thickness(0, 4, 4, 0), new Thickness(0, 4, 20, 0)),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.End,
                LineBreakMode = LineBreakMode.NoWrap,
                VerticalOptions = LayoutOptions.Start,
                VerticalTextAlignment = TextAlignment.Center
            };
            updateLabel.SetBinding(Label.FontSizeProperty, new Binding("BindingContext.TextScaleFactor", converter: (IValueConverter)FindResource("TitleTextSizeConverter"), source: DetailContainer));
            updateLabel.SetBinding(Label.TextProperty, new Binding("BindingContext.UpdateLabel", source: FrameTemplate));
            updateLabel.SetDynamicResource(Label.TextColorProperty, "activeHighlight");

            var installTap = new TapGestureRecognizer();
            // The command is taken from the page's context while the parameter is the item itself,
            // so the single shared command receives the update that was tapped.
            installTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.AttemptInstallCommand", source: DetailContainer));
            installTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("BindingContext", source: FrameTemplate));
            updateLabel.GestureRecognizers.Add(installTap);
            updateLabel.Effects.Add(new HandEffect());
            updateStack.Children.Add(updateLabel);

            var progressBar = new SfLinearProgressBar
            {
                Margin = OnPlatformMargin(new Thickness(0, 4, 4, 4), new Thickness(0, 4, 4, 4), new Thickness(0, 4, 20, 4)),
                AnimationDuration = 50,
                BackgroundColor = Color.LightGray,
                HeightRequest = 5,
                IndeterminateAnimationDuration = 333,
                IndeterminateEasingEffect = IndeterminateEasingEffects.BounceOut,
                Maximum = 1,
                Minimum = 0,
                VerticalOptions = LayoutOptions.Center
            };
            // These three bindings have no explicit source, so they resolve against the progress
            // bar's inherited BindingContext, the item. With Minimum 0 and Maximum 1,
            // DownloadPercent is read as a fraction: 0.25 fills a quarter of the bar.
            progressBar.SetBinding(ProgressBarBase.IsIndeterminateProperty, new Binding("Waiting"));
            progressBar.SetBinding(VisualElement.OpacityProperty, new Binding("ShowProgressBar"));
            progressBar.SetBinding(ProgressBarBase.ProgressProperty, new Binding("DownloadPercent"));
            updateStack.Children.Add(progressBar);

            var progressLabel = new Label
            {
                Margin = OnPlatformMargin(new Thickness(0, 4, 4, 4), new Thickness(0, 4, 4, 4), new Thickness(0, 4, 20, 4)),
                FontSize = 10,
                HorizontalTextAlignment = TextAlignment.Center,
                LineBreakMode = LineBreakMode.NoWrap,
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            // The text is bound separately from the bar, so the item can show progress text while
            // the bar is hidden or indeterminate.
            progressLabel.SetBinding(Label.TextProperty, new Binding("BindingContext.DownloadProgressText", source: FrameTemplate));
            progressLabel.SetDynamicResource(Label.TextColorProperty, "activeText");
            updateStack.Children.Add(progressLabel);

            FrameTemplate.Children.Add(updateStack);

            var container = new StackLayout
            {
                Spacing = 0
            };
            // Giving each container its own scope lets every item register the same names,
            // "UpdateItemTemplate" and "DetailsLabel", without clashing, and those names match the
            // StyleIds set above.
            var nameScope = new NameScope();
            NameScope.SetNameScope(container, nameScope);
            ((INameScope)nameScope).RegisterName("UpdateItemTemplate", FrameTemplate);
            ((INameScope)nameScope).RegisterName("DetailsLabel", detailsLabel);
            container.Children.Add(FrameTemplate);

            return container;
        }

        private object FindResource(string key)
        {
            // Resources is checked for null first, so a page without its own dictionary falls
            // straight through to the application's.
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                return value;
            }
            // The ResourceDictionary indexer throws KeyNotFoundException when the key is absent,
            // so a converter key missing from both dictionaries fails while the template is being
            // built.
            return Application.Current.Resources[key];
        }

        private static Thickness OnPlatformMargin(Thickness iOS, Thickness android, Thickness uwp)
        {
            // At every call site here the iOS and Android values are equal and the UWP value adds
            // 20 to the right margin; any other platform gets a zero Thickness.
            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    return iOS;
                case Device.Android:
                    return android;
                case Device.UWP:
                    return uwp;
                default:
                    return new Thickness();
            }
        }
    }
}
