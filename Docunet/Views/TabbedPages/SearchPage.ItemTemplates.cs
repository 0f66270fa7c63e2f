/*
 * Builds the search result row views in code, one loader for each row layout, and each
 * LoadDataTemplate call returns a new view tree. Before LoadDataTemplate is called, a loader's
 * root must be set to the page, because the page's SearchGrid and converters are read from it. Row
 * commands bind through SearchGrid's BindingContext, so they reach the page's view model while the
 * command parameter is the row's own item. The shared helpers CreateTap and CreateTitle give both
 * layouts the same tap selection and title label.
 */
using Docunet.Behaviours;
using Docunet.Views.Custom;
using Prism.Behaviors;
using Prism.Navigation;
using Syncfusion.XForms.EffectsView;
using Xamarin.Forms;

namespace Docunet.Views.TabbedPages
{
    public partial class SearchPage : ContentPage, IActiveAware, IDestructible
    {
        /// <summary>
        /// The search result row of SearchPage.xaml in code: an effects view whose tap selects the
        /// result and whose long press offers it in a new tab, holding the result's title.
        /// </summary>
        private sealed class SearchItemTemplateLoader
        {
            internal object[] parentValues;
            internal SearchPage root;

            internal object LoadDataTemplate()
            {
                var effectsView = new SfEffectsView
                {
                    CornerRadius = new Thickness(0, 4, 4, 4),
                    MinimumHeightRequest = 48,
                    AutoResetEffect = AutoResetEffects.None,
                    LongPressEffects = SfEffects.Scale
                };
                // The item's Active flag sets the background colour through a converter that the
                // page looks up by name.
                effectsView.SetBinding(VisualElement.BackgroundColorProperty, new Binding("Active", converter: root.FindConverter("TOCActiveItemBackgroundConverter")));
                effectsView.SetValue(SfEffectsView.FadeOutRippleProperty, true);
                // The source is SearchGrid rather than the row, so the path resolves on the grid's
                // BindingContext. The parameter binding on the next line still passes the row's
                // item.
                effectsView.SetBinding(SfEffectsView.LongPressedCommandProperty, new Binding("BindingContext.SearchItemHeldCommand", source: root.SearchGrid));
                effectsView.SetBinding(SfEffectsView.LongPressedCommandParameterProperty, new Binding("."));
                effectsView.SetDynamicResource(SfEffectsView.RippleColorProperty, "activeHighlight");
                // A tap runs SearchItemSelectedCommand, and a long press runs
                // SearchItemHeldCommand through the effects view's own command.
                effectsView.GestureRecognizers.Add(CreateTap(root.SearchGrid));

                var separator = new BoxView { HeightRequest = 1 };
                separator.SetDynamicResource(VisualElement.BackgroundColorProperty, "separator");
                // The title fills the star column. The 32-wide column to its right gets no child
                // in this layout.
                var grid = new Grid
                {
                    Margin = new Thickness(0, 0, 0, 1),
                    ColumnSpacing = 0,
                    RowSpacing = 0,
                    RowDefinitions = { new RowDefinition { Height = GridLength.Star } },
                    ColumnDefinitions = { new ColumnDefinition { Width = GridLength.Star }, new ColumnDefinition { Width = 32 } }
                };
                // Children.Add without a position puts the title in row 0, column 0.
                grid.Children.Add(CreateTitle(root, new Thickness(8)));
                effectsView.Content = new StackLayout { Spacing = 0, Children = { separator, grid } };
                // The outer StackLayout is the template root, and it holds only the effects view.
                return new StackLayout { Spacing = 0, Children = { effectsView } };
            }
        }

        /// <summary>
        /// The search result row of SearchPage.SearchGrid.xaml in code: a holdable box under the title whose
        /// tap or short press selects the result and whose long press offers it in a new tab.
        /// </summary>
        private sealed class SearchItemTemplateUwpLoader
        {
            internal object[] parentValues;
            internal SearchPage root;

