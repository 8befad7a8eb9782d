using System;

namespace MetaUI
{
    /// <summary>
    /// Chooses which public properties of a class MetaSettings takes: OptIn (the default) only
    /// those marked [Setting], OptOut all but those marked [MetaSettingIgnore].
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public class MetaSettingOptionAttribute : Attribute
    {
        public MetaSettingOptionAttribute(MemberInclusion inclusion)
        {
            Inclusion = inclusion;
        }

        public MemberInclusion Inclusion { get; }
    }
}
