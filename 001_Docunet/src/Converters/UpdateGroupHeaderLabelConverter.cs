using System.Linq;
using Docunet.Model.Documents;

namespace Docunet.Converters
{
    /// <summary>
    /// Header text of a group in the update and install lists: the group's name and how many
    /// documents it holds, for example "Mandatory Documents (3)".
    /// </summary>
    public class UpdateGroupHeaderLabelConverter : UpdateGroupTitleBase
    {
        public string GetUpdateGroupHeaderLabel(IHGroupResponse group) => Label(group);

        public string GetInstallGroupHeaderLabel(IHGroupResponse group) => Label(group);

        private static string Label(IHGroupResponse group)
        {
            if (group == null)
            {
                return string.Empty;
            }
            return $"{group.Name} ({CountDocuments(group)})";
        }

        private static int CountDocuments(IHGroupResponse group)
        {
            return group.Documents.Count(d => !d.NoDocumentsPresent) + group.Groups.Sum(g => CountDocuments(g));
        }
    }
}
