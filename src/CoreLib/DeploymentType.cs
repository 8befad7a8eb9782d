using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using System.Text;
using Newtonsoft.Json.Linq;
using System.Globalization;
using Utils;

namespace CoreLib
{
    /// <summary>
    /// License bundle
    /// </summary>
    public class DeploymentType
    {
        /// <summary>
        /// The expiration date in UTC
        /// </summary>
        /// <value>The expiration.</value>
        public DateTime Expiration { get; private set; }

        /// <summary>
        /// Gets the version.
        /// </summary>
        /// <value>The version.</value>
        public Version Version { get; private set; }

        public string BuildVersion { get; private set; }

        /// <summary>
        /// Gets the machine specific identifier.
        /// </summary>
        /// <value>The machine specific identifier.</value>
        public string MachineSpecificID { get; private set; }

        /// <summary>
        /// Gets the list of purchases.
        /// </summary>
        /// <value>The purchases.</value>
        public string[] Purchases { get; private set; }

        /// <summary>
        /// Gets a value indicating whether this bundle has a valid signature.
        /// </summary>
        /// <value><c>true</c> if valid signature; otherwise, <c>false</c>.</value>
        public bool ValidSignature { get; private set; }

        /// <summary>
        /// Gets the date-time the server that issued the bundle issued it (UTC).
        /// </summary>
        /// <value>The request issued time.</value>
        public DateTime RequestIssuedTime { get; private set; }

        /// <summary>
        /// Gets the maintenance expiration date in UTC.
        /// </summary>
        /// <value>The maintenance expiration.</value>
        public DateTime MaintenanceExpiration { get; private set; }

        /// <summary>
        /// Gets the edition (license type or bundle).
        /// </summary>
        /// <value>The edition.</value>
        public Seldevel.Licensing.LicenseStatusMode Edition { get; private set; }

        /// <summary>
        /// Gets the license count (i.e seats).
        /// </summary>
        /// <value>The license count.</value>
        public int LicenseCount { get; private set; }


        public bool KeyOK { get; private set; }
        public string LicenseKey { get; private set; }

        /// <summary>
        /// Gets the groups.
        /// </summary>
        /// <value>The groups.</value>
        public string[] Groups { get; private set; }

        /// <summary>
        /// Gets the email.
        /// </summary>
        /// <value>The email.</value>
        public string Email { get; private set; }

        /// <summary>
        /// Gets the flags.
        /// </summary>
        /// <value>The flags.</value>
        public string[] Flags { get; private set; }

        /// <summary>
        /// Gets the license message.
        /// </summary>
        /// <value>The message.</value>
        public string Message { get; private set; }


        public string MaintenanceMessage { get; private set; }
        public Uri MaintenanceUrl { get; private set; }

        /// <summary>
        /// Gets the original serialized bundle.
        /// </summary>
        /// <value>The original serialized bundle.</value>
        public string OriginalSerializedBundle { get; private set; }

        public DateTime? StopDate { get; private set; }
        public bool IsSubscription { get; private set; }
        public DateTime SubRenew { get; private set; }
        public DateTime SubTerm { get; private set; }
        public Seldevel.Licensing.SubscriptionStatus SubscriptionStatus { get; private set; }

        public bool Overuse { get; private set; }

        public string OveruseMessage { get; private set; }

        public string OveruseOverride { get; private set; }

        public bool CloudConnectEnabled { get; private set; }

        public bool CanOveruseOverride { get; private set; }

        public string SessionID { get; private set; }

        public float? SessionTimeoutMinutes { get; private set; }

        public bool PrivacyMode { get; private set; }

        public bool FreshFromServer { get; private set; }

        /// <summary>
        /// All key=value data in the order in which they appear in the signature block
        /// </summary>
        private Dictionary<string, string> signedPairs;

        /// <summary>
        /// All key=value data in the order in which they appear in the bundle
        /// </summary>
        private Dictionary<string, string> unsignedPairs;

