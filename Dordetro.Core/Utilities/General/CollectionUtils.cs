/*
 * Emptiness checks for untyped sequences. The two methods differ only on null, which IsNullOrEmpty
 * treats as empty and IsEmpty treats as not empty.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Dordetro.Core.Utilities.General
{
    public static class CollectionUtils
    {
        public static bool IsNullOrEmpty(IEnumerable sender)
        {
            if (sender == null)
            {
                return true;
            }

            // Count() may enumerate the whole sequence just to compare it with zero.
            return sender.Cast<object>().Count() <= 0;
        }
        public static bool IsEmpty(IEnumerable sender)
        {
            if (sender == null)
            {
                return false;
            }

            return sender.Cast<object>().Count() <= 0;
        }
    }
}
