/*
 * Backs the annotations tab by keeping the annotation list held by the web view service in step
 * with the annotate service's filter results. It turns taps, holds, swipes and drags on that list
 * into opening, deleting and reordering annotations. Changes to the filter text, category or
 * current-document switch, and both aggregator events, all rerun one filter routine that clears
 * the list and refills it. Edit mode blocks opening and holding, and leaving it clears any delete
 * marks. Editing, opening and deleting end by raising ResetSwipe, and Destroy drops the two event
 * subscriptions taken in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Docunet.Constants;
using Docunet.Events;
using Docunet.Internal;
using Docunet.Model.Search;
using Docunet.Services;
using Docunet.Services.Extras;
using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using Prism.Services;
using Syncfusion.ListView.XForms;
using Dordetro.Core.Services.Interfaces;
using Xamarin.Forms;
using IAppService = Docunet.Services.IAppService;

namespace Docunet.ViewModels.TabbedPages
{
    /// <summary>
    /// View model for the annotations tab: lists the annotations of the library or of the current
    /// document, filtered by text and category, opens, deletes and reorders them.
    /// </summary>
    public class AnnotationsPageViewModel : ViewModelBase, IIconChange
    {
        /// <summary>
        /// Static, so these image sources are created once and shared by every instance.
        /// </summary>
        private static readonly ImageSource OpenInNewTabImageSource = StaticMethods.GetImagePath("openinnewtab.png");
        private static readonly ImageSource SwipeToDeleteImageSource = StaticMethods.GetImagePath("delete.png");

        private readonly IDocunetWebViewService docunetWebViewService;
        private readonly IAnnotateService annotateService;
        private readonly ICurrentDocumentPositionService positionService;
        private readonly IPageDialogService pageDialogService;
        private readonly ILayoutService layoutService;

        private bool isSelected;
        private bool showAnnotationEdit;
        private bool onCurrentDocument;
        /// <summary>
        /// Starts empty rather than null, and the setter also maps null to empty, so the filter is
        /// never given null text.
        /// </summary>
        private string filterText = string.Empty;
        /// <summary>
        /// ANY is the no-category value, and it is also used whenever a null category is set.
        /// </summary>
        private AnnotationCategory selectedCategory = AnnotationCategory.ANY;

        public AnnotationsPageViewModel(INavigationService navigationService,
                                        IEventAggregator eventAggregator,
                                        IAppService appService,
                                        ILoggingService loggingService,
                                        IDocunetWebViewService docunetWebViewService,
                                        IAnnotateService annotateService,
                                        ICurrentDocumentPositionService positionService,
                                        IPageDialogService pageDialogService,
                                        ILayoutService layoutService)
            : base(navigationService, appService, loggingService, eventAggregator)
        {
            this.docunetWebViewService = docunetWebViewService;
            this.annotateService = annotateService;
            this.positionService = positionService;
            this.pageDialogService = pageDialogService;
            this.layoutService = layoutService;

            // Annotations reads this object's Items, so it must exist before any binding or filter
            // touches it. An existing one is kept, so results filled earlier survive a new view
            // model.
            if (docunetWebViewService.AnnotationResults == null)
            {
                docunetWebViewService.AnnotationResults = new AnnotationResults();
            }

            // Fixed order for the category picker, with ANY first as the unfiltered choice.
            Categories = new List<AnnotationCategory>
            {
                AnnotationCategory.ANY, AnnotationCategory.BLACKYELLOWHIGHLIGHT, AnnotationCategory.BLACKREDHIGHLIGHT,
                AnnotationCategory.BLACKGREENHIGHLIGHT, AnnotationCategory.BLACKBLUEHIGHLIGHT, AnnotationCategory.WHITEBLACKHIGHLIGHT,
                AnnotationCategory.BOOKMARK, AnnotationCategory.STICKYNOTE
            };

            // Press and swipe share OpenAnnotation and differ only in whether the document opens
            // in a new tab.
            OnAnnotationPressedCommand = new DelegateCommand<MarshalledAnnotationResult>(a => OpenAnnotation(a, false));
            OnAnnotationHeldCommand = new DelegateCommand<MarshalledAnnotationResult>(HoldAnnotation);
            OnAnnotationSwipeCommand = new DelegateCommand<MarshalledAnnotationResult>(a => OpenAnnotation(a, true));
            // The swipe and the delete mark both pass the annotation id to DeleteAnnotation, so
            // both ask for confirmation.
            SwipeToDeleteAnnotationCommand = new DelegateCommand<string>(DeleteAnnotation);
            AnnotationForDeleteCommand = new DelegateCommand<string>(DeleteAnnotation);
            // Shows the annotation's status error message, or an empty message when the annotation
            // or its status is null.
            OnRepairAnnotationsSelectedCommand = new DelegateCommand<MarshalledAnnotationResult>(async a =>
                await pageDialogService.DisplayAlertAsync("Annotation", a?.Status?.ErrorMessage ?? string.Empty, "OK"));
            AnnotationEditCommand = new DelegateCommand<string>(HandleAnnotationEdit);
            FilterAnnotationsCommand = new DelegateCommand(FilterAnnotations);
            // A null category coming from the picker falls back to ANY.
            CategorySelectedCommand = new DelegateCommand<AnnotationCategory>(c => SelectedCategory = c ?? AnnotationCategory.ANY);

            // Both events rerun the same filter, and Destroy unsubscribes these same handlers.
            EventAggregator.GetEvent<RequestAnnotationFilterEvent>().Subscribe(FilterAnnotations);
            EventAggregator.GetEvent<SetAnnotationResultsEvent>().Subscribe(FilterAnnotations);
        }

        /// <summary>
        /// Raised after edit mode changes, after an open attempt and after a delete prompt.
        /// </summary>
        public event EventHandler ResetSwipe;

        public DelegateCommand<MarshalledAnnotationResult> OnAnnotationPressedCommand { get; }
        public DelegateCommand<MarshalledAnnotationResult> OnAnnotationHeldCommand { get; }
        public DelegateCommand<MarshalledAnnotationResult> OnAnnotationSwipeCommand { get; }
        public DelegateCommand<string> SwipeToDeleteAnnotationCommand { get; }
        public DelegateCommand<string> AnnotationForDeleteCommand { get; }
        public DelegateCommand<MarshalledAnnotationResult> OnRepairAnnotationsSelectedCommand { get; }
        public DelegateCommand<string> AnnotationEditCommand { get; }
        public DelegateCommand FilterAnnotationsCommand { get; }
        public DelegateCommand<AnnotationCategory> CategorySelectedCommand { get; }

        public bool IsSelected
        {
            get => isSelected;
            set
            {
                SetProperty(ref isSelected, value);
                // CurrentIcon depends on IsSelected, so its change is raised here as well.
                RaisePropertyChanged(nameof(CurrentIcon));
            }
        }

        public string CurrentIcon => IsSelected ? "ic_action_annotations_selected.png" : "ic_action_annotations.png";

        public ImageSource OpenInNewTabImage => OpenInNewTabImageSource;

        public ImageSource SwipeToDeleteImage => SwipeToDeleteImageSource;

        /// <summary>
        /// The bound list is whatever the web view service's results expose, and filtering,
        /// reordering and deleting all work on it through this property.
        /// </summary>
        public ObservableCollection<MarshalledAnnotationResult> Annotations => docunetWebViewService.AnnotationResults.Items;

        /// <summary>
        /// Computed, so code that changes Annotations raises its change by hand, as
        /// FilterAnnotations and DeleteAnnotation do.
        /// </summary>
        public bool HasNoAnnotations => Annotations.Count == 0;

        public List<AnnotationCategory> Categories { get; }

        /// <summary>In edit mode the rows show their delete marks and can be dragged; taps do not open them.</summary>
        public bool ShowAnnotationEdit
        {
            get => showAnnotationEdit;
            set
            {
                SetProperty(ref showAnnotationEdit, value);
                // EnableAnnotationClick is the inverse of this flag, so its binding is refreshed
                // together with it.
                RaisePropertyChanged(nameof(EnableAnnotationClick));
            }
        }

        public bool EnableAnnotationClick => !ShowAnnotationEdit;

        public string FilterText
        {
            get => filterText;
            set
            {
                // SetProperty returns false when the value is unchanged, so setting the same text
                // again does not refilter.
                if (SetProperty(ref filterText, value ?? string.Empty))
                {
                    FilterAnnotations();
                }
            }
        }

        public bool OnCurrentDocument
        {
            get => onCurrentDocument;
            set
            {
                // Only a real change refilters, and the flag takes effect only while a current
                // document exists.
                if (SetProperty(ref onCurrentDocument, value))
                {
                    FilterAnnotations();
                }
            }
        }

        public AnnotationCategory SelectedCategory
        {
            get => selectedCategory;
            set
            {
                if (SetProperty(ref selectedCategory, value ?? AnnotationCategory.ANY))
                {
                    FilterAnnotations();
                }
            }
        }

        /// <summary>"Edit" enters edit mode; anything else ("Done") leaves it and drops the delete marks.</summary>
        public void HandleAnnotationEdit(string mode)
        {
            // "Edit" sets true, while "Done", null or any other string sets false.
            ShowAnnotationEdit = mode == "Edit";
            if (!ShowAnnotationEdit)
            {
                // Only rows still marked are reset, and each one is notified after its flag is
                // cleared.
                foreach (var annotation in Annotations.Where(a => a.SelectedForDelete))
                {
                    annotation.SelectedForDelete = false;
                    annotation.NotifySelectedForDelete();
                }
            }
            ResetSwipe?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Moves the dropped row in the list and stores the new order.</summary>
        public void AnnotationItemDropped(SfListView listView, ItemDraggingEventArgs e)
        {
            // Skips drops that did not move, and old indexes outside the list, which Move would
            // reject.
            if (e.OldIndex == e.NewIndex || e.OldIndex < 0 || e.OldIndex >= Annotations.Count)
            {
                return;
            }
            // Clamps the target into range. For example, with 5 rows a NewIndex of 7 becomes 4 and
            // -1 becomes 0.
            int newIndex = Math.Max(0, Math.Min(e.NewIndex, Annotations.Count - 1));
            Annotations.Move(e.OldIndex, newIndex);
            // Sends the full id order after the move, so the stored order matches the list on
            // screen.
            annotateService.SetAnnotationOrder(Annotations.Select(a => a.Id).ToList());
        }

        private void FilterAnnotations()
        {
            var document = positionService.CurrentDocument;
            // Filtering by document is asked for only when the switch is on and a document is
            // open. With no document open, the unrestricted filter runs even if the switch is on.
            var results = annotateService.FilterAnnotations(document, OnCurrentDocument && document != null, FilterText, SelectedCategory);
            // The list is cleared and refilled in place rather than replaced, so bindings to
            // Annotations stay attached. A null result leaves the list empty.
            Annotations.Clear();
            if (results != null)
            {
                foreach (var annotation in results)
                {
                    Annotations.Add(annotation);
                }
            }
            RaisePropertyChanged(nameof(HasNoAnnotations));
        }

        private async void OpenAnnotation(MarshalledAnnotationResult annotation, bool newTab)
        {
            // Nothing opens in edit mode, or for an annotation with no referenced document.
            if (annotation == null || ShowAnnotationEdit || annotation.ReferencedDocument == null)
            {
                return;
            }
            // The annotation is marked active before navigating, so it stays marked even when
            // opening fails.
            docunetWebViewService.AnnotationResults.SetActiveAnnotation(annotation.Id);
            bool opened = newTab
                ? await positionService.UserOpensDocumentAtAnchorInNewTab(annotation.ReferencedDocument, annotation.ManualPage, annotation.Anchor)
                : await positionService.UserOpensDocumentAtAnchor(annotation.ReferencedDocument, annotation.ManualPage, annotation.Anchor);
            // A failed open is only logged, and the user sees no dialog.
            if (!opened)
            {
                LoggerFacade.Log("Annotation could not be opened", Prism.Logging.Category.Warn, Prism.Logging.Priority.Medium);
            }
            ResetSwipe?.Invoke(this, EventArgs.Empty);
        }

        private async void HoldAnnotation(MarshalledAnnotationResult annotation)
        {
            if (annotation == null || ShowAnnotationEdit)
            {
                return;
            }
            // Opens in a new tab only when the user answers Yes; No leaves everything as it was.
            if (await pageDialogService.DisplayAlertAsync("New Tab", "Would you like to open this annotation in a new tab?", "Yes", "No"))
            {
                OpenAnnotation(annotation, true);
            }
        }

        private async void DeleteAnnotation(string id)
        {
            if (string.IsNullOrEmpty(id))
            {
                return;
            }
            // The annotation leaves the list only when the user confirms and the annotate service
            // reports it deleted. Otherwise the list is unchanged, but the swipe is still reset.
            if (await pageDialogService.DisplayAlertAsync("Delete", "Delete this annotation?", "Delete", "Cancel")
                && annotateService.DeleteAnnotation(id))
            {
                docunetWebViewService.AnnotationResults.Remove(id);
                RaisePropertyChanged(nameof(HasNoAnnotations));
            }
            ResetSwipe?.Invoke(this, EventArgs.Empty);
        }

        public override void Destroy()
        {
            base.Destroy();
            // Passes the same handlers that were subscribed in the constructor, so these events no
            // longer trigger filter runs.
            EventAggregator.GetEvent<RequestAnnotationFilterEvent>().Unsubscribe(FilterAnnotations);
            EventAggregator.GetEvent<SetAnnotationResultsEvent>().Unsubscribe(FilterAnnotations);
        }
    }
}
