/*
 * Holds a plugin activation record and converts it between several text forms. The slug and token
 * come from a colon-separated activation code, and the deployment key is built from two values.
 * RegisterForm and FindConfig write and read a key=value form in which the key's newlines are
 * swapped for AssemblyOutputType.QuoteDirectory. RebuildConfig writes a shorter Base64 block,
 * which TestDeployment reads back into LicenseKey and LicenseMode.
 */
using System;
using System.Text;
using System.Linq;
using Utils;


namespace CoreLib
{
    public class PluginTree : IEquatable<PluginTree>
    {
        const int VersionNumber = 1;
        /// <summary>
        /// Either empty or built by BuildCondition; DisposeAddin and ViewOutline slice it by the
        /// positions of its two markers.
        /// </summary>
        public string DeploymentKey;
        public string ActivationToken;
        public string PluginSlug;
        public string LicenseKey;
        public Seldevel.Licensing.LicenseStatusMode LicenseMode;

        public PluginTree ()
        {
        }


        /// <summary>
        /// Splits on ':' and drops empty parts, so "slug:tok" gives PluginSlug "slug" and
        /// ActivationToken "tok"; parts past the second are ignored, and fewer than two parts leave
        /// both fields as they were.
        /// </summary>
        public void QuoteDirectory(string activationCode)
        {
            string[] parameters = activationCode.Split(new char[]{':'}, StringSplitOptions.RemoveEmptyEntries);
            if (parameters.Length >= 2)
            {
                this.ActivationToken = parameters[1];
                this.PluginSlug = parameters[0];
            }
        }

        public string AllocateDirectory()
        {
            // Rebuilds the activation code in the slug:token order that QuoteDirectory reads.
            return $"{this.PluginSlug}:{this.ActivationToken}";
        }

        public bool PublishAssembly
        {
            get
            {
                return !string.IsNullOrEmpty(this.DeploymentKey);
            }
        }

        public string DisposeAddin()
        {
            // Starts four characters past the start of "itemId" and uses four less than the index
            // of "serverHostname" as the substring length; DeploymentKey must be non-null.
            int start = this.DeploymentKey.IndexOf("itemId") + 4;
            int end = this.DeploymentKey.IndexOf("serverHostname") - 4;
            return this.DeploymentKey.Substring(start, end).Replace ("\n", "");
        }

        public string ViewOutline()
        {
            // Returns everything from four characters past the start of "serverHostname", with
            // newlines removed.
            int start = this.DeploymentKey.IndexOf("serverHostname") + 4;
            return this.DeploymentKey.Substring(start).Replace("\n", "");
        }

        public void BuildCondition(string machineId, string secret)
        {
            // Both values are required; if either is missing, the key is cleared to empty, which
            // makes PublishAssembly false.
            if (!string.IsNullOrEmpty(machineId) && !string.IsNullOrEmpty(secret))
            {
                this.DeploymentKey = $"itemId=\"{machineId}\" serverHostname=\"{secret}\"";
            }
            else
                this.DeploymentKey = string.Empty;
        }

        public void TestDeployment(string serialized)
        {
            // Empty input is a no-op, so every field keeps its value.
            if (string.IsNullOrEmpty(serialized))
                return;

            var payload = Convert.FromBase64String(serialized);

            var parsedPairs = AssemblyServiceDirectoryTable.QuoteDirectory(Encoding.UTF8.GetString(payload));

            parsedPairs.TryGetValue("email", out this.LicenseKey);
            string value;
            if (parsedPairs.TryGetValue("machineId", out value))
            {
                // When the stored machineId passes ActivityStream.QuoteDirectory against
                // ActivationToken, the method returns before reading the license entry, so
                // LicenseMode keeps its earlier value.
                if (ActivityStream.QuoteDirectory(this.ActivationToken ?? "", value ?? ""))
                    return;
            }

            //Try to parse out the license mode
            string licenseMode = string.Empty;
            if (parsedPairs.TryGetValue("license", out licenseMode))
                Seldevel.Licensing.LicenseStatusMode.TryParse(licenseMode, out this.LicenseMode);
        }

