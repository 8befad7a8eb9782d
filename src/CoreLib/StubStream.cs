using Remoting;
using System;
using System.Linq;
using System.Text;
using Seldevel.Model;

namespace CoreLib {
    /// <summary>
    /// Represents an instance of a host (for example, timings at hop 5 at 8:00 AM)
    /// </summary>
    [ConstructClass((ConstructType)3)]
    public class StubStream: IRouteHostStat {

        #region Private & Protected Fields 

        private int _hostID_;
        private ConnectionLayout _hostStatDefs_;
        private PartitionContext _hostStatusMode_;
        private DateTime _rangeStart_;
        private DateTime _rangeEnd_;
        private object[] _statValues_;
        #endregion // private & protected fields 

        #region Constructors 

        /// <summary>
        /// The parameterless form leaves StatDefs null and the value array empty, so any indexed
        /// get or set throws until StatValues or ClearStats sizes the array.
        /// </summary>
        public StubStream() {
            _statValues_ = new object[0];
            _rangeStart_ = DateTime.MinValue;
            _rangeEnd_ = DateTime.MinValue;
        }

        /// <summary>
        /// Creates a new RouteHostStat object.
        /// </summary>
        public StubStream(int hostID, PartitionContext hostStatusMode, ConnectionLayout statDefs) : this() {
            HostID = hostID;
            HostStatusMode = hostStatusMode;
            StatDefs = statDefs;
            // StatDefs must be assigned first, because ResetStatValues throws on a null StatDefs
            // and sizes the array from it.
            ResetStatValues();
        }

        #endregion // constructors 

        #region Public Methods & Properties 

        /// <summary>
        /// The ID of the host, from Hosts table
        /// </summary> 
        public int HostID {
            get {
                return _hostID_;
            } set {
                _hostID_ = value;
            }
        }

        /// <summary>
        /// The host stat definitions relevant to this row.  You must set this for the UI to work.
        /// </summary>
        public ConnectionLayout StatDefs {
            get {
                return _hostStatDefs_;
            }
            set {
                _hostStatDefs_ = value;
            }
        }

        /// <summary>
        /// The host status mode from this stat (e.g., time out, response, etc.)
        /// </summary>
        public PartitionContext HostStatusMode {
            get {
                return _hostStatusMode_;
            } set {
                _hostStatusMode_ = value;
            }
        }

        /// <summary>
        /// The start of the time range of the observations
        /// </summary>
        public DateTime RangeStart {
            get {
                return _rangeStart_;
            } set {
                _rangeStart_ = value;
            }
        }

        /// <summary>
        /// The end of the time range of the observations
        /// </summary>
        public DateTime RangeEnd {
            get {
                return _rangeEnd_;
            } set {
                _rangeEnd_ = value;
            }
        }

        /// <summary>
        /// The byte-serialized (via MessagePack) collection of host stat columndefs and values.
        /// </summary>
        /// <remarks>ColumnDef IDs are not stored, but indexes are.</remarks>
        public byte[] StatValues {
            get {
                return GetStatValueBytes();
            }
            set {
                SetStatValueBytes(value);
            }
        }

        #endregion 

        #region Private & Protected Properties & Methods 

        /// <summary>
        /// Only positions are stored, so the blob is read back against whatever StatDefs is set at
        /// the time; a changed def order or count maps values to the wrong stats.
        /// </summary>
        private void SetStatValueBytes(byte[] value) {
            // The reset's array is replaced by the deserialized one below, so its only lasting
            // effect is on null or empty input, which still ends with an empty array.
            if (this.StatDefs != null)
                ResetStatValues();
            // Null and zero-length input both mean "no values"; the getter returns a zero-length
            // array for this state, so the round trip holds.
            if (value == null || value.Length == 0) {
                _statValues_ = new object[0];
                return;
            } else {
                // The contractless resolver returns plain types, so a float may come back as
                // double; the GetValue conversions below absorb that.
                _statValues_ = MessagePack.MessagePackSerializer.Deserialize<object[]>(value, MessagePack.Resolvers.ContractlessStandardResolver.Instance);
            }
        }

        private byte[] GetStatValueBytes() {
            // An empty array is written as zero bytes, not as a packed empty array, matching the
            // setter's empty check.
            if (this._statValues_.Length == 0) {
                return new byte[0];
            } else {
                return MessagePack.MessagePackSerializer.NonGeneric.Serialize(typeof(object[]), this._statValues_, MessagePack.Resolvers.ContractlessStandardResolver.Instance);
            }
        }

        /// <summary>
        /// Gets the value of the host stat with the relevant column def.
        /// </summary>
        /// <typeparam name="T">The type of encoded value.</typeparam>
        /// <param name="columnType">The column def for which you want the value (which indicates another type like Jitter)</param>
        /// <param name="defaultValue">[optional] The value you want returned when the stat isn't found, or is null.</param>
        /// <returns>The value of the stat, or the default value if it's not found.</returns>
        public T GetValue<T>(SelectionInfo<T> columnType, T defaultValue = default(T)) {
            // No range check: a RelativePosition at or past the array length throws, as it does on
            // a fresh parameterless instance.
            if (columnType == null)
                return defaultValue;
            object stat = _statValues_[columnType.RelativePosition];
            if (stat == null)
                return defaultValue;
            else if (stat is T)
                return (T)stat;
            else if (typeof(T).IsEnum)
                return (T)Convert.ChangeType(stat, Enum.GetUnderlyingType(typeof(T)));
            else
                return (T) Convert.ChangeType(stat, typeof(T));
        }

