/*
 * Void callback type receiving an ILicense; BuilderTree and DirectoryType share this exact
 * signature.
 */
using Seldevel.Licensing;

namespace CoreLib
{
    public delegate void AssistantToken(ILicense license);
}
