/*
 * Maps document codes and responses to storage folder and file names, and adds a weak text-size
 * subscription and two list helpers. The code "BRANDING" is special: its folder is "common" and
 * its content file is "branding.vff", while other documents use their own code and UpdateFileName.
 * The SQLite file-name helpers return the same fixed names for every response.
 */
using Docunet.Model.AppData.Documents;
using Docunet.Model.Documents;
using System;
using System.Collections.Generic;
using Docunet.Services;

namespace Docunet.Extensions
{
    public static class DocunetExtensions
    {
        /// <summary>
        /// The comparison is exact and case-sensitive; a null code is returned unchanged as null.
        /// </summary>
        public static string GetDocumentFolderName(this string code) => code == "BRANDING" ? "common" : code;
        public static bool IsBranding(this IDocumentResponse response) => response?.Code == "BRANDING";
        /// <summary>
        /// A null document gives false, and so does a null Response, because the response overload
        /// uses a null-conditional access.
        /// </summary>
        public static bool IsBranding(this IDocument document) => document == null ? false : document.Response.IsBranding();
        public static bool IsCrewNet(this IDocument document) => document is CrewNetDocument;
        /// <summary>
        /// A null response is not branding, so it reaches response.Code and throws
        /// NullReferenceException.
        /// </summary>
        public static string GetDocumentFolderName(this IDocumentResponse response) => IsBranding(response) ? "common" : response.Code;
        public static string GetContentSQLiteFileName(this IDocumentResponse response) => "content.sqlite";
        public static string GetFTSSQLiteFileName(this IDocumentResponse response) => "fts.sqlite";
        public static string GetManualSQLiteFileName(this IDocumentResponse response) => "manual.sqlite";
        public static string GetTempManualSQLiteFileName(this IDocumentResponse response) => "manual-temp.sqlite";
        public static string GetTempContentSQLiteFileName(this IDocumentResponse response) => "content-temp.sqlite";
        public static string GetContentVFFFileName(this IDocumentResponse response) => IsBranding(response) ? "branding.vff" : response.UpdateFileName;
        /// <summary>
        /// Subscribes to OnTextSizeChanged holding the listener only weakly, so the long-lived
        /// service does not keep discarded rows alive; the handler removes itself once the
        /// listener is gone. onChanged must not capture the listener.
        /// </summary>
        public static void SubscribeTextSizeWeakly<T>(this ILayoutService layoutService, T listener, Action<T, object, double> onChanged) where T : class
        {
            // Only the WeakReference points at the listener, so the service's handler list does
            // not keep it alive.
            var weakListener = new WeakReference<T>(listener);
            // Declared before assignment so the lambda can refer to itself when unsubscribing.
            EventHandler<double> handler = null;
            handler = (sender, size) =>
            {
                if (weakListener.TryGetTarget(out T target))
                {
                    onChanged(target, sender, size);
                }
                else
                {
                    // Removal happens on the first text-size change after the listener has been
                    // collected, not at collection time.
                    layoutService.OnTextSizeChanged -= handler;
                }
            };
            layoutService.OnTextSizeChanged += handler;
        }


    }

    public static class ObservableCollectionExtension
    {
        /// <summary>
        /// Clear raises a Reset notification, followed by one Add notification per item. If items
        /// is null, the collection has already been emptied when foreach throws.
        /// </summary>
        public static void ReplaceAll<T>(this System.Collections.ObjectModel.ObservableCollection<T> obCol, IList<T> items)
        {
            obCol.Clear();

            foreach (var item in items)
            {
                obCol.Add(item);
            }
        }

        /// <summary>
        /// Moves the item at oldIndex to newIndex, shifting the items between.
        /// </summary>
        public static void MoveTo<T>(this IList<T> list, int oldIndex, int newIndex)
        {
            // newIndex counts positions after the removal. For example, [A,B,C,D] with MoveTo(0,2)
            // becomes [B,C,D] and then [B,C,A,D]. Both indices must lie within 0 to Count-1.
            var item = list[oldIndex];
            list.RemoveAt(oldIndex);
            list.Insert(newIndex, item);
        }
    }
}
