/*
 * Void callback type for IProgressChangedEventArgs; PcitureEditor declares one event of this type.
 */
using Seldevel.Model;

namespace CoreLib
{
    public delegate void BuilderContext(IProgressChangedEventArgs args);
}
