using System;
using Docunet.Events.Navigation;
using Prism;
using Prism.Events;
using Prism.Ioc;
using Xamarin.Forms;

namespace Docunet.Behaviours
{
    /// <summary>
    /// Keeps IActiveAware.IsActive of a tabbed page's children in step with the selected tab: the
    /// tab left is set inactive, the tab shown active, and TabbedPageChangedEvent is published
    /// with the tab shown.
    /// </summary>
    public class ActivePageTabbedPageBehavior : Behavior<TabbedPage>
    {
        private Page activePage;

        protected override void OnAttachedTo(TabbedPage bindable)
        {
            base.OnAttachedTo(bindable);
            bindable.CurrentPageChanged += OnCurrentPageChanged;
            SetActive(bindable.CurrentPage, false);
        }

        protected override void OnDetachingFrom(TabbedPage bindable)
        {
            bindable.CurrentPageChanged -= OnCurrentPageChanged;
            activePage = null;
            base.OnDetachingFrom(bindable);
        }

        private void OnCurrentPageChanged(object sender, EventArgs e)
        {
            SetActive((sender as TabbedPage)?.CurrentPage, true);
        }

        private void SetActive(Page page, bool publish)
        {
            if (page == activePage)
            {
                return;
            }
            if (activePage is IActiveAware previous)
            {
                previous.IsActive = false;
            }
            activePage = page;
            if (page is IActiveAware current)
            {
                current.IsActive = true;
                if (publish)
                {
                    PrismApplicationBase.Current?.Container?.Resolve<IEventAggregator>().GetEvent<TabbedPageChangedEvent>().Publish(current);
                }
            }
        }
    }
}
