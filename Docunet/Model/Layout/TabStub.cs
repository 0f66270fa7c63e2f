/*
 * A bindable tab-strip entry that wraps a Tab and exposes its title, active flag, scroll position
 * and whether a close button shows. Callers push changes in: NotifyActive sets the active flag
 * against the current tab, NotifyTitleUpdate refreshes the title, and setting TabsCount refreshes
 * ShowCloseTab.
 */
using System;

using Prism.Mvvm;

using Xamarin.Forms;

namespace Docunet.Model.Layout
{
    [Obsolete("Obsolete", false)]
    public class TabStub : BindableBase
    {
        /// <summary>
        /// Loaded once and shared by every stub.
        /// </summary>
        private static readonly ImageSource CloseImageSource = Services.StaticMethods.GetImagePath("ic_close_tab.png");

        public ImageSource CloseImage => CloseImageSource;

        private Tab tab;
        public Tab Tab
        {
            get
            {
                return tab;
            }
            set
            {
                SetProperty(ref tab, value);
            }
        }

        public string Title => Tab.Title;

        private void SetTab(ref Tab tab)
        {
            this.tab = tab;
            RaisePropertyChanged(nameof(Tab));
            RaisePropertyChanged(nameof(Title));
        }

        public bool IsActive { get; set; }

        public double ScrollY { get; set; }


        internal void NotifyTitleUpdate()
        {
            RaisePropertyChanged(nameof(Title));
        }

        /// <summary>
        /// IsActive has no change notification of its own, so it is raised by hand here.
        /// ShowCloseTab, which depends on it, is raised with it.
        /// </summary>
        internal void NotifyActive(TabStub currentTab)
        {
            IsActive = Equals(currentTab);
            RaisePropertyChanged(nameof(IsActive));
            RaisePropertyChanged(nameof(TabsCount));
            RaisePropertyChanged(nameof(ShowCloseTab));
        }

        private int _tabsCount;
        public int TabsCount
        {
            get
            {
                return _tabsCount;
            }
            set
            {
                SetProperty(ref _tabsCount, value);
                RaisePropertyChanged(nameof(ShowCloseTab));
            }
        }

        /// <summary>
        /// True only for the active tab while more than one tab is open. For example, a TabsCount
        /// of 1 or 0 gives false.
        /// </summary>
        public bool ShowCloseTab
        {
            get
            {
                if (IsActive)
                {
                    if (TabsCount == 1)
                        return false;
                    if (TabsCount > 1)
                        return true;
                }
                return false;
            }
        }
    }
}
