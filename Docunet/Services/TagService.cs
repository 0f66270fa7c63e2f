/*
 * Keeps one shared Tag instance per ID in AllTags and tracks selection through the
 * DocunetConfiguration supplied by LoadFromConfiguration. That call must come before adding or
 * selecting tags, because SelectedTags reads the configuration. Incoming tags are resolved to the
 * AllTags instance with the same ID and added if unknown. Selecting or deselecting sets the
 * Selected flag, updates the configuration and raises OnSaveTagChanges.
 */
using Docunet.Model;
using Docunet.Model.Documents;
using Prism.Logging;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Dordetro.Core.Interfaces;
using Dordetro.Core.Services.Interfaces;

namespace Docunet.Services
{
    public class TagService : ITagService
    {
        public event SaveTags OnSaveTagChanges;

        public ObservableCollection<Tag> AllTags { get; } = new ObservableCollection<Tag>();

        /// <summary>
        /// Reads through to the configuration, so it throws NullReferenceException until
        /// LoadFromConfiguration has set docunetConfig.
        /// </summary>
        public IList<Tag> SelectedTags => docunetConfig.SelectedTags;
        private readonly ILoggingService loggingService;

        private DocunetConfiguration docunetConfig;

        public TagService(ILoggingService loggingService)
        {
            this.loggingService = loggingService;
        }

        /// <summary>
        /// Selected mirrors whether a tag with the same ID is in SelectedTags. The tag is added
        /// only when no entry shares its ID or its Name, so a name clash keeps it out of AllTags
        /// while its flag is still set.
        /// </summary>
        public void AddTag(Tag tag)
        {           
            if (GetSharedSelectedTag(tag) == null)
            {
                tag.Selected = false;
            }
            else
            {
                tag.Selected = true;
            }
            if (GetSharedTag(tag) == null
                && !AllTags.Where(t => t.Name == tag.Name).Any())
            {
                AllTags.Add(tag);
            }
        }
        
        /// <summary>
        /// An unknown tag is added and its own instance is used. The flag is set, the configuration
        /// updated and the event raised on every call.
        /// </summary>
        public void AddTagToSelected(Tag tag)
        {
            var current = GetSharedTag(tag);
            if(current==null)
            {
                AddTag(tag);
                current = tag;
            }
            current.Selected = true;
            docunetConfig.AddSelectedTag(current);
            OnSaveTagChanges?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Matches by ID only and returns the first match, or null.
        /// </summary>
        public Tag GetSharedTag(Tag tag)
        {
            return AllTags.Where(t => t.ID == tag.ID).FirstOrDefault();
        }
        
        public void RemoveTagFromSelected(Tag tag)
        {
            Tag sel = GetSharedTag(tag);
            if ( sel == null)
            {
                sel = tag;
                AddTag(tag);
            }
            sel.Selected = false;
            docunetConfig.RemoveSelectedTag(sel);
            OnSaveTagChanges?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Returns true at the first selected tag, and false for a null or empty array. Unknown
        /// tags met before a selected one are added as a side effect.
        /// </summary>
        public bool CheckIfTagsSelected(Tag[] tags)
        {
            if (tags != null)
            {
                foreach (var tag in tags)
                {
                    var sel = GetSharedTag(tag);
                    if (sel == null)
                    {
                        AddTag(tag);
                        sel = tag;
                    }
                    if (sel.Selected)
                        return true;
                }
            }
            return false;
        }
        
        public void ClearTags()
        {
            AllTags.Clear();
        }
        
        /// <summary>
        /// Rebuilds AllTags from the configuration's available tags in name order, then replays
        /// each selected tag; every replay raises OnSaveTagChanges.
        /// </summary>
        public void LoadFromConfiguration(DocunetConfiguration config)
        {
            loggingService.Log("Loading Tags from config", Category.Info, Priority.Medium);
            docunetConfig = config;
            ClearTags();
            foreach (var tag in config.AvailableTags.OrderBy(t => t.Name).ToList())
            {
                AddTag(tag);
            }
            // ToList makes a copy before the loop, so enumeration is unaffected even if
            // AddSelectedTag changes config.SelectedTags.
            foreach (var tag in config.SelectedTags.OrderBy(t => t.Name).ToList())
            {
                loggingService.LogWithExtra("Adding Selected Tag", new Dictionary<string, string>
                {
                    { "Tag", tag.Name }
                }, Category.Info, Priority.Medium);
                AddTagToSelected(tag);
            }
            
        }

        #region Private Methods
        private Tag GetSharedSelectedTag(Tag tag)
        {
            return SelectedTags.Where(t => t.ID == tag.ID).FirstOrDefault();
        }
        #endregion
    }
}
