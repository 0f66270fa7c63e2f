/*
 * Holds the table view's current document and section, plus header texts and derived flags that
 * bindings read. SetDocument switches documents, clears the section and copies the new document's
 * table headers. Setting CurrentSection raises the section-derived flags only when the reference
 * changes. Text scale loads lazily from the layout service and follows its text-size event.
 */
using Docunet.Services;
using Prism.Mvvm;
using System;

namespace Docunet.Model.Documents
{
    public class TableState : BindableBase
    {
        private IDocument _currentDocument;
        private TableContentSection _currentSection;
        private string _tableTitleHeader;
        private string _tableDetailHeader;
        private ILayoutService layoutService;

        /// <summary>
        /// HasDocument is raised on every set, because SetProperty announces only CurrentDocument
        /// itself.
        /// </summary>
        public IDocument CurrentDocument {
            get => _currentDocument;
			set {
                SetProperty(ref _currentDocument, value);
				RaisePropertyChanged(nameof(HasDocument));
			}
        }

        public TableContentSection CurrentSection { 
            get => _currentSection;
            set {
                // Compared before SetProperty stores the value; afterwards the comparison would
                // always be equal.
                var hasSectionChanged = CurrentSection != value;
                SetProperty(ref _currentSection, value);

                if (hasSectionChanged) { 
                    RaisePropertyChanged(nameof(HasSection));
                    RaisePropertyChanged(nameof(HasParentForSection));
                    RaisePropertyChanged(nameof(SectionHasChildren));                    
                }
            }
        }

		/// <summary>
		/// A document whose Code is "BRANDING" counts as no document. The setter ignores its value
		/// and only raises the change.
		/// </summary>
		public bool HasDocument
		{
            get => CurrentDocument != null && !CurrentDocument.Code.Equals("BRANDING");
			set => RaisePropertyChanged(nameof(HasDocument));
		}

		public bool HasSection => CurrentSection != null;

        /// <summary>
        /// Parent defaults to an empty string rather than null, so an empty Parent counts as no
        /// parent for top-level sections parsed from JSON.
        /// </summary>
        public bool HasParentForSection => HasSection && !string.IsNullOrEmpty(CurrentSection.Parent);

        public bool SectionHasChildren => HasSection && CurrentSection.HasChildren;

        /// <summary>
        /// Returns true only for a non-null document that differs from the current one by Equals;
        /// null or equal input changes nothing and returns false. The section is cleared before the
        /// headers are copied from the new document.
        /// </summary>
        public bool SetDocument(IDocument newDocument) {
			if (newDocument != null)
			{
				if (CurrentDocument == null || !CurrentDocument.Equals(newDocument))
				{
                    CurrentDocument = newDocument;
                    CurrentSection = null;
                    TableDetailHeader = CurrentDocument.TableDetail;
                    TableTitleHeader = CurrentDocument.TableTitle;
					return true;
				}
			}

            return false;
        }

        public string TableTitleHeader {
            get => _tableTitleHeader;
            set => SetProperty(ref _tableTitleHeader, value);
        }

        public string TableDetailHeader {
            get => _tableDetailHeader;
            set => SetProperty(ref _tableDetailHeader, value);
        }

        /// <summary>
        /// -1 means not yet loaded from configuration.
        /// </summary>
        private double textScaleFactor = -1;
        public double TextScaleFactor {
            get {
                if (textScaleFactor == -1)
                {
                    textScaleFactor = LayoutService.DocunetConfiguration.TextSize;
                }

                return textScaleFactor;
            }
            set => SetProperty(ref textScaleFactor, value);
        }

        /// <summary>
        /// No ResetLayout happens here, so TextScaleFactor relies on the configuration already
        /// being present.
        /// </summary>
        private ILayoutService LayoutService {
            get {
                if (layoutService == null) {
                    layoutService = (ILayoutService)Prism.PrismApplicationBase.Current.Container.Resolve(typeof(ILayoutService));
                    layoutService.OnTextSizeChanged += LayoutService_OnTextSizeChanged;
                }

                return layoutService;
            }
        }
        private void LayoutService_OnTextSizeChanged(object sender, double e) {
            TextScaleFactor = e;
        }
    }
}
