/*
 * Captures a thrown exception as a report that can be serialized to JSON or zipped. It also keeps
 * machine state, settings and an identity. Most exception-derived properties share one lazy
 * pattern. A getter returns its backing field when that field is already set or when no live
 * exception is held. Otherwise it computes the value once from the exception and caches it. A
 * bundle built from a live exception therefore fills these values on first read, such as during
 * serialization. A bundle from the parameterless constructor only exposes what was assigned to it.
 */
namespace Seldevel.ExceptionManagement
{
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.IO.Compression;
    using System.Linq;
    using System.Security.Cryptography;
    using System.Text;
    using CoreLib;

    /// <summary>
    /// Setters on every cached property override the computed value, and a later getter returns the
    /// assigned value unchanged.
    /// </summary>
    public class ExceptionBundle
    {
        private List<string> _exceptionMessages;
        private List<string> _exceptionStackTraces;
        private List<string> _originalExceptionStackTraces;
        private List<Dictionary<string, string>> _exceptionProperties;
        private List<Dictionary<string, string>> _exceptionData;
        private Exception _exception;
        private string _exceptionType;
        /// <summary>
        /// Static, so one hasher instance is shared by every bundle; it is created on the first
        /// hash request.
        /// </summary>
        private static SHA256 _shaProvider;
        private string _stackTraceHash;
        private string _fullTypeName;
        private string _displayMessage;
        private string _shortDisplayMessage;

        /// <summary>
        /// The initializer runs for both constructors, so a bundle starts at 2 unless a setter or
        /// deserializer overwrites it.
        /// </summary>
        public int ReportVersion { get; set; } = 2;

        /// <summary>
        /// Stamps a fresh GUID and the UTC time; each live bundle gets its own Id even for
        /// identical exceptions.
        /// </summary>
        public ExceptionBundle(Exception ex)
        {
            _exception = ex;
            this.Id = Guid.NewGuid().ToString();
            this.DateTimeOccured = DateTime.UtcNow;
            this.FullVersion = PackageSerializer.QuoteDirectory.PublishAssembly;
        }

        /// <summary>
        /// Leaves the exception, Id and time unset, which suits a deserializer filling properties
        /// afterwards.
        /// </summary>
        public ExceptionBundle()
        {
        }

        public List<string> ExceptionMessages
        {
            get
            {
                // A null exception ends the lazy path, so on a deserialized bundle this returns
                // whatever was stored, possibly null.
                if (_exceptionMessages != null || _exception == null)
                    return _exceptionMessages;

                // The reversed sequence from AllocateDirectory is used by messages, traces, the
                // hash and the display text alike, so they all list exceptions in the same order.
                _exceptionMessages = DatabaseSite.AllocateDirectory(_exception)
                    .Reverse()
                    .Select(ex => string.Format(SymbolList.QuoteDirectory(47387), ex.GetType(), ex.Message))
                    .ToList();

                return _exceptionMessages;
            }
            set { _exceptionMessages = value; }
        }

        public List<string> ExceptionStackTraces
        {
            get
            {
                if (_exceptionStackTraces != null || _exception == null)
                    return _exceptionStackTraces;

                _exceptionStackTraces = DatabaseSite.AllocateDirectory(_exception)
                    .Reverse()
                    .SelectMany(ex => DatabaseSite.RegisterForm(ex))
                    .ToList();

                return _exceptionStackTraces;
            }
            set { _exceptionStackTraces = value; }
        }

        public List<string> OriginalExceptionStackTraces
        {
            get
            {
                if (_originalExceptionStackTraces != null || _exception == null)
                    return _originalExceptionStackTraces;

                // An exception with no StackTrace contributes no lines rather than failing, and
                // empty pieces after splitting are dropped.
                _originalExceptionStackTraces = DatabaseSite.AllocateDirectory(_exception)
                    .Reverse()
                    .SelectMany(ex => ex.StackTrace?.Split(new[] { SymbolList.QuoteDirectory(130), SymbolList.QuoteDirectory(311) }, StringSplitOptions.RemoveEmptyEntries) ?? new string[0])
                    .ToList();

                return _originalExceptionStackTraces;
            }
            set { _originalExceptionStackTraces = value; }
        }

        public List<Dictionary<string, string>> ExceptionProperties
        {
            get
            {
                if (_exceptionProperties != null || _exception == null)
                    return _exceptionProperties;

                // If this call yields null, nothing is cached and the next read calls it again.
                _exceptionProperties = DatabaseSite.DisposeAddin(_exception);
                return _exceptionProperties;
            }
            set { _exceptionProperties = value; }
        }

        public string FullVersion { get; set; }

        public List<Dictionary<string, string>> ExceptionData
        {
            get
            {
                if (_exceptionData != null || _exception == null)
                    return _exceptionData;

                _exceptionData = DatabaseSite.ViewOutline(_exception);
                return _exceptionData;
            }
            set { _exceptionData = value; }
        }

        /// <summary>
        /// Excluded from JSON, so the live exception never leaves the process; the derived
        /// properties carry its content instead.
        /// </summary>
        [JsonIgnore]
        public Exception OriginalException
        {
            get { return _exception; }
        }

        public string Id { get; set; }

        public long CloudID { get; set; }

        /// <summary>
        /// Ignored by JSON and not written by ToZip, so screenshot bytes never appear in either
        /// output.
        /// </summary>
        [JsonIgnore]
        public byte[] Screenshot { get; set; }