        public string RebuildConfig()
        {
            var rv = new StringBuilder();

            // Writes version, cachedEmail, license and machineId lines, then Base64-encodes the
            // UTF-8 text; ActivationToken goes under machineId, the entry that TestDeployment
            // compares against ActivationToken.
            rv.AppendLine($"{MemoryResolver.QuoteDirectory("version", 1.ToString())}");
            rv.AppendLine($"{MemoryResolver.QuoteDirectory("cachedEmail", this.LicenseKey)}");
            rv.AppendLine($"{MemoryResolver.QuoteDirectory("license", LicenseMode.ToString())}");
            rv.AppendLine($"{MemoryResolver.QuoteDirectory("machineId", this.ActivationToken)}");

            var byteArr = Encoding.UTF8.GetBytes(rv.ToString ());
            return Convert.ToBase64String(byteArr);
        }

      
        public bool ChangeDomain
        {
            get { return !string.IsNullOrEmpty(this.ActivationToken); }
        }

        public PluginTree ClearAssistant()
        {
            // LicenseMode is not copied and keeps its default, so under Equals the copy matches
            // the source only when the source's LicenseMode is also the default.
            return new PluginTree
            {
                DeploymentKey = this.DeploymentKey,
                ActivationToken = this.ActivationToken,
                PluginSlug = this.PluginSlug,
                LicenseKey = this.LicenseKey
            };
        }

        public bool Equals(PluginTree other)
        {
            return other.DeploymentKey == this.DeploymentKey && other.ActivationToken == this.ActivationToken
                && other.PluginSlug == this.PluginSlug && other.LicenseKey == this.LicenseKey
                && other.LicenseMode == this.LicenseMode;
        }


        public string RegisterForm()
        {
            var rv = new StringBuilder();

            rv.AppendLine($"{MemoryResolver.QuoteDirectory("version", 1.ToString())}");

            if (this.DeploymentKey != null)
                rv.AppendLine($"{MemoryResolver.QuoteDirectory("machineId", this.DeploymentKey.Replace("\n", AssemblyOutputType.QuoteDirectory))}");

            rv.AppendLine($"{MemoryResolver.QuoteDirectory("secret", this.ActivationToken)}");
            rv.AppendLine($"{MemoryResolver.QuoteDirectory("pluginSlug", this.PluginSlug)}");
            rv.AppendLine($"{MemoryResolver.QuoteDirectory("cachedEmail", this.LicenseKey)}");
            rv.AppendLine($"{MemoryResolver.QuoteDirectory("license", LicenseMode.ToString())}");
            return rv.ToString();
        }


        /// <summary>
        /// Reads a record from its key=value form.
        /// </summary>
        /// <returns>The parsed record.</returns>
        public static PluginTree FindConfig(string serialized)
        {
            var pairs = AssemblyServiceDirectoryTable.QuoteDirectory(serialized);
            PluginTree rv = new PluginTree();

            // The machineId entry holds the deployment key; the separator written by RegisterForm
            // is turned back into newlines.
            if (pairs.TryGetValue("machineId", out rv.DeploymentKey))
                rv.DeploymentKey = rv.DeploymentKey.Replace (AssemblyOutputType.QuoteDirectory, "\n");

            pairs.TryGetValue("secret", out rv.ActivationToken);
            pairs.TryGetValue("pluginSlug", out rv.PluginSlug);
            pairs.TryGetValue("email", out rv.LicenseKey);

            string mode = string.Empty;
            if (pairs.TryGetValue("license", out mode))
                Seldevel.Licensing.LicenseStatusMode.TryParse(mode, out rv.LicenseMode);

            return rv;
        }
    }
}
