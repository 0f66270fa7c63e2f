/*
 * Builds the search pane's visual tree in code. It creates the named controls and registers them
 * in the page's name scope, puts templates, a template selector and converters into page
 * resources, then fills a seven-row grid and sets it as Content. The grid holds a heading, a pin
 * icon, a search entry with filter buttons and two switches, the results list, an activity
 * indicator, a no-results label and Previous/Next buttons. The entry's Completed event and each
 * switch's StateChanged event run PerformSearchCommand.
 */
namespace Docunet.Views.TabbedPages {
    using System.Collections.Generic;
    using Xamarin.Forms;
    using Prism.Mvvm;
    using Docunet.Behaviours;
    using Docunet.Converters;
    using Docunet.Selectors;
    using Docunet.Views.Custom;
    using Dordetro.Core.Converters;
    using Dordetro.Core.Extensions;
    using Dordetro.Core.Utilities.Fonts;
    using Syncfusion.ListView.XForms;
    using Syncfusion.XForms.Buttons;
    using Syncfusion.XForms.TextInputLayout;

    public partial class SearchPage : ContentPage, IActiveAware, Prism.Navigation.IDestructible {

        private BorderGrid SearchGrid;
        private LeftAlignedEntry SearchTableContentEntry;
        private ButtonGroupView SearchSelectButtonGroup;
        private SfListView SearchResultsData;
        private DataTemplate LeftSwipeNewTabTemplate;
        private ActivityIndicator SearchActivityIndicator;
        private Button PreviousButton;
        private Button NextButton;

