/*
 * Handles the document library page's UI events. Long presses and touches on a document row pass
 * the row's bound IDocument to view-model commands. Swipes slide a row aside to reveal its
 * "openInNewTabGrid" button. Events raised by the view model show or hide the filter chip, scroll,
 * reset swipes, redraw the contents view or show the info popup. The openEffectsViews collection
 * records rows that are swiped open, so that a new open swipe or a reset closes them first.
 */
using System;
using System.Collections.Generic;
using Docunet.Behaviours;
using Docunet.Model.AppData.Documents;
using Docunet.Model.Documents;
using Docunet.Services;
using Docunet.ViewModels.TabbedPages;
using Prism.Navigation;
using Syncfusion.XForms.EffectsView;
using Syncfusion.XForms.TreeView;
using Syncfusion.Buttons.XForms;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Docunet.Views.TabbedPages
{
    public partial class DocumentLibraryPage : ContentPage, IActiveAware, IDestructible
    {
        #region TreeViewEvents
        private void SfEffectsView_LongPressed(object sender, EventArgs e)
        {
            SfEffectsView effectsView = (SfEffectsView)sender;

            // Each check only logs a warning and does not return, so the command still runs; a
            // binding context that is not an IDocument reaches it as null through the as cast.
            if (effectsView == null) { DocumentLibraryPageViewModel.LoggerFacade.Log($"No node passed to long press", Prism.Logging.Category.Warn, Prism.Logging.Priority.High); }
            if (effectsView.BindingContext == null) { DocumentLibraryPageViewModel.LoggerFacade.Log($"No node binding value", Prism.Logging.Category.Warn, Prism.Logging.Priority.High); }
            if (!(effectsView.BindingContext is IDocument)) { DocumentLibraryPageViewModel.LoggerFacade.Log($"long press not a doc", Prism.Logging.Category.Warn, Prism.Logging.Priority.High); }

            DocumentLibraryPageViewModel.HoldToDisplayDocumentSections.Execute(effectsView.BindingContext as IDocument);
        }

        private void SfEffectsView_TouchDown(object sender, EventArgs e)
        {
            SfEffectsView effectsView = (SfEffectsView)sender;
            // A touch runs DisplayDocumentSections, while a long press runs
            // HoldToDisplayDocumentSections with the same argument.
            DocumentLibraryPageViewModel.DisplayDocumentSections.Execute(effectsView.BindingContext as IDocument);
        }

        #region Swipe for New Tab
        private void SwipeGestureRecognizer_Swiped_Open(object sender, SwipedEventArgs e)
        {
            // Closing earlier rows first means the list holds only this row after an open swipe.
            CloseOpenDocumentSwipes();

            SfEffectsView currentEffectsView = (SfEffectsView)sender;

            ShowOpenInNewTabButton(currentEffectsView);
            openEffectsViews.Add(currentEffectsView);
        }

        private void ShowOpenInNewTabButton(SfEffectsView currentEffectsView)
        {
            // Slides the row 48 units right over 125 ms to uncover the button; it is not awaited,
            // so it runs alongside the fade.
            currentEffectsView.TranslateTo(48, 0, 125, Easing.CubicInOut);

            // The grid is looked up by name in the row's parent, so every row template must
            // contain a grid named openInNewTabGrid.
            Grid openInNewTab = currentEffectsView.Parent.FindByName("openInNewTabGrid") as Grid;
            openInNewTab.IsEnabled = true;
            // A faded-out grid stays in the layout, so input transparency is toggled along with
            // opacity to keep hidden buttons from catching taps.
            openInNewTab.InputTransparent = false;
            openInNewTab.FadeTo(1, 333, Easing.CubicInOut);
        }

        private void SwipeGestureRecognizer_Swiped_Close(object sender, SwipedEventArgs e)
        {
            SfEffectsView currentEffectsView = (SfEffectsView)sender;

            HideOpenInNewTabButton(currentEffectsView);
            openEffectsViews.Remove(currentEffectsView);
        }

        private void HideOpenInNewTabButton(SfEffectsView currentEffectsView)
        {
            currentEffectsView.TranslateTo(0, 0, 125, Easing.CubicInOut);

            Grid openInNewTab = currentEffectsView.Parent.FindByName("openInNewTabGrid") as Grid;
            openInNewTab.IsEnabled = false;
            openInNewTab.InputTransparent = true;
            // Hiding fades in 125 ms, faster than the 333 ms used when showing.
            openInNewTab.FadeTo(0, 125, Easing.CubicInOut);
        }

        private void CloseOpenDocumentSwipes()
        {
            foreach (SfEffectsView effectsView in openEffectsViews)
            {

                HideOpenInNewTabButton(effectsView);
            }

            // The list is cleared after the loop rather than inside it, because a collection
            // cannot be changed during a foreach.
            openEffectsViews.Clear();
        }
        #endregion

        private void DocumentTemplateEffectsView_BindingContextChanged(object sender, EventArgs e)
        {
            // When a row view gets a new binding context, its button is hidden so the row does not
            // keep the open state it had for the earlier document; the view is not removed from
            // openEffectsViews here.
            HideOpenInNewTabButton(sender as SfEffectsView);
        }

        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
        }
        #endregion

        #region Filters
        private void ShowFilters()
        {
            FiltersChip.IsEnabled = true;
            FiltersChip.InputTransparent = false;
            FiltersChip.FadeTo(1, 333);
        }

        private void HideFilters()
        {
            FiltersChip.IsEnabled = false;
            FiltersChip.InputTransparent = true;
            FiltersChip.FadeTo(0, 125);
        }

        private void ChipGroup_SelectionChanging(object sender, Syncfusion.Buttons.XForms.SfChip.SelectionChangingEventArgs e)
        {
            // AddedItem or RemovedItem may be null when a change only selects or only deselects a
            // chip.
            if (e.AddedItem != null)
            {
                (e.AddedItem as DocumentFilterItem).IsChecked = true;
            }
            if (e.RemovedItem != null)
            {
                (e.RemovedItem as DocumentFilterItem).IsChecked = false;
            }

            // Only the added item is passed, so on a pure deselection the view model receives
            // null.
            DocumentLibraryPageViewModel.FilterTypeStateChanged((e.AddedItem as DocumentFilterItem));
        }
        #endregion

        #region Events
        private void DocumentLibraryPageViewModel_ShowFilters(object sender, EventArgs e)
        {
            ShowFilters();
        }

        private void DocumentLibraryPageViewModel_HideFilters(object sender, EventArgs e)
        {
            HideFilters();
        }

        private void DocumentLibraryPageViewModel_DismissPopup(object sender, EventArgs e)
        {
            
        }

        private void DocumentLibraryPageViewModel_ScrollDocumentEvent(object sender, IDocument document)
        {
            ScrollToDocument(document);
        }

        private async void DocumentLibraryPageViewModel_ResetSwipe(object sender, EventArgs e)
        {
            // The view calls are run through MainThread so that they execute on the UI thread
            // whichever thread raised the event.
            await MainThread.InvokeOnMainThreadAsync(() =>
            {
                TableSections.ResetSwipe(false);
                TableSections.RefreshListViewItem(-1, -1, false);
                // After the list's own swipe state is reset, the rows this page slid open are
                // closed as well.
                CloseOpenDocumentSwipes();
            });
        }

        private async void DocumentLibraryPageViewModel_RequestRedraw(object sender, EventArgs e)
        {
            await MainThread.InvokeOnMainThreadAsync(() =>
            {
                hTableContents.RefreshView(false);
            });
        }

        private void DocumentLibraryPageViewModel_onShowSectionOnTOC(object sender, ShowSectionArgs e)
        {
            ScrollToSection(e);
        }

        private void DocumentLibraryPageViewModel_ShowDocInfoPopup(object sender, EventArgs e)
        {
            // The info popup is anchored to TableDataButtonsContainer and aligned to its bottom
            // edge.
            infoPopOutLayout.ShowRelativeToView(TableDataButtonsContainer, Syncfusion.XForms.PopupLayout.RelativePosition.AlignBottom);
        }

        #endregion
    }
}
