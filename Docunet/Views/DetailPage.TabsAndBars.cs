/*
 * Drives the detail page's tab strip and its sliding top and bottom bars. Tab handlers cap tab
 * widths, reorder tabs on drop, open the per-tab popup next to its anchor and pass button clicks
 * to view-model commands, then close the popup that holds the button. The bars are shown or hidden
 * by animating their translation and opacity and reporting their height to the view model. When a
 * bar is pinned, the webview container's matching margin is also animated so the content makes
 * room for the bar. The size-change handlers run the show path again while a bar rests at
 * translation zero, so its margin follows its new height.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Syncfusion.ListView.XForms;
using Syncfusion.XForms.EffectsView;
using Syncfusion.XForms.PopupLayout;
using Docunet.Enumerations;
using Docunet.Events.Layout;
using Docunet.Model.AppData.Layout;
using Docunet.ViewModels;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using Prism.Navigation;
using Docunet.Model.Documents;
using Docunet.Views.Custom;
using Syncfusion.GridCommon.ScrollAxis;
using Tab = Docunet.Model.AppData.Layout.Tab;

namespace Docunet.Views
{
    public partial class DetailPage : ContentPage, IDestructible
    {
        private void ScrollToActiveTab(int index)
        {
            if(scrollAxis != null)
            {
                // Decides whether the footer sticks, with 50 units of slack when it already
                // sticks. For example, with a page size of 400 and a total extent of 370, a sticky
                // footer stays sticky (370 >= 350) and a loose one stays loose.
                TabList.IsStickyFooter = scrollAxis.TotalExtent >= scrollAxis.ScrollPageSize + (TabList.IsStickyFooter ? -50 : 0);
            }
            Device.BeginInvokeOnMainThread(() => {
                // The action given to ScrollTo works out the sticky state again with no slack.
                TabList.ScrollTo(index, Syncfusion.ListView.XForms.ScrollToPosition.MakeVisible, action: () => {
                    if (scrollAxis != null)
                    {
                        TabList.IsStickyFooter = scrollAxis.TotalExtent >= scrollAxis.ScrollPageSize;
                    }
                }); }
            );
        }

        private void ShowHideTopContainer(PopUpBarStateChange show)
        {
            if (show.IsShown)
            {
                // The height is reported before the animation starts, so the view model gets the
                // final bar height and not an in-between value.
                DetailPageViewModel.TopBarHeight(TopBar.Height);
                TopBar.TranslateTo(0, 0, 333, Easing.CubicInOut);
                TopBar.FadeTo(1, 500, Easing.CubicInOut);

                // Only a pinned bar pushes the content down; an unpinned bar slides over the
                // content without moving it.
                if (show.IsPinned)
                {
                    // Animates the top margin from its current value to the bar height, and Clamp
                    // keeps it from going below zero.
                    var containerMarginAnimation = new Animation(d => {
                        DocunetWebviewContainer.Margin = new Thickness(DocunetWebviewContainer.Margin.Left, Clamp(d, 0, double.MaxValue), DocunetWebviewContainer.Margin.Right, DocunetWebviewContainer.Margin.Bottom);
                    }, DocunetWebviewContainer.Margin.Top, TopBar.Height, Easing.CubicInOut);
                    // The name "ShowTop" on DetailContainer identifies this animation. It ticks
                    // every 16 ms and lasts 333 ms, the same as the slide.
                    containerMarginAnimation.Commit(DetailContainer, "ShowTop", 16, 333);
                }
            }
            else
            {
                DetailPageViewModel.TopBarHeight(0);
                // Moving the bar up by its own height puts it just above its resting place.
                TopBar.TranslateTo(0, -TopBar.Height, 333, Easing.CubicInOut);
                TopBar.FadeTo(0, 333, Easing.CubicInOut);
                // The top margin always shrinks to zero when hiding, pinned or not. It also runs
                // when the margin is already zero.
                var containerMarginAnimation = new Animation(d => {
                    DocunetWebviewContainer.Margin = new Thickness(DocunetWebviewContainer.Margin.Left, Clamp(d, 0, double.MaxValue), DocunetWebviewContainer.Margin.Right, DocunetWebviewContainer.Margin.Bottom);
                }, DocunetWebviewContainer.Margin.Top, 0, Easing.Linear);
                containerMarginAnimation.Commit(DetailContainer, "HideTop", 16, 333);
            }
        }

        /// <summary>
        /// Limits value to the range [minValue, maxValue]; for example, Clamp(-3, 0,
        /// double.MaxValue) gives 0.
        /// </summary>
        private double Clamp(double value, double minValue, double maxValue)
        {
            if (value < minValue)
                return minValue;
            if (value > maxValue)
                return maxValue;
            return value;
        }

        private void ShowHideBottomContainer(PopUpBarStateChange show)
        {
            if (show.IsShown)
            {
                DetailPageViewModel.BottomBarHeight(BottomBarGrid.Height);
                ThumbnailContainerFrame.TranslateTo(0, 0, 333, Easing.CubicInOut);
                BottomBarGrid.TranslateTo(0, 0, 333, Easing.CubicInOut);
                // The web component strip fades in and out together with the bottom bar.
                WebComponentScrollContainer.FadeTo(1, 333, Easing.CubicInOut);
                if (show.IsPinned)
                {
                    var containerMarginAnimation = new Animation(d => {
                        DocunetWebviewContainer.Margin = new Thickness(DocunetWebviewContainer.Margin.Left, DocunetWebviewContainer.Margin.Top, DocunetWebviewContainer.Margin.Right, Clamp(d, 0, double.MaxValue));
                    }, DocunetWebviewContainer.Margin.Bottom, BottomBarGrid.Height, Easing.CubicInOut);
                    containerMarginAnimation.Commit(DetailContainer, "ShowBottom", 16, 333);
                }
            }
            else
            {
                DetailPageViewModel.BottomBarHeight(0);
                // While search is active, the bar stays up by the height of PrevNextStack so the
                // previous/next controls stay visible. With a 120 high bar and a 40 high stack,
                // both views move down 80 and the bottom margin ends at 40.
                var heightToSubtract = DetailPageViewModel?.IsSearchActive == true ? PrevNextStack.Height : 0;
                ThumbnailContainerFrame.TranslateTo(0, BottomBarGrid.Height - heightToSubtract, 333, Easing.CubicInOut);
                BottomBarGrid.TranslateTo(0, BottomBarGrid.Height - heightToSubtract, 333, Easing.CubicInOut);
                WebComponentScrollContainer.FadeTo(0, 333, Easing.CubicInOut);
                var containerMarginAnimation = new Animation(d => {
                    DocunetWebviewContainer.Margin = new Thickness(DocunetWebviewContainer.Margin.Left, DocunetWebviewContainer.Margin.Top, DocunetWebviewContainer.Margin.Right, Clamp(d, 0, double.MaxValue));
                }, DocunetWebviewContainer.Margin.Bottom, heightToSubtract, Easing.CubicInOut);
                containerMarginAnimation.Commit(DetailContainer, "HideBottom", 16, 333);
            }
        }

        private void TopBar_SizeChanged(object sender, EventArgs e)
        {
            // A translation of zero means the bar is shown. Only then is the show path run again,
            // with the current pin state, so the margin matches the new height; a hidden bar is
            // left alone.
            if (DetailPageViewModel != null && TopBar.TranslationY == 0)
            {
                ShowHideTopContainer(new PopUpBarStateChange(true, DetailPageViewModel.IsPinned(LayoutPin.TopPin)));
            }
        }

        private void BottomBar_SizeChanged(object sender, EventArgs e)
        {
            if (DetailPageViewModel != null && BottomBarGrid.TranslationY == 0)
            {
                ShowHideBottomContainer(new PopUpBarStateChange(true, DetailPageViewModel.IsPinned(LayoutPin.BottomPin)));
            }
        }

        private void TabList_QueryItemSize(object sender, QueryItemSizeEventArgs e)
        {
            // The active tab may use up to 70% of the top bar's width on phones and 80% on other
            // devices.
            var tabSpacingPercent = DeviceInfo.Idiom == DeviceIdiom.Phone ? .7 : .8;
            if (DetailPageViewModel != null)
            {
                var maxTabWidthPercent = DetailPageViewModel.DocunetConfiguration.MaxTabWidth;
                // Inactive tabs are instead capped by the configured MaxTabWidth fraction. For
                // example, with a 400 wide top bar on a phone, an active tab measured at 300 is
                // cut to 280.
                var tab = e.ItemData as Tab;
                if (tab.IsActive)
                {
                    if (e.ItemSize > TopBar.Width * tabSpacingPercent)
                    {
                        e.ItemSize = TopBar.Width * tabSpacingPercent;
                    }
                }
                else if (e.ItemSize > TopBar.Width * maxTabWidthPercent)
                {
                    e.ItemSize = TopBar.Width * maxTabWidthPercent;
                }
                // The size counts as handled only when a view model exists; otherwise the list
                // keeps its own measured size.
                e.Handled = true;
            }
        }
        private void TabList_ItemDragging(object sender, ItemDraggingEventArgs e)
        {
            // Reordering waits until the drop, so the view model's tab order changes once per
            // drag, using the start and end indexes.
            if (e.Action == DragAction.Drop)
            {
                DetailPageViewModel.ReorderTab(e.OldIndex, e.NewIndex);
            }
        }

        private void CloseTabEffects_LongPressed(object sender, EventArgs e)
        {
            var closeTabEffectsView = sender as SfEffectsView;
            // The popup is found by name from the long-pressed view and opened just below it; if
            // it isn't found, nothing happens.
            var popupLayout = closeTabEffectsView.FindByName<SfPopupLayout>("popupLayout");
            popupLayout?.ShowRelativeToView(closeTabEffectsView, RelativePosition.AlignBottom);
        }

        private void CloseTabButton_Clicked(object sender, EventArgs e)
        {
            View view = sender as View;
            // The tab is taken from the button's binding context, so the button must sit inside a
            // tab's template.
            DetailPageViewModel.CloseTabCommand.Execute((Tab)view.BindingContext);
            // The command runs first, then the popup that holds the button is closed.
            DismissPopup(view);
        }

        private void CloseAllTabsButton_Clicked(object sender, EventArgs e)
        {
            View view = sender as View;
            DetailPageViewModel.CloseAllTabs.Execute();
            DismissPopup(view);
        }

        private void CloseAllButThisTabButton_Clicked(object sender, EventArgs e)
        {
            View view = sender as View;
            DetailPageViewModel.CloseAllButThisTab.Execute((Tab)view.BindingContext);
            DismissPopup(view);
        }

        private void ClickGestureRecognizer_Clicked(object sender, EventArgs e)
        {
            var closeTabsView = sender as View;
            var popupLayout = closeTabsView.FindByName<SfPopupLayout>("popupLayout");
            var closeTabImage = closeTabsView.FindByName<SfPopupLayout>("closeImage");
            // Opens the tab popup anchored to the close image, aligned to its bottom-right corner.
            popupLayout?.ShowRelativeToView(closeTabImage, RelativePosition.AlignBottomRight);
        }

        private void HoldableBoxView_LongPress(object sender, ItemHoldingEventArgs e)
        {
            var boxView = sender as View;
            // The popup is looked up from the parent, while the anchor label is looked up from the
            // view itself.
            var popupLayout = boxView.Parent.FindByName<SfPopupLayout>("popupLayout");
            var label = boxView.FindByName<Label>("TabTitleLabel");
            popupLayout?.ShowRelativeToView(label, RelativePosition.AlignBottomRight);
        }

        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            var stackLayout = sender as StackLayout;
            // Loads the tab bound to the tapped row.
            DetailPageViewModel.LoadTabCommand.Execute((Tab)stackLayout.BindingContext);
        }

        private void NewTabButton_Clicked(object sender, EventArgs e)
        {
            View view = sender as View;
            DetailPageViewModel.AddTabCommand.Execute();
            DismissPopup(view);
        }

        private void DebugLabel_SizeChanged(object sender, EventArgs e)
        {
            var label = (Label)sender;
            var scrollView = label.Parent as ScrollView;
            // Scrolling down by the label's new height keeps the latest debug text in view after
            // it grows.
            scrollView.ScrollToAsync(0, label.Height, true);
        }
        private void TabMenuTap_Tapped(object sender, EventArgs e)
        {
            var tabMenuView = sender as View;
            var popupLayout = tabMenuView.Parent.FindByName<SfPopupLayout>("popupLayout");
            var label = tabMenuView.FindByName<Label>("TabTitleLabel");
            popupLayout?.ShowRelativeToView(label, RelativePosition.AlignBottomRight);
        }

        private void LayoutService_OnTabMaxSizeChanged(object sender, double e)
        {
            // Refreshes the tab list items so the new maximum width, which TabList_QueryItemSize
            // reads, can take effect.
            TabList.RefreshListViewItem(-1, -1, false);
        }

        private void ScrollLastBreadcrumbIntoView()
        {
            // LastOrDefault gives null when there are no breadcrumbs; otherwise the list scrolls
            // without animation until the last one sits at the end.
            BreadcrumbItem lastBreadcrumb = DetailPageViewModel.BreadcrumbItems.LastOrDefault();
            BreadcrumbList.ScrollTo(lastBreadcrumb, Syncfusion.ListView.XForms.ScrollToPosition.End, false);
        }

        private void DismissPopup(View button)
        {
            // Starting at the current element, find the parent of type SfPopupLayout
            for (Element element = button.Parent; element != null; element = element.Parent)
            {
                // Only the nearest SfPopupLayout ancestor is dismissed. If the button has none,
                // the loop ends and nothing happens.
                if (element is SfPopupLayout popup)
                {
                    popup.Dismiss();
                    break;
                }
            }
        }
    }
}
