/*
 * Wraps a document by its table group so that documents can be grouped, compared and sorted by
 * group name.
 */
using System;
using System.Numerics;

using Xamarin.Forms;

namespace Docunet.Model.Documents
{
    public class DocumentGroup : IComparable
    {
        private readonly IDocument Document;

        public DocumentGroup(IDocument document)
        {
            Document = document;
        }

        public BigInteger SortKey => Document.GroupSortKey;

        public string Group => Document.TableGroup;

        public string GroupId => Document.GroupId;

        /// <summary>
        /// Hash, equality and ordering all use only the Group string. Two documents with the same
        /// TableGroup therefore count as one group, whatever their SortKey or GroupId.
        /// </summary>
        public override int GetHashCode()
        {
            return Group.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if(obj is DocumentGroup)
            {
                DocumentGroup docGroup = obj as DocumentGroup;
                return Group.Equals(docGroup.Group);
            }
            return false;
        }

        /// <summary>
        /// Any object that is not a DocumentGroup, null included, compares as equal and returns 0.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj is DocumentGroup)
            {
                DocumentGroup docGroup = obj as DocumentGroup;
                return Group.CompareTo(docGroup.Group);
            }
            return 0;
        }

        public override string ToString()
        {
            return Group;
        }
    }
}
