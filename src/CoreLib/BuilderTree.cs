/*
 * Void callback type receiving an ILicense, the same shape as AssistantToken.
 */
using Seldevel.Licensing;

namespace CoreLib
{
    public delegate void BuilderTree(ILicense license);
}
