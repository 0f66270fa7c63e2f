/*
 * Holds one bindable breadcrumb entry that points at a document or a table-of-contents section,
 * with a text scale kept in step with the layout service. The service is resolved from the Prism
 * container only on the first read of TextScaleFactor, and that same step subscribes the item to
 * later text-size changes.
 */
using System.ComponentModel;

using Prism;
using Prism.Ioc;
using Prism.Mvvm;
using Docunet.Extensions;
using Docunet.Services;

namespace Docunet.Model.Documents
{
    public class BreadcrumbItem : BindableBase
    {
        private double textScaleFactor = -1;

        private ILayoutService layoutService;
        /// <summary>
        /// The service is resolved once. A null configuration is reset first so the TextSize read
        /// below has a value to return.
        /// </summary>
        private ILayoutService LayoutService
        {
            get
            {
                if (layoutService == null)
                {
                    layoutService = (ILayoutService)PrismApplicationBase.Current.Container.Resolve(typeof(ILayoutService));
                    if (layoutService.DocunetConfiguration == null)
                    {
                        layoutService.ResetLayout();
                    }

                    // The handler holds this item only weakly, so the service does not keep it alive.
                    layoutService.SubscribeTextSizeWeakly(this, (item, sender, size) => item.LayoutService_OnTextSizeChanged(sender, size));
                }

                return layoutService;
            }
        }

        public TableContentSection TableContentSection { get; set; } 
        public IDocument Document { get; set; }
        public bool IsHome { get; set; }
        public bool IsRoot { get; set; }
        public string Title { get; set; }

        public double TextScaleFactor 
        {
            get
            {
                // The value -1 marks "not yet read". The first get copies the configured size and,
                // through LayoutService, starts the subscription.
                if (textScaleFactor == -1)
                {
                    textScaleFactor = LayoutService.DocunetConfiguration.TextSize;
                }

                return textScaleFactor;
            }
            set
            {
                SetProperty(ref textScaleFactor, value);
            }
        }

        private void LayoutService_OnTextSizeChanged(object sender, double e)
        {
            TextScaleFactor = e;
        }
    }
}
