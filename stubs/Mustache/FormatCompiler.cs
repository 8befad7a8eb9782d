// Stands in for mustache-sharp (not served by any registry): the code names only the type.
namespace Mustache
{
    public class FormatCompiler
    {
    }
}