        /// <summary>
        /// Each template loader gets its parentValues only after its DataTemplate exists, because
        /// each array holds that template.
        /// </summary>
        private void InitializeComponent() {
            SearchGrid = new BorderGrid();
            SearchTableContentEntry = new LeftAlignedEntry();
            SearchSelectButtonGroup = new ButtonGroupView();
            SearchResultsData = new SfListView();
            var leftSwipeLoader = new LeftSwipeNewTabTemplateLoader { root = this };
            LeftSwipeNewTabTemplate = new DataTemplate(leftSwipeLoader.LoadDataTemplate);
            leftSwipeLoader.parentValues = new object[] { LeftSwipeNewTabTemplate, SearchResultsData, SearchGrid, this };
            SearchActivityIndicator = new ActivityIndicator();
            PreviousButton = new Button();
            NextButton = new Button();

            Xamarin.Forms.Internals.INameScope nameScope = Xamarin.Forms.Internals.NameScope.GetNameScope(this) ?? new Xamarin.Forms.Internals.NameScope();
            Xamarin.Forms.Internals.NameScope.SetNameScope(this, nameScope);
            RegisterElementName(nameScope, "SearchGrid", SearchGrid);
            RegisterElementName(nameScope, "SearchTableContentEntry", SearchTableContentEntry);
            RegisterElementName(nameScope, "SearchSelectButtonGroup", SearchSelectButtonGroup);
            RegisterElementName(nameScope, "SearchResultsData", SearchResultsData);
            nameScope.RegisterName("LeftSwipeNewTabTemplate", LeftSwipeNewTabTemplate);
            RegisterElementName(nameScope, "SearchActivityIndicator", SearchActivityIndicator);
            RegisterElementName(nameScope, "PreviousButton", PreviousButton);
            RegisterElementName(nameScope, "NextButton", NextButton);

            SetValue(Page.TitleProperty, "");
            SetValue(Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.UseSafeAreaProperty, true);
            SetValue(ViewModelLocator.AutowireViewModelProperty, (bool?)true);
            SetDynamicResource(VisualElement.BackgroundColorProperty, "webviewBackground");
            this.SetBinding(Page.IconProperty, "CurrentIcon");

            var searchGroupHeaderTemplate = CreateSearchGroupHeaderTemplate();
            Resources.Add("SearchGroupHeaderTemplate", searchGroupHeaderTemplate);

            var searchItemLoader = new SearchItemTemplateLoader { root = this };
            var searchItemTemplate = new DataTemplate(searchItemLoader.LoadDataTemplate);
            searchItemLoader.parentValues = new object[] { searchItemTemplate, this };
            Resources.Add("SearchItemTemplate", searchItemTemplate);

            var searchItemUwpLoader = new SearchItemTemplateUwpLoader { root = this };
            var searchItemTemplateUwp = new DataTemplate(searchItemUwpLoader.LoadDataTemplate);
            searchItemUwpLoader.parentValues = new object[] { searchItemTemplateUwp, this };
            Resources.Add("SearchItemTemplateUWP", searchItemTemplateUwp);

            var searchMoreTemplate = CreateShowMoreTemplate();
            Resources.Add("SearchMoreTemplate", searchMoreTemplate);

            var searchLessLoader = new ShowLessItemTemplate { root = this };
            var searchLessTemplate = new DataTemplate(searchLessLoader.LoadDataTemplate);
            searchLessLoader.parentValues = new object[] { searchLessTemplate, this };
            Resources.Add("SearchLessTemplate", searchLessTemplate);

            var searchTemplateSelector = new SearchTemplateSelector();
            searchTemplateSelector.SearchItemTemplate = searchItemTemplate;
            searchTemplateSelector.SearchItemTemplateUWP = searchItemTemplateUwp;
            searchTemplateSelector.SearchLessTemplate = searchLessTemplate;
            searchTemplateSelector.SearchMoreTemplate = searchMoreTemplate;
            Resources.Add("SearchTemplateSelector", searchTemplateSelector);

            var isPinnedToImageConverter = new IsPinnedToImageConverter();
            Resources.Add("SearchGroupTableTitleConverter", new SearchGroupTableTitleConverter());
            Resources.Add("IsPinnedToImageConverter", isPinnedToImageConverter);
            Resources.Add("EnableSearchButtonsConverter", new EnableSearchButtonsConverter());
            Resources.Add("SearchButtonsColourConverter", new SearchButtonsColourConverter());
            Resources.Add("InverseBooleanConverter", new InverseBooleanConverter());
            Resources.Add("EqualityConverter", new EqualityConverter());

            var borderButtonPadding = new OnPlatform<Thickness>();
            borderButtonPadding.Platforms.Add(new On { Platform = new List<string> { "Android" }, Value = new Thickness(10, 10, 10, 10) });
            borderButtonPadding.Platforms.Add(new On { Platform = new List<string> { "UWP" }, Value = new Thickness(5, 5, 5, 5) });
            borderButtonPadding.Platforms.Add(new On { Platform = new List<string> { "iOS" }, Value = new Thickness(5, 5, 5, 5) });
            Resources.Add("BorderButtonPadding", borderButtonPadding);

            SearchGrid.SetDynamicResource(BorderGrid.BorderColorProperty, "separator");
            SearchGrid.SetValue(BorderGrid.BorderWidthProperty, new Thickness(0, 1, 0, 0));
            SearchGrid.ColumnDefinitions = new ColumnDefinitionCollection {
                new ColumnDefinition { Width = GridLength.Star },
                new ColumnDefinition { Width = 48 }
            };
            SearchGrid.ColumnSpacing = 0;
            SearchGrid.RowDefinitions = new RowDefinitionCollection {
                new RowDefinition { Height = 46 },
                new RowDefinition { Height = GridLength.Auto },
                new RowDefinition { Height = GridLength.Star },
                new RowDefinition { Height = GridLength.Auto },
                new RowDefinition { Height = GridLength.Auto },
                new RowDefinition { Height = GridLength.Star },
                new RowDefinition { Height = GridLength.Auto }
            };
            SearchGrid.RowSpacing = 0;

            var heading = new Label {
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.Center,
                Text = "Search",
                VerticalTextAlignment = TextAlignment.Center
            };
            Grid.SetRow(heading, 0);
            Grid.SetColumn(heading, 0);
            Grid.SetColumnSpan(heading, 2);
            heading.SetDynamicResource(Label.TextColorProperty, "activeText");
            SearchGrid.Children.Add(heading);

            var pinImage = new Image {
                HeightRequest = 32,
                WidthRequest = 32,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetRow(pinImage, 0);
            Grid.SetColumn(pinImage, 1);
            pinImage.SetBinding(VisualElement.IsVisibleProperty, "LayoutService.PinIsVisible");
            pinImage.SetBinding(VisualElement.OpacityProperty, "LayoutService.LeftPinOpacity");
            pinImage.SetBinding(Image.SourceProperty, new Binding("LayoutService.IsPinned", converter: isPinnedToImageConverter));
            var pinTapGesture = new TapGestureRecognizer();
            pinTapGesture.SetBinding(TapGestureRecognizer.CommandProperty, "DocunetWebViewService.PinOrUnpinLeftPaneCommand");
            pinImage.GestureRecognizers.Add(pinTapGesture);
            SearchGrid.Children.Add(pinImage);

            var searchLayout = new StackLayout {
                Orientation = StackOrientation.Vertical,
                Spacing = 0
            };
            Grid.SetRow(searchLayout, 1);
            Grid.SetColumn(searchLayout, 0);
            Grid.SetColumnSpan(searchLayout, 2);

            var searchInputLayout = new SfTextInputLayout {
                ContainerType = ContainerType.Outlined,
                Hint = "Search documents ...",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                LeadingViewPosition = ViewPosition.Inside,
                ShowHelperText = false
            };
            searchInputLayout.SetDynamicResource(SfTextInputLayout.ContainerBackgroundColorProperty, "activeTabBackground");
            searchInputLayout.SetDynamicResource(SfTextInputLayout.FocusedColorProperty, "inactiveText");
            searchInputLayout.SetDynamicResource(SfTextInputLayout.UnfocusedColorProperty, "inactiveText");

            var searchIconLabel = new Label {
                FontFamily = FontUtils.FontAwesome,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                Text = "\uF002"
            };
            searchIconLabel.SetDynamicResource(Label.TextColorProperty, "inactiveText");
            searchInputLayout.LeadingView = searchIconLabel;

            SearchTableContentEntry.BackgroundColor = Color.Transparent;
            SearchTableContentEntry.ClearButtonVisibility = ClearButtonVisibility.WhileEditing;
            SearchTableContentEntry.HorizontalTextAlignment = TextAlignment.Start;
            SearchTableContentEntry.SetBinding(Entry.TextProperty, "DocumentSearchString");
            SearchTableContentEntry.SetDynamicResource(Entry.TextColorProperty, "activeText");
            SearchTableContentEntry.FontSize = ProvideNamedSize(DordetroNamedSize.Small, "Entry");
            SearchTableContentEntry.Behaviors.Add(CreatePerformSearchBehavior("Completed"));
            SearchTableContentEntry.Keyboard = Keyboard.Create(KeyboardFlags.None);
            searchInputLayout.InputView = SearchTableContentEntry;
            searchLayout.Children.Add(searchInputLayout);

            SearchSelectButtonGroup.Margin = new Thickness(0, 4);
            SearchSelectButtonGroup.SetBinding(ButtonGroupView.ExecuteCommandProperty, "PerformSearchCommand");
            SearchSelectButtonGroup.SetBinding(ButtonGroupView.SelectedIndexProperty, "DocunetWebViewService.SelectedFilter", BindingMode.TwoWay);
            searchLayout.Children.Add(SearchSelectButtonGroup);

            var switchesLayout = new StackLayout {
                Margin = new Thickness(0, 4),
                HorizontalOptions = LayoutOptions.Center,
                Orientation = StackOrientation.Horizontal,
                Spacing = 10
            };

            var titlesOnlyLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
            var titlesOnlyLabel = new Label {
                Margin = new Thickness(6, 0, 0, 0),
                HorizontalTextAlignment = TextAlignment.End,
                LineBreakMode = LineBreakMode.WordWrap,
                Text = "Titles Only",
                VerticalOptions = LayoutOptions.Center
            };
            titlesOnlyLabel.SetDynamicResource(Label.TextColorProperty, "activeText");
            titlesOnlyLabel.FontSize = ProvideNamedSize(DordetroNamedSize.Small, "Label");
            titlesOnlyLayout.Children.Add(titlesOnlyLabel);
            var titlesOnlySwitch = new SfSwitch { VisualType = VisualType.Material };
            titlesOnlySwitch.SetBinding(SfSwitch.IsOnProperty, "DocunetWebViewService.TitlesOnly");
            titlesOnlySwitch.Behaviors.Add(CreatePerformSearchBehavior("StateChanged"));
            titlesOnlyLayout.Children.Add(titlesOnlySwitch);
            switchesLayout.Children.Add(titlesOnlyLayout);

            var exactPhraseLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
            var exactPhraseLabel = new Label {
                Margin = new Thickness(2, 0, 0, 0),
                HorizontalTextAlignment = TextAlignment.End,
                LineBreakMode = LineBreakMode.WordWrap,
                Text = "Exact Phrase",
                VerticalOptions = LayoutOptions.Center
            };
            exactPhraseLabel.SetDynamicResource(Label.TextColorProperty, "activeText");
            exactPhraseLabel.FontSize = ProvideNamedSize(DordetroNamedSize.Small, "Label");
            exactPhraseLayout.Children.Add(exactPhraseLabel);
            var exactPhraseSwitch = new SfSwitch {
                Margin = new Thickness(0, 0, 15, 0),
                VisualType = VisualType.Material
            };
            exactPhraseSwitch.SetBinding(SfSwitch.IsOnProperty, "DocunetWebViewService.ExactPhrase");
            exactPhraseSwitch.Behaviors.Add(CreatePerformSearchBehavior("StateChanged"));
            exactPhraseLayout.Children.Add(exactPhraseSwitch);
            switchesLayout.Children.Add(exactPhraseLayout);

            searchLayout.Children.Add(switchesLayout);
            SearchGrid.Children.Add(searchLayout);

            Grid.SetRow(SearchResultsData, 2);
            Grid.SetRowSpan(SearchResultsData, 4);
            Grid.SetColumn(SearchResultsData, 0);
            Grid.SetColumnSpan(SearchResultsData, 2);
            SearchResultsData.SetValue(Xamarin.Forms.Layout.PaddingProperty, new Thickness(0, 4, 0, 0));
            SearchResultsData.SetValue(SfListView.AllowSwipingProperty, true);
            SearchResultsData.SetValue(SfListView.AutoFitModeProperty, AutoFitMode.Height);
            SearchResultsData.SetDynamicResource(VisualElement.BackgroundColorProperty, "webviewBackground");
            SearchResultsData.GroupHeaderTemplate = searchGroupHeaderTemplate;
            SearchResultsData.SetValue(SfListView.IsStickyGroupHeaderProperty, true);
            SearchResultsData.SetBinding(VisualElement.IsVisibleProperty, "DocunetWebViewService.SearchResults.HasSearchResults");
            SearchResultsData.ItemAppearing += OnSearchItemAppearing;
            SearchResultsData.ItemDisappearing += OnSearchItemDisappearing;
            SearchResultsData.ItemTemplate = searchTemplateSelector;
            SearchResultsData.SetBinding(SfListView.ItemsSourceProperty, "DocunetWebViewService.SearchResults.FlattenedSearchResultsData");
            SearchResultsData.SetValue(SfListView.SwipeOffsetProperty, 48d);
            SearchResultsData.SetValue(SfListView.LeftSwipeTemplateProperty, LeftSwipeNewTabTemplate);
            SearchGrid.Children.Add(SearchResultsData);

            Grid.SetRow(SearchActivityIndicator, 4);
            Grid.SetColumn(SearchActivityIndicator, 0);
            Grid.SetColumnSpan(SearchActivityIndicator, 2);
            SearchActivityIndicator.HeightRequest = ForPlatform(20d, 40d, 20d);
            SearchActivityIndicator.HorizontalOptions = LayoutOptions.Center;
            SearchActivityIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "DocunetWebViewService.SearchInProgress");
            SearchActivityIndicator.SetBinding(VisualElement.IsVisibleProperty, "DocunetWebViewService.SearchInProgress");
            SearchActivityIndicator.VerticalOptions = LayoutOptions.Center;
            SearchGrid.Children.Add(SearchActivityIndicator);

            var noResultsLabel = new Label {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                Text = "Your search returned no results",
                VerticalOptions = LayoutOptions.FillAndExpand,
                VerticalTextAlignment = TextAlignment.Center
            };
            Grid.SetRow(noResultsLabel, 3);
            Grid.SetColumn(noResultsLabel, 0);
            Grid.SetColumnSpan(noResultsLabel, 2);
            noResultsLabel.SetBinding(Label.FontSizeProperty, new Binding("BindingContext.TextScaleFactor",
                converter: GetApplicationResource<IValueConverter>("TitleTextSizeConverter"),
                source: SearchGrid));
            noResultsLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("FlattenedSearchResultsData",
                converter: GetApplicationResource<IValueConverter>("ShowNoResultsConverter")));
            noResultsLabel.SetDynamicResource(Label.TextColorProperty, "activeText");
            SearchGrid.Children.Add(noResultsLabel);