            internal object LoadDataTemplate()
            {
                var separator = new BoxView();
                separator.SetDynamicResource(VisualElement.BackgroundColorProperty, "separator");
                var grid = new Grid
                {
                    Margin = new Thickness(0, 0, 0, 1),
                    ColumnSpacing = 0,
                    RowSpacing = 0,
                    RowDefinitions = { new RowDefinition { Height = GridLength.Star } },
                    ColumnDefinitions = { new ColumnDefinition { Width = GridLength.Star }, new ColumnDefinition { Width = 32 } }
                };
                grid.SetDynamicResource(VisualElement.BackgroundColorProperty, "webviewBackground");

                // The highlight box spans both columns and is visible only while the item's Active
                // is true.
                var activeBox = new BoxView { StyleId = "SearchActiveBox" };
                Grid.SetColumnSpan(activeBox, 2);
                activeBox.SetDynamicResource(VisualElement.BackgroundColorProperty, "listItemHighlighted");
                activeBox.SetBinding(VisualElement.IsVisibleProperty, "Active");
                grid.Children.Add(activeBox);

                // The holdable box gets the press gestures. The title added after it draws on top
                // but is InputTransparent, so touches on the text still reach this box.
                var background = new HoldableBoxView { StyleId = "SearchTableContentBackground" };
                background.GestureRecognizers.Add(CreateTap(root.SearchGrid));
                // LongPress runs the held command and ShortPress runs the selected command. Each
                // passes the row's item as its parameter.
                background.Behaviors.Add(CreateEventToCommand(root.SearchGrid, "BindingContext.SearchItemHeldCommand", "LongPress"));
                background.Behaviors.Add(CreateEventToCommand(root.SearchGrid, "BindingContext.SearchItemSelectedCommand", "ShortPress"));
                grid.Children.Add(background);
                grid.Children.Add(CreateTitle(root, new Thickness(5)));

                // The separator and the grid share the row's single cell. The grid draws over the
                // separator with its webviewBackground, and its 1-unit bottom margin leaves a
                // 1-unit strip of the separator showing.
                var row = new Grid { Children = { separator, grid } };
                // The outer row has its own tap recognizer, bound to the same selected command as
                // the one on the background box.
                row.GestureRecognizers.Add(CreateTap(root.SearchGrid));
                return row;
            }

            /// <summary>
            /// This wraps an event name in a behavior whose command is bound by path on the given
            /// source. The parameter is the attached element's binding context.
            /// </summary>
            private static EventToCommandBehavior CreateEventToCommand(object source, string path, string eventName)
            {
                var behavior = new EventToCommandBehavior { EventName = eventName };
                behavior.SetBinding(EventToCommandBehavior.CommandProperty, new Binding(path, source: source));
                behavior.SetBinding(EventToCommandBehavior.CommandParameterProperty, new Binding("."));
                return behavior;
            }
        }

        /// <summary>
        /// This tap recognizer is shared by both row layouts, and its command parameter is the
        /// row's item.
        /// </summary>
        private static TapGestureRecognizer CreateTap(object searchGrid)
        {
            var tap = new TapGestureRecognizer();
            tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.SearchItemSelectedCommand", source: searchGrid));
            tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            return tap;
        }

        /// <summary>
        /// The title's font size follows the item's TextScaleFactor through a converter from the
        /// page. The text wraps by word and lets input through to the views beneath.
        /// </summary>
        private static Label CreateTitle(SearchPage page, Thickness margin)
        {
            var title = new Label
            {
                Margin = margin,
                InputTransparent = true,
                LineBreakMode = LineBreakMode.WordWrap,
                VerticalTextAlignment = TextAlignment.Center
            };
            title.SetBinding(Label.FontSizeProperty, new Binding("TextScaleFactor", converter: page.FindConverter("TitleTextSizeConverter")));
            title.SetBinding(Label.TextProperty, "Title");
            title.SetDynamicResource(Label.TextColorProperty, "activeText");
            return title;
        }
    }
}
