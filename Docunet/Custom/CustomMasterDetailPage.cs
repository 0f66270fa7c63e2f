using System;
using Xamarin.Forms;

namespace Docunet.Custom
{
    /// <summary>
    /// The app's master-detail shell with a pinnable side menu. Each call raises its event for the
    /// platform renderer (Android: CustomMasterDetailPageRenderer opens, locks and resizes the
    /// drawer). With no renderer listening (other platforms, or the headless driver) the page
    /// itself carries the change through MasterBehavior and IsPresented.
    /// </summary>
    public class CustomMasterDetailPage : MasterDetailPage
    {
        public event EventHandler OnShowMaster;

        public event EventHandler OnPinMaster;

        public event EventHandler OnUnpinAndHideMaster;

        public event EventHandler OnUnpinAndShowMaster;

        public bool IsPinned { get; set; }

        public void ShowMaster()
        {
            if (OnShowMaster != null)
            {
                OnShowMaster(this, EventArgs.Empty);
                return;
            }
            IsPresented = true;
        }

        public void PinMaster()
        {
            if (OnPinMaster != null)
            {
                OnPinMaster(this, EventArgs.Empty);
                return;
            }
            MasterBehavior = MasterBehavior.Split;
            IsPresented = true;
        }

        public void UnpinAndHideMaster()
        {
            if (OnUnpinAndHideMaster != null)
            {
                OnUnpinAndHideMaster(this, EventArgs.Empty);
                return;
            }
            MasterBehavior = MasterBehavior.Popover;
            IsPresented = false;
        }

        public void UnpinAndShowMaster()
        {
            if (OnUnpinAndShowMaster != null)
            {
                OnUnpinAndShowMaster(this, EventArgs.Empty);
                return;
            }
            MasterBehavior = MasterBehavior.Popover;
            IsPresented = true;
        }
    }
}
