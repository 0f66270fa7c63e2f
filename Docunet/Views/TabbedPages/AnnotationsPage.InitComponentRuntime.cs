/*
 * Builds the page from its XAML markup at runtime, then fills the page's fields with the named
 * elements from that markup so code elsewhere in the partial class can reach them. Loading must
 * come first, because the lookups search the name scope that loading creates.
 */
using Docunet.ViewModels;
using System.CodeDom.Compiler;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Docunet.Views.TabbedPages
{
    public partial class AnnotationsPage : ContentPage, global::Docunet.Behaviours.IActiveAware, global::Prism.Navigation.IDestructible
    {
        /// <summary>
        /// Each lookup uses the exact name string from the markup, and the requested type has to
        /// match that element's type there.
        /// </summary>
        private void __InitComponentRuntime()
        {
            // Parses the markup for AnnotationsPage into this instance, creating its children and
            // registering each named element.
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(AnnotationsPage));
            DocunetPageContainer = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Docunet.Views.Custom.BorderGrid>(this, "DocunetPageContainer");
            AnnotationDoneButton = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Flex.Controls.FlexButton>(this, "AnnotationDoneButton");
            AnnotationEditButton = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Flex.Controls.FlexButton>(this, "AnnotationEditButton");
            GlobalAddBookmark = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Docunet.Views.Custom.ImageWithToolTip>(this, "GlobalAddBookmark");
            AnnotationTableContentEntry = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Docunet.Views.Custom.LeftAlignedEntry>(this, "AnnotationTableContentEntry");
            // The lookups do not depend on each other, so their order here does not matter.
            OnCurrentDocumentToggle = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Syncfusion.XForms.Buttons.SfSwitch>(this, "OnCurrentDocumentToggle");
            currentCategoryBackrgound = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.StackLayout>(this, "currentCategoryBackrgound");
            CurrentCategoryImage = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Image>(this, "CurrentCategoryImage");
            currentCategoryText = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "currentCategoryText");
            AnnotationResultsDataControl = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Syncfusion.ListView.XForms.SfListView>(this, "AnnotationResultsDataControl");
            // Templates are looked up the same way as views, so both swipe templates need names in
            // the markup's name scope too.
            LeftSwipeNewTabTemplate = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.DataTemplate>(this, "LeftSwipeNewTabTemplate");
            RightSwipeToDeleteTemplate = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.DataTemplate>(this, "RightSwipeToDeleteTemplate");
            // Any later setup that touches these fields should run only after this method returns.
            AnnotationsToolTip = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "AnnotationsToolTip");
        }
    }
}
