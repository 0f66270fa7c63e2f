/*
 * Finds grouping results in a tree whose keys are hyphen-separated paths such as "A-B-C", where
 * each segment is one level. GetGroupForKey first looks for an exact match at the top level.
 * Failing that, it walks down the subgroups one segment prefix at a time through
 * ProcessSubGroupsForKey and BuildKeyForLevel. Results for keys not found at the top level are
 * cached in a static dictionary, which ClearSubGroupMapping empties. ItemIsDescendent and
 * FindParentForKey test tree membership for items and walk up parent chains.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Docunet.Model.AppData.Documents;
using Docunet.Model.Documents;
using Syncfusion.DataSource.Extensions;
using Xamarin.Forms;

namespace Docunet.Converters
{
    public class UpdateGroupTitleBase
    {
        /// <summary>
        /// Static, so every instance and subclass shares it, and it keeps its entries between calls
        /// until ClearSubGroupMapping runs. Call that method whenever the group tree is rebuilt, or
        /// stale lists will be returned.
        /// </summary>
        protected static readonly Dictionary<string, List<GroupResult>> SubGroupsByKey = new Dictionary<string, List<GroupResult>>();

        public static void ClearSubGroupMapping()
        {
            SubGroupsByKey.Clear();
        }
        
        /// <summary>
        /// Exact top-level matches only; this method neither searches subgroups nor uses the cache.
        /// </summary>
        protected List<GroupResult> GetHighLevelGroups(List<GroupResult> groups, string key)
        {
            return groups.FindAll(g => g.Key.Equals(key)).ToList();
        }

        /// <summary>
        /// The bool is true when the key matched at the top level and false when the list came from
        /// the subgroup search or the cache.
        /// </summary>
        protected (List<GroupResult> topLevelGroups, bool isTopLevelGroup) GetGroupForKey(List<GroupResult> groups, string key)
        {
            var topLevelGroups = groups.FindAll(g => g.Key.Equals(key));

            if (topLevelGroups.Count == 0)
            {
                if (!SubGroupsByKey.ContainsKey(key))
                {
                    List<GroupResult> subGroups = new List<GroupResult>();
                    // Stops at the first top-level group whose subgroups give any match. If none
                    // match, an empty list is still cached, so later calls return it without
                    // searching again.
                    foreach (var group in groups)
                    {
                        if (group.SubGroups != null)
                        {
                            var result = this.ProcessSubGroupsForKey(group.SubGroups.ToList(), key, 0);
                            subGroups.AddRange(result.topGroups);
                
                            if (result.topGroups.Count > 0)
                            {
                                break;
                            }
                        }
                    }

                    SubGroupsByKey.Add(key, subGroups);
                }

                return (SubGroupsByKey[key], false);
            }

            return (topLevelGroups, true);
        }

        /// <summary>
        /// Returns exact matches at this level if there are any. Otherwise it builds the key prefix
        /// for the current level and recurses into the subgroups of each group with that prefix,
        /// with an incremented level. The bool is always false.
        /// </summary>
        protected (List<GroupResult> topGroups, bool main) ProcessSubGroupsForKey(List<GroupResult> groups, string key, int level)
        {
            List<GroupResult> subGroups = new List<GroupResult>();
            var subGroupsList = groups.FindAll(g => g.Key.Equals(key));
            subGroups.AddRange(subGroupsList);

            if (subGroupsList.Count == 0)
            {
                string keyForLevel = BuildKeyForLevel(key, level);

                subGroupsList = groups.FindAll(g => g.Key.Equals(keyForLevel));

                foreach (var group in subGroupsList)
                {
                    if (group.SubGroups != null)
                    {
                        var result = this.ProcessSubGroupsForKey(group.SubGroups.ToList(), key, ++level);
                        subGroups.AddRange(result.topGroups);
                    }
                }
            }

            return (subGroups, false);
        }


        /// <summary>
        /// Joins the first level + 1 segments of the key. Example: key "A-B-C" at level 1 gives
        /// parts [A, B, C]; the loop builds "B" and then "A-B". When the level is at or beyond the
        /// number of segments, it returns "".
        /// </summary>
        private string BuildKeyForLevel(string key, int level)
        {
            string keyForLevel = "";

            string[] requiredKeyParts = key.Split('-');

            if (requiredKeyParts.Length > level)
            {
                for (int currentLevel = level; currentLevel >= 0; currentLevel--)
                {
                    keyForLevel = string.IsNullOrEmpty(keyForLevel) ? requiredKeyParts[currentLevel] : requiredKeyParts[currentLevel] + "-" + keyForLevel;
                }
            }

            return keyForLevel;
        }


        /// <summary>
        /// Compares segment by segment, not by string prefix. Key "A-B" matches GroupId "A-B-C" but
        /// not "A-BX". A key with more segments than the GroupId is never a match.
        /// </summary>
        protected bool ItemIsDescendent(IDocumentResponse item, string key)
        {
            string[] itemKeyParts = item.GroupId.Split('-');
            string[] requiredKeyParts = key.Split('-');

            if (requiredKeyParts.Length <= itemKeyParts.Length)
            {
                for (int level = 0; level < requiredKeyParts.Length; level++)
                {
                    if (requiredKeyParts[level] != itemKeyParts[level])
                    {
                        return false;
                    }
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Walks up the Parent chain and returns the first node, the starting node included, whose
        /// GroupId equals the key. It returns null when the chain ends or when a parent is not an
        /// HGroupDocumentResponse, because the as cast gives null.
        /// </summary>
        protected HGroupDocumentResponse FindParentForKey(HGroupDocumentResponse parent, string key)
        {
            if (parent == null)
            {
                return null;
            }

            if (parent.GroupId.Equals(key))
            {
                return parent;
            }

            return this.FindParentForKey(parent.Parent as HGroupDocumentResponse, key);
        }
    }
}
