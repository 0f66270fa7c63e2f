// Stand-in for the Realm package (Realm .NET 4.x/5.x): the attributes that the model classes carry.
using System;

namespace Realms
{
    /// <summary>Marks the property whose value identifies a stored object (one per class).</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class PrimaryKeyAttribute : Attribute
    {
    }

    /// <summary>Marks a property that is not stored.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class IgnoredAttribute : Attribute
    {
    }

    /// <summary>Linker hint on the device; has no effect here.</summary>
    [AttributeUsage(AttributeTargets.All)]
    public sealed class PreserveAttribute : Attribute
    {
        public bool AllMembers;
        public bool Conditional;

        public PreserveAttribute(bool allMembers = false, bool conditional = false)
        {
            AllMembers = allMembers;
            Conditional = conditional;
        }
    }

    /// <summary>Names the helper of a hand-woven class; Realm.Add hands its copy step to that helper.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class WovenAttribute : Attribute
    {
        public Type HelperType { get; }

        public WovenAttribute(Type helperType)
        {
            HelperType = helperType;
        }
    }

    /// <summary>Marks a property of a hand-woven class that reads and writes the stored values.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class WovenPropertyAttribute : Attribute
    {
    }
}