            var buttonGrid = new Grid {
                HorizontalOptions = LayoutOptions.Fill,
                ColumnDefinitions = new ColumnDefinitionCollection {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star }
                },
                RowDefinitions = new RowDefinitionCollection {
                    new RowDefinition { Height = GridLength.Auto }
                }
            };
            Grid.SetRow(buttonGrid, 6);
            Grid.SetColumn(buttonGrid, 0);
            Grid.SetColumnSpan(buttonGrid, 2);
            buttonGrid.SetBinding(VisualElement.IsVisibleProperty, "ShowSearchButtons");

            PreviousButton.Margin = ForPlatform(new Thickness(4, 4, 4, 80), new Thickness(4), new Thickness(4));
            PreviousButton.SetBinding(Button.CommandProperty, "OnPreviousSearchHighlightCommand");
            PreviousButton.HorizontalOptions = LayoutOptions.FillAndExpand;
            PreviousButton.SetBinding(VisualElement.IsEnabledProperty, "DocunetWebViewService.ShowSearchLocation");
            PreviousButton.SetBinding(VisualElement.IsVisibleProperty, "ShowSearchButtons");
            PreviousButton.Style = GetApplicationResource<Style>("ButtonStyle");
            PreviousButton.Text = "Previous";
            PreviousButton.VerticalOptions = LayoutOptions.Center;
            buttonGrid.Children.Add(PreviousButton);

