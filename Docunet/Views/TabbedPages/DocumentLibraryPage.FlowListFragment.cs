/*
 * Releases the lvReleaseNote view at three points: when the page's or flow_list's binding context
 * changes, when DocumentFlowViewModel raises idleEvent, and on Destroy. The static idleEvent
 * subscription is re-added on every non-null binding context and removed on Destroy. Destroy also
 * cancels and disposes the PDF search and empties its collection.
 */
using Docunet.Behaviours;
using Docunet.Extentions;
using Docunet.Services;
using Docunet.Services.Interfaces;
using Docunet.ViewModels.TabbedPages;
using Prism.Navigation;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Docunet.Views.TabbedPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DocumentLibraryPage : ContentPage, IActiveAware, IDestructible
    {
        public DocumentLibraryPage()
        {
            InitializeComponent();
            this.Behaviors.Add(new EventToCommandBehaviour()
            {
                EventName = "Appearing",
                Command = new ActiveAwareCommand(this)
            });
            
            // Routes flow_list's binding context changes to the page's own override, so either
            // change triggers the same release and resubscribe logic.
            flow_list.BindingContextChanged += Flow_list_BindingContextChanged;
        }

        void IDestructible.Destroy()
        {
            // Unhook events so State isn't leaked.
            if (lvReleaseNote != null)
            {
                lvReleaseNote.DataSource = null;
                lvReleaseNote.Dispose();
                // Nulling the field makes later release calls skip it, so the three release paths
                // never dispose it twice.
                lvReleaseNote = null;
            }

            DocumentFlowViewModel.idleEvent -= FlowViewModel_idleEvent;
            flow_list.BindingContextChanged -= Flow_list_BindingContextChanged;

            DisposeSearch();
        }

        void DisposeSearch()
        {
#pragma warning disable CS0618 // Type or member is obsolete
            if (SearchInPdf1 != null)
            {
                // The search is flagged as cancelled before it is disposed.
                SearchInPdf1.cancelSearch = true;
                SearchInPdf1.Dispose();
                SearchInPdf1 = null;
            }

            if (observableCollection != null)
            {
                observableCollection.Clear();
                observableCollection = null;
            }
#pragma warning restore CS0618 // Type or member is obsolete
        }

        void Flow_list_BindingContextChanged(object sender, EventArgs e)
        {
            OnBindingContextChanged();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            if (lvReleaseNote != null)
            {
                lvReleaseNote.DataSource = null;
                lvReleaseNote.Dispose();
                lvReleaseNote = null;
            }

            if (BindingContext != null)
            {
                DocumentFlowViewModel.idleEvent -= FlowViewModel_idleEvent;
                // Removing first keeps exactly one subscription, since this runs on every binding
                // context change and removing an absent handler does nothing.
                DocumentFlowViewModel.idleEvent += FlowViewModel_idleEvent;
            }
        }

        private void FlowViewModel_idleEvent(object sender, EventArgs e)
        {
            if (lvReleaseNote != null)
            {
                lvReleaseNote.DataSource = null;
                lvReleaseNote.Dispose();
                lvReleaseNote = null;
            }
        }

        /// <summary>
        /// Cleared and dropped in DisposeSearch along with the search.
        /// </summary>
        private System.Collections.IList observableCollection;
    }
}
