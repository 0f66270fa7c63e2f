/*
 * Builds the list cell for one install or update item in code rather than XAML: a three-column
 * grid with a coloured priority bar, a title and details text stack, and an install column with a
 * tappable label, a progress bar and progress text. Item-level values bind to the cell's own
 * binding context, either directly or through the grid's BindingContext, while the text scale
 * factor and the install command come from the BindingContext of the page element named
 * DetailContainer. FindResource supplies the value converters, and PlatformMargin picks
 * per-platform margins.
 */
using Prism.Navigation;
using Syncfusion.XForms.ProgressBar;
using Dordetro.Core.Effects;
using Dordetro.Core.Extensions;
using Dordetro.Core.Utilities;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace Docunet.Views
{
    public partial class InstallsDetailPage : ContentPage, IDestructible
    {
        /// <summary>
        /// Returns a fresh ViewCell on each call, so every row gets its own controls and name
        /// scope. It needs an element named DetailContainer to already be registered in the page's
        /// name scope.
        /// </summary>
        private object LoadDataTemplate()
        {
            var cell = new ViewCell();
            var grid = new Grid { StyleId = "UpdateItemTemplate" };
            var detailsLabel = new Label { StyleId = "DetailsLabel" };

            // Giving the cell its own name scope lets the grid and details label be found by name
            // inside this cell without clashing with the same names in other rows.
            INameScope nameScope = new NameScope();
            NameScope.SetNameScope(cell, nameScope);
            nameScope.RegisterName("UpdateItemTemplate", grid);
            nameScope.RegisterName("DetailsLabel", detailsLabel);

            var detailContainer = this.FindByName<Element>("DetailContainer");

            grid.SetDynamicResource(VisualElement.BackgroundColorProperty, "webviewBackground");
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            // The install column is 80 units wide on phones and 160 on every other idiom. The
            // first column sizes to the bar, and the middle column takes the remaining width.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = Device.Idiom == TargetIdiom.Phone ? 80 : 160 });

            var priorityBar = new BoxView
            {
                Margin = new Thickness(4, 0),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.FillAndExpand,
                WidthRequest = 5
            };
            Grid.SetColumn(priorityBar, 0);
            // The grid inherits the cell's binding context, so this path reads
            // MandatoryOptionalColour from the same item the row shows.
            priorityBar.SetBinding(VisualElement.BackgroundColorProperty, new Binding("BindingContext.MandatoryOptionalColour", source: grid));
            grid.Children.Add(priorityBar);

            var titleStack = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Spacing = 0
            };
            Grid.SetColumn(titleStack, 1);

            var titleLabel = new Label
            {
                Margin = new Thickness(0, 5, 0, 0),
                LineBreakMode = LineBreakMode.WordWrap,
                VerticalTextAlignment = TextAlignment.Center
            };
            // The font size follows the page-level TextScaleFactor rather than the item's, passed
            // through TitleTextSizeConverter.
            titleLabel.SetBinding(Label.FontSizeProperty, new Binding("BindingContext.TextScaleFactor",
                converter: (IValueConverter)FindResource("TitleTextSizeConverter"), source: detailContainer));
            titleLabel.SetBinding(Label.HorizontalTextAlignmentProperty, new Binding("TitleTextAlignment"));
            titleLabel.SetBinding(Label.TextProperty, new Binding("Title"));
            titleLabel.SetDynamicResource(Label.TextColorProperty, "activeText");
            titleStack.Children.Add(titleLabel);

            detailsLabel.Margin = new Thickness(0, 0, 0, 0);
            detailsLabel.FontAttributes = FontAttributes.Italic;
            // With no source given, this path resolves TextScaleFactor against the item itself,
            // not against DetailContainer as the title does.
            detailsLabel.SetBinding(Label.FontSizeProperty, new Binding("TextScaleFactor",
                converter: (IValueConverter)FindResource("SubTitleTextSizeConverter")));
            detailsLabel.LineBreakMode = LineBreakMode.WordWrap;
            detailsLabel.SetBinding(Label.TextProperty, new Binding("DetailsText"));
            detailsLabel.SetDynamicResource(Label.TextColorProperty, "inactiveText");
            detailsLabel.VerticalTextAlignment = TextAlignment.Center;
            titleStack.Children.Add(detailsLabel);

            grid.Children.Add(titleStack);

            var installStack = new StackLayout { Spacing = 0 };
            Grid.SetColumn(installStack, 2);

            var installLabel = new Label
            {
                Margin = PlatformMargin(new Thickness(0, 4, 5, 0), new Thickness(0, 4, 5, 0), new Thickness(0, 4, 20, 0)),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.End,
                LineBreakMode = LineBreakMode.NoWrap,
                VerticalTextAlignment = TextAlignment.Center
            };
            installLabel.SetBinding(Label.FontSizeProperty, new Binding("BindingContext.TextScaleFactor",
                converter: (IValueConverter)FindResource("GroupTextSizeConverter"), source: detailContainer));
            installLabel.SetBinding(Label.TextProperty, new Binding("BindingContext.InstallLabel", source: grid));
            installLabel.SetDynamicResource(Label.TextColorProperty, "activeHighlight");

            var installTap = new TapGestureRecognizer();
            // The command lives on the page-level context, while the parameter bound next is the
            // row's item, so one shared command learns which item was tapped.
            installTap.SetBinding(TapGestureRecognizer.CommandProperty,
                new Binding("BindingContext.DocunetUpdateService.AttemptInstallCommand", source: detailContainer));
            installTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("BindingContext", source: grid));
            installLabel.GestureRecognizers.Add(installTap);
            installLabel.Effects.Add(new HandEffect());
            installStack.Children.Add(installLabel);

            var progressBar = new SfLinearProgressBar
            {
                Margin = PlatformMargin(new Thickness(0, 4, 4, 0), new Thickness(0, 4, 4, 0), new Thickness(0, 4, 20, 0)),
                AnimationDuration = 50,
                BackgroundColor = Color.LightGray,
                HeightRequest = 5,
                IndeterminateAnimationDuration = 1000,
                IndeterminateEasingEffect = IndeterminateEasingEffects.Cubic,
                Maximum = 1,
                Minimum = 0,
                VerticalOptions = LayoutOptions.Center
            };
            // Hiding the bar through opacity keeps its row in the stack, so the label and progress
            // text do not shift when it appears.
            progressBar.SetBinding(VisualElement.OpacityProperty, new Binding("ShowProgressBar"));
            // Because Minimum is 0 and Maximum is 1, DownloadPercent is read as a fraction. For
            // example, 0.25 fills a quarter of the bar.
            progressBar.SetBinding(ProgressBarBase.ProgressProperty, new Binding("DownloadPercent"));
            installStack.Children.Add(progressBar);

            var progressLabel = new Label
            {
                Margin = PlatformMargin(new Thickness(0, 4, 5, 4), new Thickness(0, 4, 5, 4), new Thickness(0, 4, 20, 4)),
                FontSize = 10,
                HorizontalTextAlignment = TextAlignment.Center,
                LineBreakMode = LineBreakMode.NoWrap,
                VerticalTextAlignment = TextAlignment.Center
            };
            Grid.SetColumn(progressLabel, 2);
            progressLabel.SetBinding(Label.TextProperty, new Binding("DownloadProgressText"));
            progressLabel.SetDynamicResource(Label.TextColorProperty, "activeText");
            installStack.Children.Add(progressLabel);

            grid.Children.Add(installStack);

            cell.View = grid;
            return cell;
        }

        /// <summary>
        /// Page resources take precedence. A key missing there falls back to the application
        /// dictionary, whose indexer throws if the key is absent there too.
        /// </summary>
        private object FindResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            return Application.Current.Resources[key];
        }

        /// <summary>
        /// In this file the iOS and Android arguments are always equal. Only UWP differs, with a
        /// 20-unit right margin instead of 4 or 5.
        /// </summary>
        private static Thickness PlatformMargin(Thickness iOS, Thickness android, Thickness uwp)
        {
            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    return iOS;
                case Device.Android:
                    return android;
                case Device.UWP:
                    return uwp;
                default:
                    // Any other platform gets a zero margin on all sides.
                    return default(Thickness);
            }
        }
    }
}
