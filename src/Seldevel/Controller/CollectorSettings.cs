/*
 * Holds a trace collector's settings, with each [Setting] attribute giving a default. The
 * packet-generator settings are kept in two forms: a live object built on first read, and the
 * JObject PacketGenSettingsJSON that is serialized. InitPacketGenSettings picks the generator by
 * PingTypeID and deserializes the stored JSON into that generator's settings type. OnSerializing
 * writes the live object back to JSON. CopyFrom carries the JSON across and drops the live object,
 * so the next read rebuilds it from the copied values.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Seldevel.PacketGenerator;
using Seldevel.Common;
using Seldevel.Model;
using Seldevel.Settings;
using Newtonsoft.Json.Linq;
using MetaUI;
using Seldevel;
using CoreLib;

namespace Seldevel.Controller
{
	[MetaSettingOption( MemberInclusion.OptOut )]
	public class CollectorSettings : SettingsBase
	{
		IPacketGeneratorSettings		_packetGenSettings;
		bool							_firstCopy;

		public CollectorSettings( string pingTypeID, TimeSpan traceInterval, byte maxHops, int maxTraceCount, TimeSpan timeToRun, TimeSpan timeout, 
			TimeSpan interHopDelay, string dataFolder, DateTime scheduleDatime, RepeatAt scheduleRepeat ) 
		{
			PingTypeID = pingTypeID;
			TraceInterval = traceInterval;
			MaxHops = maxHops;
			MaxTraceCount = maxTraceCount;
			TimeToRun = timeToRun;
			Timeout = timeout;
			InterHopDelay = interHopDelay;
			DataFolder = dataFolder;
		}

		public CollectorSettings()
		{			
		}

		[Setting]
		public string PingTypeID { get; set; }

		[Setting( typeof( TimeSpan ), "00:05:00" )]
		public TimeSpan AggregationBucketSize { get; set; }

		[Setting( typeof( TimeSpan ), "00:00:02.5", CanCopy = false )]
		public TimeSpan TraceInterval { get; set; }

		[Setting( (byte) 35, ProductOS.NotSpecified, true )]
		public byte MaxHops { get; set; }

		[Setting( 0, ProductOS.NotSpecified, true )]
		public int MaxTraceCount { get; set; }

		[Setting( typeof( TimeSpan ), "00:00:00" )]
		public TimeSpan TimeToRun { get; set; }

		[Setting( typeof( TimeSpan ), "00:00:03" )]
		public TimeSpan Timeout { get; set; }

		[Setting( typeof( TimeSpan ), "00:00:00.00" )]
		public TimeSpan InterHopDelay { get; set; }

		[Setting]
		public string DataFolder { get; set; }

		[Setting( 56, ProductOS.NotSpecified, true )]
		public int PacketSize { get; set; }

		/// <summary>
		/// Built lazily on the first get. Assigning null makes the next get rebuild it from
		/// PingTypeID and PacketGenSettingsJSON.
		/// </summary>
		public IPacketGeneratorSettings PacketGenSettings
		{
			get
			{
				if( _packetGenSettings == null )
				{
					InitPacketGenSettings();
				}

				return _packetGenSettings;
			}
			set
			{
				_packetGenSettings = value;
			}
		}

		/// <summary>
		/// An empty PingTypeID takes the first registered generator and stores its ID. An unknown
		/// ID falls back to the first generator but leaves PingTypeID unchanged. First throws if no
		/// generators are registered.
		/// </summary>
		void InitPacketGenSettings()
		{
			PacketGenInfo		 info = null;

			if( String.IsNullOrEmpty( PingTypeID ) )
			{
				info = AspectLoader.packetGenInfo[ 0 ];
				PingTypeID = info.ID;
			}
			else
			{
				info = AspectLoader.packetGenInfo.FirstOrDefault( i => 
					i.ID == PingTypeID );
			}

			if( info == null )
			{
				info = AspectLoader.packetGenInfo.First();
			}

			// This fresh object supplies the default JSON when none is stored, and the concrete
			// type to deserialize into.
			IPacketGeneratorSettings	 packetGenSettings = info.CreateSettings( info );

			if( PacketGenSettingsJSON == null )
			{
				PacketGenSettingsJSON = ( (SettingsBase) packetGenSettings ).SerializeAsJObject();
			}

			// Deserializing from the JSON, rather than keeping packetGenSettings, lets stored
			// values override the generator's defaults.
			_packetGenSettings = (IPacketGeneratorSettings) SettingsBase.Deserialize( 
				PacketGenSettingsJSON, packetGenSettings.GetType() );
		}

		[MetaSettingIgnore]
		[Setting]
		public JObject PacketGenSettingsJSON { get; set; }

		[Setting( true, ProductOS.NotSpecified, true )]
		public bool AllowPacketFragmentation { get; set; }

		[Setting]
		public string NetworkInterface { get; set; }

		[Setting]
		public byte TosDSCPHeaderByte { get; set; }

		[Setting( -1, ProductOS.NotSpecified, true )]
		public int StartingHop { get; set; }

		[Setting]
		public bool UseNonThreadingNameLookups { get; set; }

		[Setting( 100, ProductOS.NotSpecified, true )]
		public int MaxConcurrentRequests { get; set; }

		[Setting( AdvancedCargo.Default, ProductOS.NotSpecified, true )]
		public AdvancedCargo AdvCargo { get; set; }

		[Setting]
		public string AdvCargoValue { get; set; }

		[Setting]
		public string AdvCargoFilePath { get; set; }

		[MetaSettingIgnore]
		public byte[] GetCargoValue()
		{
			// Default cargo gives an empty payload. Any other mode encodes AdvCargoValue as UTF-8,
			// and GetBytes throws if that value is null.
			if( AdvCargo == AdvancedCargo.Default )
			{
				return new byte[ 0 ];
			}

			return System.Text.Encoding.UTF8.GetBytes( AdvCargoValue );
		}

		public string ConfigurationID { get; set; }

		/// <summary>
		/// ToString("0") rounds milliseconds to whole numbers. For example, the default interval of
		/// 00:00:02.5 prints as "Interval: 2500ms", and a 1.4 ms delay prints as 1ms.
		/// </summary>
		public string[] ToText()
		{
			return new List<string>
			{
				String.Format( "Test type: {0}", PingTypeID ),
				String.Format( "Interval: {0}ms", TraceInterval.TotalMilliseconds.ToString( "0" ) ),
				String.Format( "Max hops: {0}", MaxHops ),
				String.Format( "Max traces: {0}", MaxTraceCount.ToString( "0" ) ),
				String.Format( "Time to run: {0}", TimeToRun ),
				String.Format( "Timeout: {0}ms", Timeout.TotalMilliseconds.ToString( "0" ) ),
				String.Format( "Inter-hop Delay: {0}ms", InterHopDelay.TotalMilliseconds.ToString( "0" ) ),
				String.Format( "Output Folder: {0}", DataFolder )
			}.ToArray();
		}

		/// <summary>
		/// JSON is refreshed only when the live object has been built; otherwise the stored JSON is
		/// already what would be written.
		/// </summary>
		public override void OnSerializing()
		{
			if( _packetGenSettings != null )
			{
				PacketGenSettingsJSON = ( (SettingsBase) _packetGenSettings ).SerializeAsJObject();
			}
		}

		public override void CopyFrom( SettingsBase copyFrom )
		{
			// Throws InvalidCastException when the source is not a CollectorSettings.
			CollectorSettings	 o = (CollectorSettings) copyFrom;

			// Brings the source's stored JSON up to date with any live generator settings.
			o.OnSerializing();

			// Clearing the live object makes the next PacketGenSettings read rebuild it from the
			// JSON set below.
			_packetGenSettings = null;

			if( o.PacketGenSettingsJSON != null )
			{
				PacketGenSettingsJSON = JObject.FromObject( o.PacketGenSettingsJSON );
			}
			else if( o.PacketGenSettings != null )
			{
				PacketGenSettingsJSON = ( (SettingsBase) o.PacketGenSettings ).SerializeAsJObject();
			}
			else
			{
				PacketGenSettingsJSON = new JObject();
			}

			base.CopyFrom( copyFrom );

			if( _firstCopy )
			{
				TraceInterval = o.TraceInterval;
				_firstCopy = false;
			}
		}
	}
}
