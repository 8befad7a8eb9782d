namespace MetaUI
{
    /// <summary>
    /// Only its nested type is named, by AspectSite's field.
    /// </summary>
    public class MethodHelper
    {
        public class MethodOptions
        {
        }
    }
}
