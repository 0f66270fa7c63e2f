/*
 * Wraps a document response as a grouping key whose identity, hash and ordering come only from its
 * Group string. Responses that share a Group therefore compare equal and land in the same bucket.
 * The other properties read through to the wrapped response on every access.
 */
using Docunet.Model.AppData.Documents;
using System;
using Dordetro.Core.Model.Downloader;

namespace Docunet.Model.Documents
{
    public class DocumentResponseGroup : IComparable
    {
        IDocumentResponse Response;
        public DocumentResponseGroup(IDocumentResponse response)
        {
            Response = response;
        }

        public System.Numerics.BigInteger SortKey
        {
            get
            {
                // Parsed anew on each read: a non-numeric key throws FormatException and a null
                // key throws ArgumentNullException. BigInteger accepts keys longer than a long can
                // hold.
                return System.Numerics.BigInteger.Parse(Response.SortKey);
            }
        }

        public string Group
        {
            get
            {
                return Response.Group;
            }
        }

        public string GroupId
        {
            get
            {
                return Response.GroupId;
            }
        }

        public override int GetHashCode()
        {
            return Group.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if(obj is DocumentResponseGroup)
            {
                DocumentResponseGroup drg = obj as DocumentResponseGroup;
                return Group.Equals(drg.Group);
            }

            return false;
        }

        public int CompareTo(object obj)
        {
            if (obj is DocumentResponseGroup)
            {
                DocumentResponseGroup drg = obj as DocumentResponseGroup;
                return Group.CompareTo(drg.Group);
            }

            // Objects that are not groups compare as equal.
            return 0;
        }

        public override string ToString()
        {
            return Group;
        }
    }
}
