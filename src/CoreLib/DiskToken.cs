/*
 * Void callback type for ISettingsChangedEventArgs handlers.
 */
using System.Security.Cryptography;

namespace CoreLib
{
    public delegate void DiskToken(Seldevel.Model.ISettingsChangedEventArgs args);
}