        public string[] LicenseInfo { get; set; }

        public List<string> SystemState { get; set; }

        public List<string> SystemRunnningProcesses { get; set; }

        public DateTime DateTimeOccured { get; set; }

        public string SerializedSettings { get; set; }

        public Dictionary<string, string[]> ThreadStackTraces { get; set; }

        public bool WasServiceBoundaryException { get; set; }

        public string ExceptionType
        {
            get
            {
                if (_exceptionType != null || _exception == null)
                    return _exceptionType;

                // Same expression as FullTypeName, but the two are cached and settable separately,
                // so they can diverge after assignment.
                _exceptionType = DatabaseSite.PublishAssembly(_exception).GetType().FullName;
                return _exceptionType;
            }
            set { _exceptionType = value; }
        }

        public string StackTraceHash
        {
            get
            {
                if (_stackTraceHash != null || _exception == null)
                    return _stackTraceHash;

                // Each exception's full type name and raw stack trace are combined, so the hash
                // changes with either. A missing trace counts as empty.
                string builder = string.Join(SymbolList.QuoteDirectory(311), DatabaseSite.AllocateDirectory(_exception).Reverse().Select(ex => string.Format(SymbolList.QuoteDirectory(4389), ex.GetType().FullName, ex.StackTrace ?? string.Empty)));
                // SHA-256 always yields 32 bytes, whatever the input length.
                var hash = (_shaProvider ?? (_shaProvider = SHA256.Create())).ComputeHash(Encoding.UTF8.GetBytes(builder));
                // BitConverter.ToString turns the 32 bytes into two hex digits per byte with
                // separators between pairs. The configured string is then removed from that text.
                _stackTraceHash = BitConverter.ToString(hash).Replace(SymbolList.QuoteDirectory(3430), string.Empty);

                return _stackTraceHash;
            }
            set { _stackTraceHash = value; }
        }

        public string FullTypeName
        {
            get
            {
                if (_fullTypeName != null || _exception == null)
                    return _fullTypeName;

                _fullTypeName = DatabaseSite.PublishAssembly(_exception).GetType().FullName;
                return _fullTypeName;
            }
            set { _fullTypeName = value; }
        }

        /// <summary>
        /// Compares by type name rather than by a live exception object, so it also works on a
        /// deserialized bundle where only FullTypeName was stored.
        /// </summary>
        public bool IsExceptionType<T>()
            where T : Exception => ProjectResolver.QuoteDirectory(typeof(T).FullName, this.FullTypeName);

        public string DisplayMessage
        {
            get
            {
                if (_displayMessage != null || _exception == null)
                    return _displayMessage;

                // Each exception becomes a block of its type name, message and trace lines, and
                // the blocks are joined in order. Trim then strips whitespace from the ends of the
                // whole text only.
                _displayMessage = string.Join(SymbolList.QuoteDirectory(45938), DatabaseSite.AllocateDirectory(_exception).Reverse().Select(ex => ex.GetType().FullName + SymbolList.QuoteDirectory(182) + ex.Message + SymbolList.QuoteDirectory(311) + string.Join(SymbolList.QuoteDirectory(311), DatabaseSite.RegisterForm(ex))))
                .Trim();

                return _displayMessage;
            }
            set { _displayMessage = value; }
        }

        public string ShortDisplayMessage
        {
            get
            {
                if (_shortDisplayMessage != null || _exception == null)
                    return _shortDisplayMessage;

                _shortDisplayMessage = DatabaseSite.PublishAssembly(_exception).Message;
                return _shortDisplayMessage;
            }
            set { _shortDisplayMessage = value; }
        }

        public ExceptionBundle ClientBoundaryExceptionBundle { get; set; }

        /// <summary>
        /// Copies a snapshot from the given state object; a null state throws here.
        /// </summary>
        public void SetSystemState(ControlConverter state)
        {
            this.SystemState = state.AllocateDirectory();
            this.SystemRunnningProcesses = state.ajs;
        }

        /// <summary>
        /// Serialization goes through the getters, so on a live bundle this triggers and caches all
        /// the lazy values.
        /// </summary>
        public string ToJson(Formatting format = Formatting.None)
        {
            return JsonConvert.SerializeObject(this, format);
        }

        public byte[] ToZip()
        {
            using (var ms = new MemoryStream())
            {
                // leaveOpen is true so the memory stream is still usable after the archive is
                // disposed. The archive must be disposed before reading it, because disposal
                // finishes writing the zip.
                using (var zip = new ZipArchive(ms, ZipArchiveMode.Create, true))
                {
                    using (var jsonStream = zip.CreateEntry(SymbolList.QuoteDirectory(45943), CompressionLevel.Fastest).Open())
                    using (var writer = new StreamWriter(jsonStream))
                        writer.Write(this.ToJson(Formatting.Indented));

                    // SerializedSettings is already inside the JSON entry; when it is non-empty it
                    // is also written as its own entry.
                    if (!string.IsNullOrEmpty(this.SerializedSettings))
                        using (var settingsStream = zip.CreateEntry(SymbolList.QuoteDirectory(45960), CompressionLevel.Fastest).Open())
                        using (var writer = new StreamWriter(settingsStream))
                            writer.Write(this.SerializedSettings);
                }
                // Runs after the archive's using block ends, so the returned bytes hold a complete
                // zip.
                return ms.ToArray();
            }
        }
    }
}
