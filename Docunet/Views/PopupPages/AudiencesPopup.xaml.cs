/*
 * Shows a popup listing audiences that the user can narrow by typing into a text entry. Each text
 * change installs a filter predicate on the list's data source and reapplies it. The predicate
 * reads the text of the most recently edited entry. Once the first real layout has been recorded,
 * a width change closes the popup through the view model's command.
 */
using Docunet.ViewModels.PopupPages;
using Rg.Plugins.Popup.Pages;
using Syncfusion.ListView.XForms;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Docunet.Views.PopupPages
{
    public partial class AudiencesPopup : PopupPage
    {
        #region Constructor
        private double width;
        private double height;
        private Entry searchBar = null;

        public AudiencesPopup()
        {
            InitializeComponent();
            // Before layout, Xamarin.Forms reports -1 for both sizes, which marks the first
            // allocation.
            this.width = this.Width;
            this.height = this.Height;
        }

        #endregion

        #region Property
        internal AudiencesPopupViewModel ViewModel => this.BindingContext as AudiencesPopupViewModel;
        #endregion

        #region Override Methods

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            var oldWidth = this.width;
            base.OnSizeAllocated(width, height);
            // Repeated allocations of the same size are ignored.
            if (Equals(this.width, width) && Equals(this.height, height))
            {
                return;
            }
            this.width = width;
            this.height = height;
            // On the first allocation, the size is stored without closing the popup.
            if (Equals(oldWidth, -1.0))
            {
                return;
            }

            // Only width changes close the popup, for example 400 to 800; height-only changes do
            // not.
            if (!Equals(width, oldWidth))
            {
                ViewModel.ClosePopupCommand.Execute();
            }
        }
        #endregion

        #region Private Methods

        private void OnFilterTextChanged(object sender, TextChangedEventArgs e)
        {
            // Kept so the filter predicate can read the current text later.
            searchBar = sender as Entry;
            if (AudienceListView != null && AudienceListView.DataSource != null)
            {
                AudienceListView.DataSource.Filter = FilterAudiences;
                AudienceListView.DataSource.RefreshFilter();
            }
        }

        private bool FilterAudiences(object obj)
        {
            // With no entry or no text, every item stays visible.
            if (searchBar == null || searchBar.Text == null)
                return true;

            var entry = obj as string;
            // Case-insensitive substring match, so "Sales" matches "AL".
            if (entry.ToLower().Contains(searchBar.Text.ToLower()) || entry.ToLower().Contains(searchBar.Text.ToLower()))
                return true;

            return false;
        }
        #endregion
    }
}