        public T GetValue<T>(IHostStatDef columnType, T defaultValue = default(T)) {
            if (columnType == null)
                return defaultValue;
            object stat = _statValues_[columnType.RelativePosition];
            if (stat == null)
                return defaultValue;
            else if (stat is T) // Types match already
                return (T)stat;
            else {
                // For Nullable<T> the value is converted to the inner type, e.g. a stored long 5
                // read as int? becomes 5 boxed as int.
                Type underlyingType = Nullable.GetUnderlyingType(typeof(T));
                if (underlyingType != null) {
                    if (stat.GetType() == underlyingType)
                        return (T)stat;
                    else
                        return (T)Convert.ChangeType(stat, underlyingType);
                }
                else {
                    try {
                        // Failed conversions are rewrapped with the def name and both types so a
                        // def/value mismatch can be traced.
                        return (T)Convert.ChangeType(stat, typeof(T));
                    }
                    catch (Exception e) {
                        throw new ArgumentException($"Host Stat Def {columnType.Name}, type {typeof(T)} didn't match value type {stat.GetType()}", e);
                    }
                }
            }
        }

        /// <summary>
        /// Sets the value of the host stat with the relevant column def.
        /// </summary>
        /// <typeparam name="T">The type of encoded value.</typeparam>
        /// <param name="columnType">The column def for which you want to set the value</param>
        /// <param name="value">The value you want to set for that ColumnDef.</param>
        public void SetValue<T>(SelectionInfo<T> columnType, T value) {
            if (columnType != null)
                this._statValues_[columnType.RelativePosition] = value;

        }

        /// <summary>
        /// Unlike the other setters this one has no null guard; a null def throws.
        /// </summary>
        public void SetValue(IHostStatDef columnType, object value) {
            this._statValues_[columnType.RelativePosition] = value;
        }

        /// <summary>
        /// A null def reads as null and writes are dropped, so the debug dumps below do not throw
        /// on a missing def.
        /// </summary>
        public object this[IHostStatDef ColumnType] {
            get {
                if (ColumnType == null)
                    return null;
                else
                    return _statValues_[ColumnType.RelativePosition];
            }
            set {
                if (ColumnType != null)
                    _statValues_[ColumnType.RelativePosition] = value;
            }
        }

        /// <summary>
        /// Destroys the current values and readies this object for a new capture with the given host stat def collection.
        /// </summary>
        private void ResetStatValues() {
            if (StatDefs == null)
                throw new Exception("Can't update host stat def collection; statDefs is null.");
            var defs = StatDefs.PublishAssembly();
            // One slot per def, in the order PublishAssembly yields; RelativePosition must fall
            // within that count.
            this._statValues_ = new object[defs.Count()];
            foreach (IHostStatDef hsd in defs) {
                this[hsd] = hsd.DefaultValue;
            }
        }

        /// <summary>
        /// Dumps just the Jitter, Average, Min, Max, Last values to a string for debugging.
        /// </summary>
        /// <returns>string</returns>
        public string DisposeAddin() {
            StringBuilder sb = new StringBuilder();
            sb.Append("Jitter,Average,Min,Max,Last" + Environment.NewLine);
            sb.AppendFormat("{0},{1},{2},{3},{4}", this[StatDefs.Jitter], this[StatDefs.Average], this[StatDefs.Minimum], this[StatDefs.Maximum], this[StatDefs.LastLatency]);
            return sb.ToString();
        }

        public override string ToString() {
            string output = "ID {0}: {1} Last {2} Avg {3} Min {4} Max {5} Jit";
            return string.Format(output, HostID, this[StatDefs.LastLatency], this[StatDefs.Average], this[StatDefs.Minimum], this[StatDefs.Maximum], this[StatDefs.Jitter]);
        }

        /// <summary>
        /// Resets all the host stat values for this timeslice.
        /// </summary>
        public void ClearStats() {
            ResetStatValues();
        }

        public object ViewOutline() {
            // The clone is shallow: it shares the value array and StatDefs with the original, so
            // SetValue on either is seen by both until one is reset.
            StubStream clone = (StubStream)this.MemberwiseClone();
            return clone;
        }

        #endregion
    }

    /// <summary>
    /// A timeslice container class for the route host stats.
    /// </summary>
    [ConstructClass((ConstructType)3)]
    public class ReferenceLoader : IRouteHostStats {

        #region Public Methods & Properties 

        /// <summary>
        /// The list of host IDs represented by this route stat data row.
        /// </summary>
        public int[] RouteHosts {
            get;
            set;
        }

        /// <summary>
        /// The host stat data for the given route host stat.
        /// </summary>
        public IRouteHostStat[] Stats {
            get;
            set;
        }

        #endregion // public methods & properties

        #region Public (interface) Methods & Properties (IRouteHostStats) 

        /// <summary>
        /// Sets the host stat definitions for this stat list to all hosts
        /// </summary>
        /// <param name="statDefs"></param>
        public void SetStatDefs(ConnectionLayout statDefs) {
            // A null Stats array is left as is; each row gets the same ConnectionLayout instance.
            if (Stats != null) {
                foreach (IRouteHostStat ss in Stats) {
                    ss.StatDefs = statDefs;
                }
            }
        }

        #endregion // public methods & properties (iface) 
    }
}