            Grid.SetRow(NextButton, 0);
            Grid.SetColumn(NextButton, 1);
            NextButton.Margin = ForPlatform(new Thickness(4, 0, 4, 80), new Thickness(4), new Thickness(4));
            NextButton.SetBinding(Button.CommandProperty, "OnNextSearchHighlightCommand");
            NextButton.HorizontalOptions = LayoutOptions.FillAndExpand;
            NextButton.SetBinding(VisualElement.IsEnabledProperty, "DocunetWebViewService.ShowSearchLocation");
            NextButton.SetBinding(VisualElement.IsVisibleProperty, "ShowSearchButtons");
            NextButton.Style = GetApplicationResource<Style>("ButtonStyle");
            NextButton.Text = "Next";
            NextButton.VerticalOptions = LayoutOptions.Center;
            buttonGrid.Children.Add(NextButton);

            SearchGrid.Children.Add(buttonGrid);
            Content = SearchGrid;
        }

        /// <summary>
        /// The name is copied to StyleId only when StyleId is unset, so an existing StyleId is
        /// kept.
        /// </summary>
        private static void RegisterElementName(Xamarin.Forms.Internals.INameScope nameScope, string name, Element element) {
            nameScope.RegisterName(name, element);
            if (element.StyleId == null) {
                element.StyleId = name;
            }
        }

        private static Prism.Behaviors.EventToCommandBehavior CreatePerformSearchBehavior(string eventName) {
            var behavior = new Prism.Behaviors.EventToCommandBehavior { EventName = eventName };
            behavior.SetBinding(Prism.Behaviors.EventToCommandBehavior.CommandProperty, "PerformSearchCommand");
            return behavior;
        }

        private static double ProvideNamedSize(DordetroNamedSize namedSize, string targetType) {
            var extension = new CustomNamedSizeExtension {
                NamedSize = namedSize,
                TargetType = targetType
            };
            // ProvideValue gets a null service provider, and the cast expects the extension to
            // return a double.
            return (double)((Xamarin.Forms.Xaml.IMarkupExtension)extension).ProvideValue(null);
        }

        private static T GetApplicationResource<T>(string key) {
            // A missing key, or a value of another type, fails here while the page is being built.
            return (T)Application.Current.Resources[key];
        }

        private static T ForPlatform<T>(T iOS, T android, T uwp) {
            switch (Device.RuntimePlatform) {
                case Device.iOS:
                    return iOS;
                case Device.Android:
                    return android;
                case Device.UWP:
                    return uwp;
                default:
                    // Any other platform gets default(T), for example 0 for the indicator height
                    // and a zero Thickness for the button margins.
                    return default(T);
            }
        }
    }
}
