/*
 * Settings contract whose members pair up by signature. QuoteDirectory returns and
 * AllocateDirectory accepts ClientSettings, ViewOutline returns and DisposeAddin accepts
 * ServerSettings, and FindConfig returns and LoadVector accepts MagHubClientSettings. The other
 * members look items up by string or LicenseStatusMode, return every IBaseConfiguration as an
 * array, or return a plain string.
 */
using Seldevel.Settings;
using Seldevel.Licensing;
using Seldevel.Controller;

namespace CoreLib
{
    public interface ConfigResolver
    {
        ClientSettings QuoteDirectory();
        void AllocateDirectory(ClientSettings currentFilter);
        LayoutInfo PublishAssembly(LicenseStatusMode currentFilter);
        void DisposeAddin(ServerSettings currentFilter);
        ServerSettings ViewOutline();
        IMetaStuff BuildCondition(string currentFilter);
        IMetaStuff TestDeployment(string currentFilter);
        ServerConfiguration RebuildConfig(string currentFilter);
        ServerConfiguration ChangeDomain();
        IBaseConfiguration[] ClearAssistant();
        string RegisterForm();
        MagHubClientSettings FindConfig();
        void LoadVector(MagHubClientSettings currentFilter);
        void DisconnectImage(string currentFilter);
    }
}