        public DeploymentType()
        {
            // Both maps ignore key case, so "maintUrl" and "overuseMessage" below match whatever
            // casing the bundle uses.
            this.signedPairs = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            this.unsignedPairs = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Offset applied by SaveMethod to every parsed date. DisconnectImage sets it from the
        /// signed "servertime" value, and it is zero when that key is absent or not an integer.
        /// </summary>
        private TimeSpan serverOffsetTime;
        public void AllocateDirectory()
        {
            // Only SessionID is reset here; every other parsed field keeps its value.
            this.SessionID = string.Empty;
        }

        public string QuoteDirectory()
        {
            string delimeter = "\n";
            // Rebuilds the signed block as newline-joined key=value lines. Values were trimmed
            // when parsed, and a key that had no '=' comes back as "key=".
            return string.Join(delimeter, signedPairs.Select(pair => $"{pair.Key}={pair.Value}").ToArray());
        }


          /// <summary>
        /// Gets signed data (i.e. does appear within the signature block)
        /// </summary>
        /// <returns>The signed property.</returns>
        /// <param name="name">Name.</param>
        public string PublishAssembly(string name)
        {
            string value;
            // A missing key yields an empty string, never null, so callers cannot tell an absent
            // key from an empty value.
            return signedPairs.TryGetValue(name, out value) ? value : "";
        }

        public string DisposeAddin(string name)
        {
            string value;
            return this.unsignedPairs.TryGetValue(name, out value) ? value : "";
        }

        public void ViewOutline(string key, string value)
        {
            // Overwrites any existing value. signedPairs is untouched, so values written here
            // never show up through PublishAssembly.
            this.unsignedPairs[key] = value;
        }

        /// <summary>
        /// Is the suscription overdue/expired
        /// </summary>
        /// <value><c>true</c> if expired; otherwise, <c>false</c>.</value>
        public bool BuildCondition
        {
            // A bundle without a stop date never counts here, whatever the clock says.
            get { return this.StopDate.HasValue && SolutionAttribute.QuoteDirectory(this.StopDate.Value, DateTime.UtcNow); }
        }

        public bool TestDeployment
        {
            get { return SolutionAttribute.QuoteDirectory(this.SubTerm, DateTime.UtcNow); }
        }

        public bool RebuildConfig
        {
            get
            {
                // Active and Failed subscriptions are judged by the term date. Any other status,
                // including the Terminated default, is judged by the renew date.
                return this.SubscriptionStatus == Seldevel.Licensing.SubscriptionStatus.Active || this.SubscriptionStatus == Seldevel.Licensing.SubscriptionStatus.Failed ?
                    SolutionAttribute.QuoteDirectory(this.SubTerm, DateTime.UtcNow) : SolutionAttribute.QuoteDirectory(this.SubRenew, DateTime.UtcNow);
            }
        }

        public bool ChangeDomain
        {
            get { return SolutionAttribute.QuoteDirectory(this.Expiration, DateTime.UtcNow); }
        }

        /// <summary>
        /// No maintenance
        /// </summary>
        /// <value><c>true</c> if expired; otherwise, <c>false</c>.</value>
        public bool ClearAssistant
        {
            // True whenever the bundle carried no "maintmsg", or it decoded to empty text.
            get { return string.IsNullOrEmpty(this.MaintenanceMessage); }
        }

        public bool RegisterForm(DateTime utcNow)
        {

            // ToUniversalTime treats Unspecified as local time, so both Local and Unspecified
            // inputs are shifted before comparing against the UTC maintenance date.
            if (utcNow.Kind != DateTimeKind.Utc)
            {
                utcNow = utcNow.ToUniversalTime();
            }

            return SolutionAttribute.QuoteDirectory(this.MaintenanceExpiration, utcNow);
        }

        public void FindConfig(string serializedBundle, string machineId, bool cached)
        {
            this.OriginalSerializedBundle = serializedBundle;
            // Turning CRLF and lone CR into LF first makes Windows-saved bundles split the same
            // way; otherwise each value would keep a trailing '\r'.
            string normalized = serializedBundle.Replace("\r\n", "\n").Replace("\r", "\n");
            string[] unSplits = normalized.Split('\n');
            // Clearing both maps lets one instance be parsed again. Fields set only when their key
            // is present keep earlier values if the new bundle lacks them.
            this.unsignedPairs.Clear();
            this.signedPairs.Clear();

            string value;

            foreach (var set in unSplits)
            {
                // The split limit of 2 keeps any '=' inside the value, such as base64 padding:
                // "psig=QUJD==" gives key "psig" and value "QUJD==". Lines without '=' are
                // skipped, and a repeated key keeps its last value.
                var pair = set.Split(new Char[] { '=' }, 2);
                if (pair.Length == 2)
                    this.unsignedPairs[pair[0]] = pair[1];
            }

            string signedSection;
            // Without both psdata and psig nothing is signed: signedPairs stays empty and
            // ValidSignature is not assigned, so it is false on a new instance.
            if(this.unsignedPairs.ContainsKey("psdata") && this.unsignedPairs.ContainsKey("psig"))
            {
                signedSection = this.unsignedPairs["psdata"];
                // Throws FormatException if psdata, or psig below, is not valid base64.
                var bytes = Convert.FromBase64String(signedSection );
                var signedData = Encoding.UTF8.GetString(bytes);

                // Validate the signature
                var sig = this.unsignedPairs["psig"];
                var sigBytes = Convert.FromBase64String(sig);
                // The check receives the decoded psdata bytes, not the re-split text, so the
                // trimming below has no effect on it.
                this.ValidSignature = ConnectionStackDirectoryTable.PublishAssembly(bytes, sigBytes, machineId);

                // Parse out the signed section
                var sigSplits = signedData.Split(new char[] { '\n' }, System.StringSplitOptions.RemoveEmptyEntries);
                foreach (var set in sigSplits)
                {
                    var pair = set.Split(new char[] { '=' }, 2);
                    // A line with no '=' is kept as a key with an empty value.
                    if (pair.Length >= 1)
                        this.signedPairs.Add(pair[0], pair.Length > 1 ? pair[1].Trim () : string.Empty);
                }
            }

            //update time after parsing
            DisconnectImage(this.signedPairs);


            // [Required] Expiration: Date the license expires
            if (this.signedPairs.TryGetValue("expiration", out value))
                this.Expiration = SaveMethod(value);
            else if (cached)
                this.Expiration = DateTime.UtcNow.AddYears(20);

            // [Required] Version: SDK version
            if (this.signedPairs.TryGetValue("version", out value))
            {
                // BuildVersion keeps the raw text. new Version throws unless the text is two to
                // four dot-separated non-negative integers.
                this.BuildVersion = value;
                Version fullVersion = new Version(value);
                // Absent components read as -1 and are clamped to 0, so "2.5" becomes 2.5.0.0.
                this.Version = new Version(fullVersion.Major, fullVersion.Minor, fullVersion.Revision > 0 ? fullVersion.Revision : 0, fullVersion.Build > 0 ? fullVersion.Build : 0);
            }

            // [Required] MachineID: Machine identifier information
            if (this.signedPairs.TryGetValue("machineid", out value))
                this.MachineSpecificID = value;

            // [Required] Purchases: Purchases that profuce features
            if (this.signedPairs.TryGetValue("purchases", out value))
                this.Purchases = value.Split(',');

            // [Required] RIT: Request issued time
            if (this.signedPairs.TryGetValue("rit", out value))
                this.RequestIssuedTime = SaveMethod(value);

            // [Required] MaintExp: Maintenance expiration
            if (this.signedPairs.TryGetValue("maintexp", out value))
                this.MaintenanceExpiration = SaveMethod(value);

            // Set only when present; otherwise SessionID keeps its value, which is empty after
            // AllocateDirectory.
            if (this.signedPairs.TryGetValue("sessionid", out value))
                this.SessionID = value;

            if (this.signedPairs.TryGetValue("sessiontimeout", out value))
            {
                float tout = 0;
                // Parses with the current culture's decimal separator. On failure the timeout
                // keeps its value, null on a new instance.
                if (float.TryParse(value, out tout))
                {
                    this.SessionTimeoutMinutes = tout;
                }
            }


            // [Required] Edition: Edition bundle
            this.Edition = Seldevel.Licensing.LicenseStatusMode.Unknown;
            if (this.signedPairs.TryGetValue("edition", out value))
            {
                int editionInt = 0;
                // Any integer is cast, even one with no named LicenseStatusMode member.
                // Non-numeric text leaves Unknown.
                if (int.TryParse(value, out editionInt))
                    this.Edition = (Seldevel.Licensing.LicenseStatusMode)editionInt;
            }


            // [Required] LicenseCount: License count
            if (this.signedPairs.TryGetValue("licensecount", out value))
                this.LicenseCount = int.Parse(value);


            // [Required] KeyOK: Indicates whether the key is OK
            if (this.signedPairs.TryGetValue("keyok", out value))
            {
                // Case-sensitive, so only exactly "YES" sets KeyOK. When the key is absent, KeyOK
                // keeps its previous value.
                this.KeyOK = value.Equals("YES");
            }

            if (this.signedPairs.TryGetValue("licensekey", out value))
                this.LicenseKey = value;

            if (this.signedPairs.TryGetValue("groups", out value))
                this.Groups = value.Split(',');

            // [Required] Email: Email associated with owner of license
            if (this.signedPairs.TryGetValue("email", out value))
                this.Email = value;

            // [Optional] Flag
            if (this.signedPairs.TryGetValue("flag", out value))
            {
                // Flags is always assigned, to an empty array when the key is absent, which the
                // Contains checks at the end rely on.
                this.Flags = value.Split(',');
            }
            else
                this.Flags = new string[] { };

            // [Optional] Message 1
            if (this.signedPairs.TryGetValue("msg1", out value))
                this.Message = value.Replace("\\n", Environment.NewLine).Replace("\"", "");

            // [Optional] MaintenanceMessage: Base 64 encoded. Data is UTF8
            if (this.signedPairs.TryGetValue("maintmsg", out value))
                this.MaintenanceMessage = Encoding.UTF8.GetString(Convert.FromBase64String(value));

            // [Optional] MaintenanceUrl: Base 64 encoded. Data is UTF8
            if (this.signedPairs.TryGetValue("maintUrl", out value))
                this.MaintenanceUrl = new Uri(Encoding.UTF8.GetString(Convert.FromBase64String(value)));

            // [Optional] StopDate: This is a stop date after which the license fails to validate
            if (this.signedPairs.TryGetValue("stopdate", out value))
                this.StopDate = SaveMethod(value);


            // [Optional] Overuse: Indicates that the license may be disallowed
            if (this.signedPairs.TryGetValue("overuse", out value))
                this.Overuse = ProjectResolver.QuoteDirectory(value, "YES");

            // [Optional] OveruseMessage
            if (this.signedPairs.TryGetValue("overuseMessage", out value))
                this.OveruseMessage = Encoding.UTF8.GetString(Convert.FromBase64String(value));


            if (this.signedPairs.TryGetValue("offlineCheckers", out value))
            {
                this.OveruseOverride = value;
                // An override that is present but empty counts as none.
                this.CanOveruseOverride = !string.IsNullOrEmpty(value);
            }
            else
            {
                this.OveruseOverride = "";
                this.CanOveruseOverride = false;
            }


            // [Optional] IsSubscription: Sub or Perpetual
            if (this.signedPairs.TryGetValue("issubscription", out value))
                this.IsSubscription = value.Equals("YES");
            else
                this.IsSubscription = false;

            // SubRenew, SubTerm and SubscriptionStatus are set only for subscriptions. For
            // perpetual licenses they keep prior values, which are defaults on a new instance.
            if (this.IsSubscription)
            {
                // [Optional] SubRenew: subscription renew date
                if (this.signedPairs.TryGetValue("subrenew", out value))
                    this.SubRenew = SaveMethod(value);

                // [Optional] SubTerm: subscription termination date
                if (this.signedPairs.TryGetValue("subterm", out value))
                    this.SubTerm = SaveMethod(value);

                // Default for a subscription whose status is missing or not one of the three
                // recognised words.
                this.SubscriptionStatus = Seldevel.Licensing.SubscriptionStatus.Terminated;
                if (this.signedPairs.TryGetValue("subscriptionStatus", out value))
                {
                    if (string.Equals(value, "active", StringComparison.OrdinalIgnoreCase))
                        this.SubscriptionStatus = Seldevel.Licensing.SubscriptionStatus.Active;
                    else if (string.Equals(value, "cancelled", StringComparison.OrdinalIgnoreCase))
                        this.SubscriptionStatus = Seldevel.Licensing.SubscriptionStatus.Cancelled;
                    else if (string.Equals(value, "failed", StringComparison.OrdinalIgnoreCase))
                        this.SubscriptionStatus = Seldevel.Licensing.SubscriptionStatus.Failed;
                }
            }

            // This only ever sets PrivacyMode to true; parsing again without the flag does not
            // clear it.
            if (this.Flags.Contains("NO_USAGE_DATA"))
                this.PrivacyMode = true;

            // Exact, case-sensitive match against whole entries of the comma-separated "flag"
            // value.
            this.CloudConnectEnabled = this.Flags.Contains("CLOUD_CONNECT_ENABLED");
        }

        public static DeploymentType LoadVector(string serializedBundle, string machineId, bool cached = false)
        {
            // Null is parsed as an empty bundle, giving no signed pairs and ValidSignature false.
            if (serializedBundle == null) serializedBundle = string.Empty;
            DeploymentType ret = new DeploymentType();
            ret.FindConfig(serializedBundle, machineId, cached);
            ret.FreshFromServer = cached;
            return ret;
        }

        public void DisconnectImage(Dictionary<string, string> signedPairs)
        {
            // Reset first so an earlier bundle's offset never carries over.
            this.serverOffsetTime = TimeSpan.Zero;
            string value = string.Empty;

            if (signedPairs.TryGetValue("servertime", out value))
            {
                int offset = 0;
                if (int.TryParse(value, out offset))
                {
                    // The value is in minutes; "servertime=-90" gives an offset of minus one hour
                    // thirty.
                    this.serverOffsetTime = TimeSpan.FromMinutes(offset);
                }
            }
        }


/// <summary>
/// Converts to datetime.
/// </summary>
/// <returns>The to date time.</returns>
/// <param name="value">Value.</param>
        public DateTime SaveMethod(string value)
        {
            // Exactly 14 digits, year through second, with no separators; anything else throws
            // FormatException.
            var result = DateTime.ParseExact(value, "yyyyMMddHHmmss", CultureInfo.InvariantCulture);
            result = IconLayout.QuoteDirectory(result, this.serverOffsetTime);
            // Ticks are kept unchanged; only the kind is forced to Utc.
            return new DateTime(result.Ticks, DateTimeKind.Utc);
        }
    }
}
