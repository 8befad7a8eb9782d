/*
 * Keeps a layout's host stat definitions in a dictionary keyed by name, ignoring case, and
 * converts between the three definition kinds that go into it. ConnectionLayout stores every
 * definition through AddStatDef. That method takes only DialogQueue, so every definition is
 * converted first. It then gives the definition the next position, optionally an ID, replaces any
 * entry of the same name, and copies known names into typed SelectionInfo properties.
 * StreamSettings computes its value with a script in its own Jint engine, and SelectionInfo<T0>
 * reads and writes typed values on a stat holder. RebuildConfig copies all entries or chosen ones
 * into a new layout that points at the root layout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using Newtonsoft.Json.Linq;
using Jint;
using Utils;
using Seldevel.Controller;
using Seldevel.Model;

namespace CoreLib
{



	public class ConnectionLayout
		{
        /// <summary>
        /// The constant values spell the names of the twelve typed stat properties declared below.
        /// </summary>
        public const string currentFilter = "HasAlert";
        public const string logMap = "ConfigName";
        public const string idToken = "SentinelName";
        public const string lastTimer = "CollectorStatus";
        public const string namesHeader = "LastLatency";
        public const string variableHandle = "Jitter";
        public const string previousWindow = "Average";
        public const string fontMap = "Minimum";
        public const string previousFilter = "Maximum";
        public const string managerList = "TotalPacketCount";
        public const string parentSession = "LostPacketCount";
        public const string wrapperCollection = "HostHopNumber";

        /// <summary>
        /// The twelve built-in stats with their IDs, for holders that have no server's set yet.
        /// </summary>
        public static readonly ConnectionLayout StatU = new ConnectionLayout(true);



        #region Fields
        /// <summary>
        /// Case-insensitive keys: "hasalert" and "HasAlert" are the same entry, so adding one
        /// replaces the other. The capacity of 20 is only an initial size.
        /// </summary>
        private readonly Dictionary<string, IHostStatDef> statDefs;
        /// <summary>
        /// When true, AddStatDef overwrites each incoming StatDefID with its position. When false,
        /// the IDs carried by incoming definitions are kept.
        /// </summary>
        private readonly bool assignStatDefIds;
        /// <summary>
        /// Set only by RebuildConfig, to the root of the chain of layouts. It stays null on a
        /// layout built directly by a constructor.
        /// </summary>
        private ConnectionLayout allStatDefs;
        /// <summary>
        /// Filled only by QuoteDirectory(StreamSettings). Copies made by RebuildConfig start with
        /// this list empty.
        /// </summary>
        private List<StreamSettings> scriptedDefs = new List <StreamSettings>();
        /// <summary>
        /// Each typed field is set by AddStatDef when an added definition's name matches. It stays
        /// null if no such definition was added.
        /// </summary>
        private SelectionInfo < bool > hasAlert;
        private SelectionInfo<string> configName;
        private SelectionInfo<string> sentinelName;
        private SelectionInfo < CollectorStatus > collectorStatus;
        private SelectionInfo < float > lastLatency;
        private SelectionInfo<float> jitter;
        private SelectionInfo<float> average;
        private SelectionInfo<float> minimum;
        private SelectionInfo<float> maximum;
        private SelectionInfo<int> totalPacketCount;
        private SelectionInfo<int> lostPacketCount;
        private SelectionInfo<ushort> hostHopNumber;
        /// <summary>
        /// Starts at -1 so the first Interlocked.Increment yields position 0. Positions only grow
        /// and are never reused, even after a replacement.
        /// </summary>
        private int lastPosition = -1;

        #endregion Fields
        #region Public Constructors

        /// <summary>
        /// With assignIds the twelve built-in definitions get positions and IDs 0 through 11 in the
        /// order listed. Without it the layout starts empty.
        /// </summary>
        public ConnectionLayout(bool assignIds = false)
		{
            statDefs = new Dictionary<string, IHostStatDef>(20, StringComparer.OrdinalIgnoreCase);
            assignStatDefIds = assignIds;

            if (assignIds)
            {
                AddStatDef(new SelectionInfo<bool>(SymbolList.QuoteDirectory(49932), false));
                AddStatDef(new SelectionInfo<string>(SymbolList.QuoteDirectory(3349), string.Empty));
                AddStatDef(new SelectionInfo<string>(SymbolList.QuoteDirectory(47939), string.Empty));
                AddStatDef(new SelectionInfo<CollectorStatus>(SymbolList.QuoteDirectory(49000), Seldevel.Controller.CollectorStatus.Uninitialized));

                AddStatDef(new SelectionInfo<float>(SymbolList.QuoteDirectory(48589), float.NaN));
                AddStatDef(new SelectionInfo<float>(SymbolList.QuoteDirectory(47302), 0));
                AddStatDef(new SelectionInfo<float>(SymbolList.QuoteDirectory(1828), float.NaN));
                AddStatDef(new SelectionInfo<float>(SymbolList.QuoteDirectory(48122), float.NaN));
                AddStatDef(new SelectionInfo<float>(SymbolList.QuoteDirectory(48281), float.NaN));
                AddStatDef(new SelectionInfo<int>(SymbolList.QuoteDirectory(47659), 0));
                AddStatDef(new SelectionInfo<int>(SymbolList.QuoteDirectory(47506), 0));
                AddStatDef(new SelectionInfo<ushort>(SymbolList.QuoteDirectory(49031), 0));
            }
        }

		/// <summary>
		/// Each source definition is copied into a DialogQueue that keeps its own StatDefID.
		/// Positions are renumbered from 0 in enumeration order, so three defs with IDs 7, 2, 9 get
		/// positions 0, 1, 2.
		/// </summary>
		public ConnectionLayout(IEnumerable < IHostStatDef > defs)
			: this(false)
		{
            assignStatDefIds = false;

            foreach (IHostStatDef def in defs)
            {
                AddStatDef(DialogQueue . BuildCondition(def));
            }
		}

		#endregion Public Constructors
		#region Public Properties

		/// <summary>
		/// Points at the root layout when this layout came from RebuildConfig, otherwise it is
		/// null.
		/// </summary>
		public ConnectionLayout AllStatDefs
		{
			get
			{
				return allStatDefs;
			}
			private set
			{
				allStatDefs = value;
			}
		}

		public List<StreamSettings> ScriptedDefs
		{
			get
			{
				return scriptedDefs;
			}
			private set
			{
				scriptedDefs = value;
			}
		}

		#endregion Public Properties
		#region Properties

		public SelectionInfo<bool> HasAlert
		{
			get
			{
				return hasAlert;
			}
			private set
			{
				hasAlert = value;
			}
		}
		public SelectionInfo<string> ConfigName
		{
			get
			{
				return configName;
			}
			private set
			{
				configName = value;
			}
		}
		public SelectionInfo<string> SentinelName
		{
			get
			{
				return sentinelName;
			}
			private set
			{
				sentinelName = value;
			}
		}
		public SelectionInfo<CollectorStatus> CollectorStatus
		{
			get
			{
				return collectorStatus;
			}
			private set
			{
				collectorStatus = value;
			}
		}
		public SelectionInfo<float> LastLatency
		{
			get
			{
				return lastLatency;
			}
			private set
			{
				lastLatency = value;
			}
		}
		public SelectionInfo<float> Jitter
		{
			get
			{
				return jitter;
			}
			private set
			{
				jitter = value;
			}
		}
		public SelectionInfo<float> Average
		{
			get
			{
				return average;
			}
			private set
			{
				average = value;
			}
		}
		public SelectionInfo<float> Minimum
		{
			get
			{
				return minimum;
			}
			private set
			{
				minimum = value;
			}
		}
		public SelectionInfo<float> Maximum
		{
			get
			{
				return maximum;
			}
			private set
			{
				maximum = value;
			}
		}
		public SelectionInfo<int> TotalPacketCount
		{
			get
			{
				return totalPacketCount;
			}
			private set
			{
				totalPacketCount = value;
			}
		}
		public SelectionInfo<int> LostPacketCount
		{
			get
			{
				return lostPacketCount;
			}
			private set
			{
				lostPacketCount = value;
			}
		}
		public SelectionInfo < ushort > HostHopNumber
		{
			get
			{
				return hostHopNumber;
			}
			private set
			{
				hostHopNumber = value;
			}
		}
		#endregion
		#region Public Methods

		/// <summary>
		/// AddStatDef receives the converted form. The lookup by scriptedDef.Name then reads back
		/// the position it was given and copies that value into both the position and the StatDefID
		/// of scriptedDef. On the built-in layout, the first scripted def gets position 12 and
		/// StatDefID 12. The list keeps scriptedDef itself, not the stored form.
		/// </summary>
		public void QuoteDirectory(StreamSettings scriptedDef)
		{
            AddStatDef(DiskDictionary.QuoteDirectory(scriptedDef));
			statDefs.TryGetValue(scriptedDef.Name, out IHostStatDef def);
            if (def != null)
            {
                scriptedDef.RelativePosition = def.RelativePosition;
                scriptedDef.StatDefID = def.RelativePosition;
            }
            ScriptedDefs.Add(scriptedDef);
		}

		#endregion Public Methods
		#region Methods

		private void AddStatDef(DialogQueue def)
		{
			string name;

			name = def.Name;

			// The counter advances on every add, including one that replaces an existing name.
			int position = Interlocked.Increment(ref lastPosition);

			if (assignStatDefIds)
			{
				def.StatDefID = position;
			}

			def.RelativePosition = position;

			// A same-named entry is dropped and the new one takes a fresh position. Re-adding a
			// built-in name on the built-in layout gives it position 12 and leaves its old
			// position unused.
			if (statDefs.ContainsKey(name))
			{
				statDefs.Remove(name);
			}

			statDefs.Add(name, def);

            // Each match assigns through the implicit DialogQueue-to-SelectionInfo conversion,
            // which builds a new object. The typed property is therefore a separate copy of the
            // stored entry. The unboxing cast throws if the default value is a different type from
            // the property's.
            if (def.ViewOutline(SymbolList.QuoteDirectory(49932)))
            {
                HasAlert = def;
            }
            else if (def.ViewOutline(SymbolList.QuoteDirectory(3349)))
            {
                ConfigName = def;
            }
            else if (def.ViewOutline(SymbolList.QuoteDirectory(49000)))
            {
                CollectorStatus = def;
            }
            else if (def.ViewOutline(SymbolList.QuoteDirectory(47939)))
            {
                SentinelName = def;
            }
            else if (def.ViewOutline(SymbolList.QuoteDirectory(48589)))
            {
                LastLatency = def;
            }
            else if (def.ViewOutline(SymbolList.QuoteDirectory(47302)))
            {
                Jitter = def;
            }
            else if (def.ViewOutline(SymbolList.QuoteDirectory(1828)))
            {
                Average = def;
            }
            else if (def.ViewOutline(SymbolList.QuoteDirectory(48122)))
            {
                Minimum = def;
            }
            else if (def.ViewOutline(SymbolList.QuoteDirectory(48281)))
            {
                Maximum = def;
            }
            else if (def.ViewOutline(SymbolList.QuoteDirectory(47659)))
            {
                TotalPacketCount = def;
            }
            else if (def.ViewOutline(SymbolList.QuoteDirectory(47506)))
            {
                LostPacketCount = def;
            }
            else if (def.ViewOutline(SymbolList.QuoteDirectory(49031)))
            {
                HostHopNumber = def;
            }
        }

		/// <summary>
		/// The result is lazy over the dictionary, so adding a def while enumerating it makes the
		/// enumeration throw.
		/// </summary>
		public IEnumerable<IHostStatDef> PublishAssembly()
        {
            return statDefs.Select(pair => pair.Value);
        }

		/// <summary>
		/// Returns a snapshot array, unaffected by later adds.
		/// </summary>
		public IHostStatDef[] DisposeAddin()
		{
			return statDefs.Values.ToArray();
		}
		/// <summary>
		/// Linear scan in dictionary order. If several entries share an ID, the first met wins; it
		/// returns null when none matches.
		/// </summary>
		public IHostStatDef ViewOutline(int statDefId)
		{
			foreach (KeyValuePair<string, IHostStatDef> kvp in statDefs)
			{
				KeyValuePair<string, IHostStatDef> entry = kvp;

				if (statDefId == entry.Value.StatDefID)
				{
					return entry.Value;
				}
			}

			return null;
		}

		/// <summary>
		/// Returns null on a miss. The indexer below throws instead.
		/// </summary>
		public IHostStatDef BuildCondition(string name)
		{
			IHostStatDef def;

			if (statDefs.TryGetValue(name, out def))
			{
				return def;
			}

			return null;
		}

		/// <summary>
		/// Use this instead of BuildCondition when a missing name must be an error. The exception
		/// message includes the name.
		/// </summary>
		[IndexerName("TestDeployment")]
		public IHostStatDef this[string name]
		{
			get
			{
				IHostStatDef def = BuildCondition(name);

				if (def != null)
				{
					return def;
				}

                throw new Exception(ConfigEventArgs.QuoteDirectory(SymbolList.QuoteDirectory(49949), name, SymbolList.QuoteDirectory(49970)));
			}
		}

		/// <summary>
		/// Builds a layout without ID assignment that points at the root. If A is built directly, B
		/// = A.RebuildConfig(...) and C = B.RebuildConfig(...), the loop walks from B to A and
		/// stops because A.AllStatDefs is null, so both B and C point at A.
		/// </summary>
		public ConnectionLayout RebuildConfig(int[] statDefIds)
		{
			ConnectionLayout builddef;

			builddef = new ConnectionLayout(false);

			builddef.AllStatDefs = this;
			while (builddef.AllStatDefs.AllStatDefs != null)
			{
				builddef.AllStatDefs = builddef.AllStatDefs.AllStatDefs;
			}

			// Null copies every entry in dictionary order. An array copies entries in array order,
			// so ids {5, 1} put the def with ID 5 at position 0 and ID 1 at position 1, each
			// keeping its own ID.
			if (statDefIds == null)
			{
				foreach (IHostStatDef def in PublishAssembly())
				{
                    builddef.AddStatDef(DialogQueue.BuildCondition(def));
				}
			}
			else
			{
				foreach (int id in statDefIds)
				{
					IHostStatDef def = ViewOutline(id);
					DialogQueue copy = DialogQueue.BuildCondition(def);

					builddef.AddStatDef(copy);
				}
			}

			return builddef;
		}

		/// <summary>
		/// Returns IDs in dictionary order. Passing them back to RebuildConfig reproduces the same
		/// set of definitions.
		/// </summary>
		public int[] ChangeDomain()
		{
			return PublishAssembly().Select(def => def.StatDefID).ToArray();
		}

		#endregion Methods
	}

	#region StreamSettings

	/// <summary>
	/// A stat definition whose value is computed by a script from its JSON config, using values of
	/// other stats.
	/// </summary>
	[Remoting.HasSurrogateType(typeof(DialogQueue))]
	public class StreamSettings : IHostStatDef
	{
		#region Fields

		private int statDefId;
		private string name;
		private TypeCode typeCode;
		private object defaultValue;
		private int relativePosition;
		/// <summary>
		/// One engine per definition. Script state persists between calls and is shared by every
		/// caller of this instance.
		/// </summary>
		private readonly Engine engine;
		private readonly JObject settings;
		/// <summary>
		/// Names of the stats the script reads. Each one is pushed into the engine before every
		/// evaluation.
		/// </summary>
		private readonly string[] statsNeeded;

		#endregion Fields
		#region Public Constructors

		/// <summary>
		/// settings must be assigned before statsNeeded is read, because the read goes through
		/// Settings. The script text runs last, so whatever it defines exists before
		/// PublishAssembly invokes it.
		/// </summary>
		public StreamSettings(JObject config)
		{
			engine = new Engine();

			settings = config;
			statsNeeded = ((JToken)MenuScope.QuoteDirectory(Settings[SymbolList.QuoteDirectory(50154)])).Values<string>().ToArray();

            Name = config.Value<string>(SymbolList.QuoteDirectory(2164));
			TypeCode = FormManagerDirectoryTable.QuoteDirectory(Type.GetTypeFromHandle(StubEditor.QuoteDirectory()));
			Engine.Execute(config.Value<string>(SymbolList.QuoteDirectory(8931)));
		}

		#endregion Public Constructors
		#region Public Properties

		public int StatDefID
		{
			get
			{
				return statDefId;
			}
			set
			{
				statDefId = value;
			}
		}

		public string Name
		{
			get
			{
				return name;
			}
			set
			{
				name = value;
			}
		}

		public TypeCode TypeCode
		{
			get
			{
				return typeCode;
			}
			set
			{
				typeCode = value;
			}
		}

		public object DefaultValue
		{
			get
			{
				return defaultValue;
			}
			set
			{
				defaultValue = value;
			}
		}

		public int RelativePosition
		{
			get
			{
				return relativePosition;
			}
			set
			{
				relativePosition = value;
			}
		}
		#endregion
		#region Properties

		private Engine Engine
		{
			get
			{
				return engine;
			}
		}

		private JObject Settings
		{
			get
			{
				return settings;
			}
		}

		private string[] StatsNeeded
		{
			get
			{
				return statsNeeded;
			}
		}

		#endregion Properties
		#region Public Methods

		/// <summary>
		/// The lock serializes access to this definition's engine, so concurrent callers cannot
		/// interleave their SetValue and Invoke steps.
		/// </summary>
		public object PublishAssembly(StubStream stubStream)
		{
			lock (Engine)
			{
				foreach (string statName in StatsNeeded)
				{
					IHostStatDef def = stubStream.StatDefs[statName];
					object statValue = stubStream[def];
					// Each needed stat is looked up by name through the stream's StatDefs, read
					// from the stream and set as an engine value under a name formatted from the
					// stat name.
					Engine.SetValue(string.Format(SymbolList.QuoteDirectory(50021), statName), statValue);
				}

				Jint.Native.JsValue result = Engine.Invoke(SymbolList.QuoteDirectory(50028), new XmlFile());

				if (CommandCollection.QuoteDirectory(result, DeviceTable.currentFilter))
				{
					if (result.IsNumber())
					{
						// Jint numbers come back as double, whatever this definition's TypeCode
						// says.
						return result.AsNumber();
					}
					else if (result.IsString())
					{
						return result.AsString();
					}

					// A result that passes the check but is neither a number nor a string throws.
					throw new Exception(SymbolList.QuoteDirectory(50057));
				}

				// When the check on the result fails, no script value is returned and this fixed
				// value is used instead.
				return NetworkInvoker.currentFilter;
			}
		}

		#endregion Public Methods
		#region Operators

		/// <summary>
		/// Converting to DialogQueue keeps the name, default, type, ID and position, but drops the
		/// script.
		/// </summary>
		public static implicit operator DialogQueue(StreamSettings def)
		{
			return new DialogQueue(def.Name, def.DefaultValue)
			{
				TypeCode = def.TypeCode,
				StatDefID = def.StatDefID,
				RelativePosition = def.RelativePosition
			};
		}

		#endregion Operators
	}
	#endregion
	#region SelectionInfo<T0>

	/// <summary>
	/// A definition typed by T0, so its TypeCode and default value follow T0 and values are read
	/// and written as T0.
	/// </summary>
	[Remoting.HasSurrogateType(typeof(DialogQueue))]
	public class SelectionInfo<T0> : IHostStatDef
	{
        #region Fields

		private T0 defaultValue;
		private int statDefId;
		private string name;
		private int relativePosition;
		#endregion Fields

		#region Public Constructors

		public SelectionInfo(string name, T0 defaultValue)
		{
			Name = name;
			DefaultValue = defaultValue;
		}
		#endregion Public Constructors

		#region Public Properties

		public T0 DefaultValue
		{
			get
			{
				return defaultValue;
			}

			set
			{
				defaultValue = value;
			}
		}

		/// <summary>
		/// The untyped setter casts to T0, so a boxed value of another type throws
		/// InvalidCastException.
		/// </summary>
		object IHostStatDef.DefaultValue
		{
			get
			{
				return DefaultValue;
			}

			set
			{
				DefaultValue = (T0)value;
			}
		}

		public int StatDefID
		{
			get
			{
				return statDefId;
			}

			set
			{
				statDefId = value;
			}
		}

		public string Name
		{
			get
			{
				return name;
			}

			set
			{
				name = value;
			}
		}

		/// <summary>
		/// TypeCode comes from T0 alone. The setter throws so it can never disagree with the type.
		/// </summary>
		public TypeCode TypeCode
		{
			get
			{
				return FormManagerDirectoryTable.QuoteDirectory(typeof(T0));
			}

			set
			{
				throw new InvalidOperationException();
			}
		}

		public int RelativePosition
		{
			get
			{
				return relativePosition;
			}

			set
			{
				relativePosition = value;
			}
		}

		#endregion Public Properties

		#region Public Methods

		/// <summary>
		/// A null default becomes default(T0); otherwise the boxed value must be a T0 or the cast
		/// throws.
		/// </summary>
		public static implicit operator SelectionInfo<T0>(DialogQueue def)
		{
			string name = def.Name;
			T0 value = def.DefaultValue != null ? (T0)def.DefaultValue : default(T0);

			return new SelectionInfo<T0>(name, value)
			{
				StatDefID = def.StatDefID,
				RelativePosition = def.RelativePosition,
			};
		}

		/// <summary>
		/// TypeCode is not set here, so the DialogQueue reports it from the boxed default value.
		/// </summary>
		public static implicit operator DialogQueue(SelectionInfo<T0> def)
		{
			return new DialogQueue(def.Name, def.DefaultValue)
			{
				StatDefID = def.StatDefID,
				RelativePosition = def.RelativePosition
			};
		}

		#endregion Public Methods

		#region Indexers

		/// <summary>
		/// Accessor for getting/setting a stat value on an IRouteHostStat
		/// </summary>
		/// <param name="stat"></param>
		/// <param name="fallback">The value returned when no stat holder is given</param>
		/// <returns></returns>
		[IndexerName("DisposeAddin")]
		public T0 this[IRouteHostStat stat, T0 fallback = default(T0)]
		{
			// The getter passes default(T0) to GetValue, not fallback, so fallback applies only
			// when stat is null.
			get
			{
				if (stat == null)
				{
					return fallback;
				}

				return stat.GetValue < T0 > (this, default(T0));
			}

			set
			{
				stat.SetValue < T0 > (this, value);
			}
		}

		#endregion Indexers
	}
	#endregion
	#region DB Serializable

	/// <summary>
	/// The untyped definition form that the layout stores and that the other definitions convert to
	/// and from.
	/// </summary>
	[Remoting.ConstructClass(Remoting.ConstructType.Remote)]
public class DialogQueue : IHostStatDef
	{
        #region Fields
        private TypeCode typeCode;
        private string name;
        private int statDefId;
        private int relativePosition;
        #endregion Fields

        private object defaultValue;

        #region Public Constructors
        /// <summary>
        /// Leaves every field at its default: null name, ID 0, position 0, null value.
        /// </summary>
        public DialogQueue()
                {

                }

        public DialogQueue(string name, object defaultValue)
		{
			Name = name;
			DefaultValue = defaultValue;
		}
		#endregion Public Constructors
		#region Public Properties

		/// <summary>
		/// A non-null default value decides the type code, so the stored typeCode is used only
		/// while DefaultValue is null.
		/// </summary>
		public TypeCode TypeCode
		{
			get
			{
				object value = DefaultValue;

				if (value == null)
				{
					return typeCode;
				}
				else
				{
					return FormManagerDirectoryTable.QuoteDirectory(value);
				}
			}

			set
			{
				typeCode = value;
			}
		}

		public string Name
		{
			get
			{
				return name;
			}
			set
			{
				name = value;
			}
		}

		public int StatDefID
		{
			get
			{
				return statDefId;
			}
			set
			{
				statDefId = value;
			}
		}

		#endregion Public Properties
		#region Public Methods

		/// <summary>
		/// Case-insensitive, matching the layout's dictionary keys.
		/// </summary>
		public bool ViewOutline(string otherName)
		{
			return Name.Equals(otherName, StringComparison.OrdinalIgnoreCase);
		}

		#endregion Public Methods
		#region Properties

		public int RelativePosition
		{
			get
			{
				return relativePosition;
			}

			set
			{
				relativePosition = value;
			}
		}
		#endregion

		public object DefaultValue
		{
			get
			{
				return defaultValue;
			}
			set
			{
				defaultValue = value;
			}
		}

		#region Methods

		/// <summary>
		/// Copies name, default, ID and position. TypeCode is not copied, so the copy reports it
		/// from the default value.
		/// </summary>
		public static DialogQueue BuildCondition(IHostStatDef def)
		{
			return new DialogQueue(def.Name, def.DefaultValue)
			{
				StatDefID = def.StatDefID,
				RelativePosition = def.RelativePosition
			};
		}

		public override string ToString()
		{
			return Name;
		}

		/// <summary>
		/// Equal means the other object converts to a definition with the same StatDefID and
		/// TypeCode; names are not compared.
		/// </summary>
		public override bool Equals(object obj)
		{
			IHostStatDef def;

			if ((def = TextFileAttribute.QuoteDirectory(obj)) == null)
			{
				return false;
			}

			if (def.StatDefID == StatDefID)
			{
				return def.TypeCode == TypeCode;
			}

			return false;
		}

		/// <summary>
		/// Hashing only the ID agrees with Equals, since equal definitions always share a
		/// StatDefID.
		/// </summary>
		public override int GetHashCode()
		{
			return StatDefID.GetHashCode();
		}
		#endregion Methods
	}
	#endregion
}
