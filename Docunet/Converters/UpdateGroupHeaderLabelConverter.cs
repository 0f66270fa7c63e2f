using System.Collections.Generic;
using System.Linq;
using Docunet.Model.Documents;

namespace Docunet.Converters
{
    /// <summary>
    /// Texts of a group header in the update and install trees: the action for the whole group
    /// ("Install All (3)", "Update All (3)", "Delete All (3)", or "Cancel" while any of its
    /// documents downloads) and the title with the count, for example "Mandatory Documents (3)".
    /// </summary>
    public class UpdateGroupHeaderLabelConverter : UpdateGroupTitleBase
    {
        public string GetUpdateGroupHeaderLabel(IHGroupResponse group) => Action(group, false);

        public string GetInstallGroupHeaderLabel(IHGroupResponse group) => Action(group, true);

        public string GetGroupTitle(IHGroupResponse group) => group == null ? string.Empty : $"{group.Name} ({DocumentsOf(group).Count})";

        private static string Action(IHGroupResponse group, bool installs)
        {
            var documents = group == null ? new List<IDocumentResponse>() : DocumentsOf(group);
            if (documents.Count == 0)
            {
                return string.Empty;
            }
            if (documents.Any(d => d.DownloadStarted))
            {
                return "Cancel";
            }
            var verb = installs ? "Delete" : documents.Any(d => d.Action == "update") ? "Update" : "Install";
            return $"{verb} All ({documents.Count})";
        }

        private static List<IDocumentResponse> DocumentsOf(IHGroupResponse group)
        {
            return group.Documents.Where(d => !d.NoDocumentsPresent).Cast<IDocumentResponse>()
                .Concat(group.Groups.SelectMany(g => DocumentsOf(g))).ToList();
        }
    }
}
