using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Docunet.Model;
using Docunet.Model.Documents;

namespace Docunet.Services
{
    public delegate void SaveTags(object sender, EventArgs e);

    public interface ITagService
    {
        event SaveTags OnSaveTagChanges;

        /// <summary>
        /// ObservableCollection raises change notifications on every Add or Remove, so bound views
        /// update per item.
        /// </summary>
        ObservableCollection<Tag> AllTags { get; }

        IList<Tag> SelectedTags { get; }

        void AddTag(Tag tag);

        void AddTagToSelected(Tag tag);

        /// <summary>
        /// Removes a given tag from the selected tags list if
        /// it is present in it.
        /// </summary>
        /// <param name="tag">Tag to remove.</param>
        void RemoveTagFromSelected(Tag tag);

        /// <summary>
        /// GetSharedTag returns a Tag for the given tag rather than a flag.
        /// </summary>
        Tag GetSharedTag(Tag tag);

        /// <summary>
        /// Checks if there is a intersection between an array of tags
        /// and the tags that are currently selected.
        /// </summary>
        /// <param name="tags">An array of tags to compare against the selected tags.</param>
        /// <returns>True if there is at least one match between the given tags and the selected tags.</returns>
        bool CheckIfTagsSelected(Tag[] tags);

        /// <summary>
        /// Clears all selected tags in the SelectedTags list.
        /// </summary>
        void ClearTags();

        /// <summary>
        /// Named arguments must use the parameter name as spelled here.
        /// </summary>
        void LoadFromConfiguration(DocunetConfiguration cofig);
    }
}
