/*
 * A plain pair of text fields, traits and template, with no behaviour.
 */
namespace Seldevel.Settings
{
    public class LayoutInfo
    {
        public string Traits;
        public string Template;
    }
}
