/*
 * A bare exception type of the cron namespace that adds no members.
 */
using System;

namespace Dordetro.Core.Cron.Exceptions
{
    public class NoConditionsSuppliedException : Exception
    {
    }
}
