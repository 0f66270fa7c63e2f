/*
 * Builds in code the visual tree for one content-section row of the document library list. Each
 * row is a stack holding a tappable effects view and a thin separator; the effects view wraps a
 * two-column grid with the title and a chevron. Row visuals bind to the item's Active, TableTitle,
 * TextScaleFactor and HasChildren. The tap, long-press and chevron commands bind to the view model
 * behind the element named DocumentLibraryGrid, which is found by searching parentValues.
 * Converters come from the nearest parent resource dictionary, with application resources as the
 * fallback.
 */
using Docunet.Behaviours;
using Docunet.Popups;
using Docunet.UiHelpers;
using Docunet.ViewModels.TabbedPages;
using Docunet.Views.Custom;
using Prism.Navigation;
using Syncfusion.XForms.EffectsView;
using System;
using Dordetro.Core.Interfaces;
using Dordetro.Core.Realm.Services;
using Dordetro.Core.Services.DocumentManagement;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace Docunet.Views.TabbedPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DocumentLibraryPage : ContentPage, IActiveAware, IDestructible
    {
        public bool IsActive { get; set; }
        public event EventHandler IsActiveChanged;

        public DocumentLibraryPage()
        {
            InitializeComponent();
        }

        private sealed partial class ContentSectionTemplate
        {
            /// <summary>
            /// Every call builds a new tree, so each row gets its own controls and name scope. The
            /// bindings without a source resolve against the row's item.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var layout = new StackLayout { Spacing = 0d };

                var contentGrid = new Grid();
                // The name scope is attached to this row's layout, so "ContentTemplateGrid" is
                // registered per row and does not clash between rows.
                var nameScope = new NameScope();
                NameScope.SetNameScope(layout, nameScope);
                ((INameScope)nameScope).RegisterName("ContentTemplateGrid", contentGrid);
                contentGrid.StyleId = "ContentTemplateGrid";

                // This lookup runs once per row, before any binding uses it. If no parent holds
                // the name, it returns null, and the three command bindings below get a null
                // source.
                var documentLibraryGrid = FindReference("DocumentLibraryGrid");

                var effectsView = new SfEffectsView
                {
                    Padding = new Thickness(0d, 8d)
                };
                Grid.SetRow(effectsView, 0);
                Grid.SetColumn(effectsView, 0);
                effectsView.SetValue(SfEffectsView.AutoResetEffectProperty, AutoResetEffects.None);
                // If the converter resource is missing, the as cast yields null and Active is
                // bound without conversion.
                effectsView.SetBinding(VisualElement.BackgroundColorProperty,
                    new Binding("Active", converter: FindResource("TOCActiveItemBackgroundConverter") as IValueConverter));
                effectsView.SetValue(SfEffectsView.CornerRadiusProperty, new Thickness(0d, 4d, 4d, 4d));
                effectsView.SetValue(SfEffectsView.FadeOutRippleProperty, true);
                effectsView.SetValue(SfEffectsView.LongPressEffectsProperty, SfEffects.Scale);
                // The long-press and tap commands both receive the row item itself as their
                // parameter, through the "." binding.
                effectsView.SetBinding(SfEffectsView.LongPressedCommandProperty,
                    new Binding("BindingContext.HoldToDisplayContentSections", source: documentLibraryGrid));
                effectsView.SetBinding(SfEffectsView.LongPressedCommandParameterProperty, new Binding("."));
                effectsView.SetDynamicResource(SfEffectsView.RippleColorProperty, "activeHighlight");

                var sectionTap = new TapGestureRecognizer();
                sectionTap.SetBinding(TapGestureRecognizer.CommandProperty,
                    new Binding("BindingContext.DisplayContentSections", source: documentLibraryGrid));
                sectionTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                effectsView.GestureRecognizers.Add(sectionTap);

                contentGrid.ColumnSpacing = 0d;
                contentGrid.RowSpacing = 0d;
                // There is one star row. The title column takes whatever width the fixed 48-unit
                // chevron column leaves; for example, a 360-wide row gives the title 312. Spacing
                // is zero, and the padding is vertical only.
                contentGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                contentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                contentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(48) });

                var titleLabel = new Label
                {
                    Margin = new Thickness(5d, 5d, 5d, 5d),
                    InputTransparent = true,
                    LineBreakMode = LineBreakMode.WordWrap,
                    VerticalTextAlignment = TextAlignment.Center
                };
                Grid.SetRow(titleLabel, 0);
                Grid.SetColumn(titleLabel, 0);
                // The font size is derived from the item's TextScaleFactor through the converter,
                // so each row can scale its own title.
                titleLabel.SetBinding(Label.FontSizeProperty,
                    new Binding("TextScaleFactor", converter: FindResource("TitleTextSizeConverter") as IValueConverter));
                titleLabel.SetBinding(Label.TextProperty, new Binding("TableTitle"));
                titleLabel.SetDynamicResource(Label.TextColorProperty, "activeText");
                contentGrid.Children.Add(titleLabel);

                var chevronGrid = new Grid
                {
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                Grid.SetRow(chevronGrid, 0);
                Grid.SetColumn(chevronGrid, 1);
                // When HasChildren is false, only the chevron area is hidden. Its column keeps its
                // fixed width of 48.
                chevronGrid.SetBinding(VisualElement.IsVisibleProperty, new Binding("HasChildren"));

                // The chevron area has its own recognizer bound to DisplayOnlyContentSections,
                // while the rest of the row uses DisplayContentSections.
                var chevronTap = new TapGestureRecognizer();
                chevronTap.SetBinding(TapGestureRecognizer.CommandProperty,
                    new Binding("BindingContext.DisplayOnlyContentSections", source: documentLibraryGrid));
                chevronTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                chevronGrid.GestureRecognizers.Add(chevronTap);

                var chevron = new RightChevron
                {
                    Margin = Device.RuntimePlatform == Device.UWP ? new Thickness(0d, 0d, 16d, 0d) : new Thickness(0d),
                    HeightRequest = 22d,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    WidthRequest = 22d
                };
                chevron.SetDynamicResource(RightChevron.StrokeColorProperty, "activeHighlight");
                chevronGrid.Children.Add(chevron);
                contentGrid.Children.Add(chevronGrid);

                effectsView.Content = contentGrid;
                layout.Children.Add(effectsView);

                // The separator is one unit tall at half opacity and sits below the effects view
                // in the stack.
                var separator = new BoxView
                {
                    HeightRequest = 1d,
                    HorizontalOptions = LayoutOptions.Fill,
                    Opacity = 0.5,
                    VerticalOptions = LayoutOptions.End
                };
                separator.SetDynamicResource(VisualElement.BackgroundColorProperty, "activeText");
                layout.Children.Add(separator);

                return layout;
            }

            /// <summary>
            /// Walks parentValues in order and returns the first non-null match from an element's
            /// name lookup. Entries that are not Elements are skipped, and the method returns null
            /// when nothing matches.
            /// </summary>
            private object FindReference(string name)
            {
                foreach (var parent in parentValues)
                {
                    if (parent is Element element)
                    {
                        var found = element.FindByName<object>(name);
                        if (found != null)
                            return found;
                    }
                }
                return null;
            }

            /// <summary>
            /// The first VisualElement in parentValues whose own Resources holds the key wins, so a
            /// nearer parent overrides a farther one. If none holds it, the application's resources
            /// are tried.
            /// </summary>
            private object FindResource(string key)
            {
                foreach (var parent in parentValues)
                {
                    if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out var value))
                        return value;
                }
                object applicationValue = null;
                // If there is no current Application or it has no resources, applicationValue
                // stays null and null is returned.
                Application.Current?.Resources?.TryGetValue(key, out applicationValue);
                return applicationValue;
            }
        }
    }
}
