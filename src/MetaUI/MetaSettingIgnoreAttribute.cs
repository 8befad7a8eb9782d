using System;

namespace MetaUI
{
    /// <summary>
    /// Keeps a member out of the settings tree that MetaSettings builds from an object.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Method)]
    public class MetaSettingIgnoreAttribute : Attribute
    {
    }
}
