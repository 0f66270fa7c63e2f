using System;
using Prism.Events;
using Docunet.Behaviours;
using Docunet.Models.Content;
using Docunet.Services.App;
using Docunet.Models.Enumerations;
using Docunet.Services.Interface;
using Docunet.ViewModels.TabbedPages;
using Prism.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Documents = Docunet.Models.Content.Documents;

namespace Docunet.Views.TabbedPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SearchPage : ContentPage, IActiveAware, IDestructible
    {
        public SearchPage()
        {
            InitializeComponent();
        }

        void OnSearchRowSelected(object sender, ItemTappedEventArgs e)
        {
            // Only Documents items open; taps on other item types are ignored.
            if (e.Item is Documents selected)
            {
                (BindingContext as SearchPageViewModel)?.GoToContentPageCommand.Execute(new OpenGateway 
                {
                    Item = selected,
                    Type = OpenGateway.Documents
                });
            }
        }

        /// <summary>
        /// The sender must be the Grid from the show-more template, with a FavouriteTableTimestamp
        /// as its binding context. Any other sender or context does nothing.
        /// </summary>
        async void OnMoreItemSelected(object sender, EventArgs e)
        {
            if (BindingContext is SearchPageViewModel vm && sender is Grid grid &&
                grid.BindingContext is FavouriteTableTimestamp ftt)
            {
                // An unknown favourite type yields an empty string here and ContentType.None
                // below. Both chains must list the same cases, or the type name and the content
                // type will disagree.
                var typeString =
                        ftt.Type == (int)FavouriteType.Document ? @"Document" :
                        ftt.Type == (int)FavouriteType.Url ? @"Url" :
                        ftt.Type == (int)FavouriteType.Folder ? @"Folder" :
                        ftt.Type == (int)FavouriteType.MasterDocument ? @"MasterDocument" :
                        ftt.Type == (int)FavouriteType.LibraryDocument ? @"LibraryDocument" :
                        ftt.Type == (int)FavouriteType.Drawing ? @"Drawing" :
                        string.Empty;

                var contentType = GetContentType(ftt.Type);
                // Only the key is taken from the tuple; the second element is discarded. An
                // unmapped favourite type reaches this call as ContentType.None.
                var (key, _) = await SearchHelper.GetContentKey(contentType);
                
                // The request runs as a published event, so the content comes back from whichever
                // subscriber answers the request, not from this page.
                var content = vm.EventAggregator.GetEvent<RequestContentEvent>().Publish<ExtractContentSearchPage>(new ExtractContentSearchPage
                {
                    ContentSearchPageType = contentType,
                    ContentSearchPageKey = key,
                    DisplayValue = ftt.Tag,
                    ContentId = new Guid(ftt.ContentId),
                    TypeString = typeString,
                    SelectedResults = ftt.SelectedCountGroup
                });
                vm.GoToDocumentPanelCommand.Execute(content);
            }
        }

        /// <summary>
        /// Maps the stored int favourite type to the content type used for search. Any value not
        /// listed returns ContentType.None.
        /// </summary>
        private ContentType GetContentType(int type)
        {
            switch (type)
            {
                case (int)FavouriteType.Document:
                    return ContentType.Documents;
                case (int)FavouriteType.Url:
                    return ContentType.Url;
                case (int)FavouriteType.Folder:
                    return ContentType.Folder;
                case (int)FavouriteType.MasterDocument:
                    return ContentType.MasterDocument;
                case (int)FavouriteType.LibraryDocument:
                    return ContentType.LibraryDocument;
                case (int)FavouriteType.Drawing:
                    return ContentType.Drawing;
                default:
                    return ContentType.None;
            }
        }
        void OnLayoutTapped(object sender, EventArgs e)
        {
            if (BindingContext is SearchPageViewModel vm)
            {
                vm.FilterLayoutOpenCommand.Execute();
            }
        }

        DataTemplate CreateShowMoreTemplate()
        {
            return new DataTemplate(() =>
            {
                var tap = new TapGestureRecognizer();
                // Each row the template creates gets its own recognizer, and every one calls the
                // same page handler.
                tap.Tapped += OnMoreItemSelected;

                var label = new Label
                {
                    Margin = new Thickness(5, 5, 5, 5),
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Center,
                    InputTransparent = true,
                    LineBreakMode = LineBreakMode.WordWrap,
                    Text = "... show more"
                };
                Grid.SetRow(label, 0);
                Grid.SetColumn(label, 0);
                // The binding source is SearchGrid, not the row, so the font size follows the view
                // model's TextScaleFactor rather than the row's item.
                label.SetBinding(Label.FontSizeProperty,
                    new Binding("BindingContext.TextScaleFactor",
                        converter: FindConverter("TitleTextSizeConverter"),
                        source: SearchGrid));
                label.SetDynamicResource(Label.TextColorProperty, "activeHighlight");

                var innerGrid = new Grid
                {
                    Margin = new Thickness(0, 0, 0, 1),
                    BackgroundColor = Color.Transparent,
                    ColumnSpacing = 0,
                    RowSpacing = 0,
                    RowDefinitions = { new RowDefinition { Height = new GridLength(50) } },
                    ColumnDefinitions = { new ColumnDefinition { Width = GridLength.Star } }
                };
                innerGrid.Children.Add(label);

                var grid = new Grid();
                grid.GestureRecognizers.Add(tap);
                // The transparent BoxView fills the row so taps on empty space are also caught.
                grid.Children.Add(new BoxView { BackgroundColor = Color.Transparent });
                grid.Children.Add(innerGrid);
                return grid;
            });
        }

        /// <summary>
        /// Page resources are checked before application resources. Returns null when the key is
        /// missing or the value is not a converter.
        /// </summary>
        IValueConverter FindConverter(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value as IValueConverter;

            var appResources = Application.Current?.Resources;
            if (appResources != null && appResources.TryGetValue(key, out value))
                return value as IValueConverter;

            return null;
        }
    }
}
