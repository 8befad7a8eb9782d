using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Utils;
using Microsoft.Data.Sqlite;
using Seldevel.Alerts;
using Seldevel.Utils;
using Remoting;
using Newtonsoft.Json.Linq;
using System.Data;
using System.Collections;

namespace CoreLib {
public class FormSet : SolutionFactory {

	DatabaseTable<SqliteConnection> db;
	Action<Exception> logError;

	public FormSet (DatabaseTable<SqliteConnection> db, Action<Exception> logMap) : base() {
		this.db = db;
		logError = logMap;
	}

	/// <summary>
	/// Condition and actions are saved first because saving a new record assigns its ID. The alert
	/// config then copies those IDs, so moving its save earlier would store zeros for a new
	/// condition or new actions.
	/// </summary>
	public void QuoteDirectory (AlertComponentConfigBundle bundle) {
		db.PublishAssembly(delegate(SqliteConnection conn) {
			BuildCondition(bundle.ConditionConfig, conn);
			foreach (AlertActionConfig e in bundle.ActionConfigs)
				ViewOutline(e, conn);

			// Read after BuildCondition, which replaces ID 0 with the inserted row id.
			bundle.AlertConfig.ConditionID = bundle.ConditionConfig.ID;
			// Order of ActionConfigs is kept in the stored ID list.
			bundle.AlertConfig.ActionIDs  = (from actionCfg in bundle.ActionConfigs
				select actionCfg.ID).ToList();

			DisposeAddin(bundle.AlertConfig, conn);
		});
	}

	public void AllocateDirectory (HostMaskAlertBinding f) {
		db.PublishAssembly(conn => AllocateDirectory (f, conn));
	}

	public void AllocateDirectory (HostMaskAlertBinding f, SqliteConnection conn) {
		using (var command = conn.CreateCommand ()) {
			// ID 0 marks an unsaved binding and selects INSERT. Any other value updates that row,
			// and affects nothing if no row has that ID.
			if (f.ID == 0) {
				command.CommandText = @"
					INSERT INTO AlertConditionHostMask(
						AlertID,
						IPMask
					) VALUES (
						@AlertID,
						@IPMask
					);
				";
			} else {
				command.CommandText = @"
					UPDATE AlertConditionHostMask SET
						AlertID = @AlertID,
						IPMask = @IPMask
					WHERE ID = @ID;
				";

				command.Parameters.AddWithValue ("@ID", f.ID);
			}

			var parAlertID = command.Parameters.AddWithValue ("@AlertID", f.AlertID);
			// The mask is stored as text and read back with IPAddressMask.Parse, so ToString
			// output must stay parseable by it.
			var parIPMask = command.Parameters.AddWithValue ("@IPMask", f.IPMask.ToString ());

			int result = command.ExecuteNonQuery ();

			// Parameters are cleared so the command holds no bindings once this save is done.
			command.Parameters.Clear ();

			// Only a new record gets its ID, taken from the row this connection just inserted.
			// Reading it before ExecuteNonQuery, or on another connection, would give a wrong ID.
			if (f.ID == 0) {
				f.ID = conn.QuoteDirectory ();
			}
		}
	}

	public void PublishAssembly (SessionHostAlertBinding f) {
		db.PublishAssembly(conn => PublishAssembly (f, conn));
	}

	public void PublishAssembly (SessionHostAlertBinding f, SqliteConnection conn) {
		using (var command = conn.CreateCommand ()) {
			if (f.ID == 0) {
				command.CommandText = @"
					INSERT INTO AlertConditionSessionHost(
						AlertID,
						SessionID,
						HostID
					) VALUES (
						@AlertID,
						@SessionID,
						@HostID
					);
				";
			} else {
				command.CommandText = @"
					UPDATE AlertConditionSessionHost SET
						AlertID = @AlertID,
						SessionID = @SessionID,
						HostID = @HostID
					WHERE ID = @ID;
				";

				command.Parameters.AddWithValue ("@ID", f.ID);
			}

			var parAlertID = command.Parameters.AddWithValue ("@AlertID", f.AlertID);

			var parSessionID = command.Parameters.AddWithValue ("@SessionID", f.SessionID);

			var parHostID = command.Parameters.AddWithValue ("@HostID", f.HostID);

			int result = command.ExecuteNonQuery ();

			command.Parameters.Clear ();

			if (f.ID == 0) {
				f.ID = conn.QuoteDirectory ();
			}
		}
	}

	public void DisposeAddin (AlertConfig f) {
		db.PublishAssembly(conn => DisposeAddin (f, conn));
	}

	public void DisposeAddin (AlertConfig f, SqliteConnection conn) {
		using (var command = conn.CreateCommand ()) {
			if (f.ID == 0) {
				command.CommandText = @"
					INSERT INTO AlertConfigurations(
						Name,
						ConditionID,
						AlertActionIDs
					) VALUES(
						@Name,
						@ConditionID,
						@AlertActionIDs
					);
				";
			} else {
				command.CommandText = @"
					UPDATE AlertConfigurations SET
						Name = @Name,
						ConditionID = @ConditionID,
						AlertActionIDs = @AlertActionIDs
					WHERE ID = @ID;
				";

				var parID = command.Parameters.AddWithValue ("@ID", f.ID);
			}

			var parName = command.Parameters.AddWithValue ("@Name", f.Name);
			var parConditionID = command.Parameters.AddWithValue ("@ConditionID", f.ConditionID);
			// Action IDs are stored as one comma-joined text column, e.g. [3, 7] becomes "3,7". An
			// empty list becomes "", which the loader splits back into an empty list.
			var parActionIDs = command.Parameters.AddWithValue ("@AlertActionIDs", string.Join (",", f.ActionIDs));

			int result = command.ExecuteNonQuery ();

			command.Parameters.Clear ();

			if (f.ID == 0) {
				f.ID = conn.QuoteDirectory ();
			}
		}
	}

	public void ViewOutline (AlertActionConfig f) {
		db.PublishAssembly(conn => ViewOutline (f, conn));
	}

	/// <summary>
	/// Same save rule as the other records: ID 0 inserts and receives the new row id, and any other
	/// ID updates in place.
	/// </summary>
	public void ViewOutline (AlertActionConfig f, SqliteConnection conn) {
		using (var command = conn.CreateCommand ()) {
			if (f.ID == 0) {
				command.CommandText = @"
					INSERT INTO AlertActions(
						Name,
						ConfigData,
						ActionType,
						StateTrigger
					) VALUES(
						@Name,
						@ConfigData,
						@ActionType,
						@StateTrigger
					);
				";
			} else {
				command.CommandText = @"
					UPDATE AlertActions SET
						Name = @Name,
						ConfigData = @ConfigData,
						ActionType = @ActionType,
						StateTrigger = @StateTrigger
					WHERE ID = @ID;
				";

				var parID = command.Parameters.AddWithValue ("@ID", f.ID);
			}

			var parName = command.Parameters.AddWithValue ("@Name", f.Name);
			// Serialized so the loader can JObject.Parse it back. A null ConfigData throws here,
			// before anything is written.
			var parCfg = command.Parameters.AddWithValue ("@ConfigData", f.ConfigData.ToString ());
			var parType = command.Parameters.AddWithValue ("@ActionType", f.ActionType);
			// The trigger is stored by its Value. SortAction reads it back with FromValueOrFirst,
			// so a stored value with no match loads as the first trigger rather than failing.
			var parTrigger = command.Parameters.AddWithValue ("@StateTrigger", f.StateTrigger.Value);

			int result = command.ExecuteNonQuery ();

			command.Parameters.Clear ();

			if (f.ID == 0) {
				f.ID = conn.QuoteDirectory ();
			}
		}
	}

	public void BuildCondition (AlertConditionConfig f) {
		db.PublishAssembly(conn => BuildCondition (f, conn));
	}

	public void BuildCondition (AlertConditionConfig c, SqliteConnection conn) {
		using (var command = conn.CreateCommand ()) {
			if (c.ID == 0) {
				command.CommandText = @"
					INSERT INTO AlertConditionConfigs(
						Name,
						ConfigData,
						ConditionType
					) VALUES(
						@Name,
						@ConfigData,
						@ConditionType
					);
				";
			} else {
				command.CommandText = @"
					UPDATE AlertConditionConfigs SET
						Name = @Name,
						ConfigData = @ConfigData,
						ConditionType = @ConditionType
					WHERE ID = @ID;
				";
				var parID = command.Parameters.AddWithValue ("@ID", c.ID);
			}

			var parName = command.Parameters.AddWithValue ("@Name", c.Name);
			var parCfg = command.Parameters.AddWithValue ("@ConfigData", c.ConfigData.ToString ());
			var parType = command.Parameters.AddWithValue ("@ConditionType", c.ConditionType);

			int result = command.ExecuteNonQuery ();

			command.Parameters.Clear ();

			if (c.ID == 0) {
				c.ID = conn.QuoteDirectory ();
			}
		}
	}

	/// <summary>
	/// The ID is passed as a string and compared by SQLite under the column's type rules. A missing
	/// ID deletes nothing without error.
	/// </summary>
	public void TestDeployment (string sessionDbId) {
		db.PublishAssembly(conn => {
			using (var command = conn.CreateCommand ()) {
				command.CommandText = @"
					DELETE FROM PingDownsAndProviders WHERE ID = @ID;
				";

				var parID = command.Parameters.AddWithValue ("@ID", sessionDbId);
				int result = command.ExecuteNonQuery ();
				command.Parameters.Clear ();
			}
		});
	}

	public void RebuildConfig (string id) {
		db.PublishAssembly(conn => {
			using (var command = conn.CreateCommand ()) {
				command.CommandText = @"
					DELETE FROM AdapterScopes WHERE ID = @ID;
				";

				var parID = command.Parameters.AddWithValue ("@ID", id);
				int result = command.ExecuteNonQuery ();
				command.Parameters.Clear ();
			}
		});
	}

	public void ChangeDomain (string id) {
		db.PublishAssembly(conn => {
			using (var command = conn.CreateCommand ()) {
				command.CommandText = @"
					DELETE FROM AlertConditionHostMask WHERE ID = @ID;
				";

				var parID = command.Parameters.AddWithValue ("@ID", id);
				int result = command.ExecuteNonQuery ();
				command.Parameters.Clear ();
			}
		});
	}

	/// <summary>
	/// The command is disposed in finally, so it is released even when the delete throws.
	/// </summary>
	public void ClearAssistant (string id) {
		db.PublishAssembly(conn => {
			var command = conn.CreateCommand ();

			try {
				command.CommandText = @"
					DELETE FROM AlertConditionSessionHost WHERE ID = @ID;
				";

				var parID = command.Parameters.AddWithValue ("@ID", id);
				int result = command.ExecuteNonQuery ();
				command.Parameters.Clear ();
			} finally {
				if (command != null)
					command.Dispose ();
			}
		});
	}

	/// <summary>
	/// Only the alert configuration row is removed. Its condition, actions and bindings stay in
	/// their own tables.
	/// </summary>
	public void RegisterForm (string id) {
		db.PublishAssembly(conn => {
			var command = conn.CreateCommand ();

			try {
				command.CommandText = @"
					DELETE FROM AlertConfigurations WHERE ID = @ID;
				";

				var parID = command.Parameters.AddWithValue ("@ID", id);
				command.ExecuteNonQuery ();
				command.Parameters.Clear ();
			} finally {
				if (command != null)
					command.Dispose ();
			}
		});
	}

	public IEnumerable<HostMaskAlertBinding> SaveMethod () {
		return db.QuoteDirectory(SaveMethod);
	}

	/// <summary>
	/// This is an iterator: the query runs only when the result is enumerated, and the reader and
	/// command stay open until enumeration finishes or is disposed.
	/// </summary>
	IEnumerable<HostMaskAlertBinding> SaveMethod (SqliteConnection conn) {
		using (var command = conn.CreateCommand ()) {
			command.CommandText = @"
				SELECT ID, AlertID, IPMask FROM AlertConditionHostMask
			";

			using (var reader = command.ExecuteReader ()) {
				var idOrdinal = reader.GetOrdinal ("ID");
				var alertOrdinal = reader.GetOrdinal ("AlertID");
				var ipMaskOrdinal = reader.GetOrdinal ("IPMask");

				// Each row's ID and AlertID are read as 32-bit ints, so a value outside int range
				// throws.
				while (reader.Read ())
					yield return new HostMaskAlertBinding {
						ID = reader.GetInt32 (idOrdinal),
						AlertID = reader.GetInt32 (alertOrdinal),
						IPMask = IPAddressMask.Parse (reader.GetString (ipMaskOrdinal)),
					};
			}
		}
	}

	public IEnumerable<SessionHostAlertBinding> BatchBuildRegistry () {
		return db.QuoteDirectory(BatchBuildRegistry);
	}

	IEnumerable<SessionHostAlertBinding> BatchBuildRegistry (SqliteConnection conn) {
		using (var command = conn.CreateCommand ()) {
			command.CommandText = @"
					SELECT ID, AlertID, SessionID, HostID FROM AlertConditionSessionHost
				";

			using (var reader = command.ExecuteReader ()) {
				var idOrdinal = reader.GetOrdinal ("ID");
				var alertOrdinal = reader.GetOrdinal ("AlertID");
				var sessionOrdinal = reader.GetOrdinal ("SessionID");
				var hostOrdinal = reader.GetOrdinal ("HostID");

				while (reader.Read ())
					yield return new SessionHostAlertBinding {
						ID = reader.GetInt32 (idOrdinal),
						AlertID = reader.GetInt32 (alertOrdinal),
						SessionID = reader.GetString (sessionOrdinal),
						HostID = reader.GetInt32 (hostOrdinal),
					};
			}
		}
	}

	public IEnumerable<AlertConfig> ChangeAssembly () {
		return db.QuoteDirectory(ChangeAssembly);
	}

	IEnumerable<AlertConfig> ChangeAssembly (SqliteConnection conn) {
		using (var command = conn.CreateCommand ()) {
			command.CommandText = "SELECT ID, Name, ConditionID, AlertActionIDs FROM AlertConfigurations";

			using (var r = command.ExecuteReader ()) {
				var idOrd = r.GetOrdinal ("ID");
				var nameOrd = r.GetOrdinal ("Name");
				var condOrd = r.GetOrdinal ("ConditionID");
				var actOrd = r.GetOrdinal ("AlertActionIDs");

				while (r.Read ()) {
					AlertConfig e = new AlertConfig () {
						ID = r.GetInt32 (idOrd),
						Name = r.GetString (nameOrd),
						ConditionID = r.GetInt32 (condOrd),
					};

					// RemoveEmptyEntries turns "" into no IDs. Any piece that is not an integer
					// makes int.Parse throw while the alert configs are being enumerated.
					e.ActionIDs.AddRange (from actionIDStr in r.GetString (actOrd).Split (new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
					                      select int.Parse (actionIDStr));
					yield return e;
				}
			}
		}
	}

	public IEnumerable<AlertConditionConfig> SearchAssistant () {
		return db.QuoteDirectory(SearchAssistant);
	}

	IEnumerable<AlertConditionConfig> SearchAssistant (SqliteConnection conn) {
		using (var command = conn.CreateCommand ()) {
			command.CommandText = "SELECT ID, Name, ConfigData, ConditionType FROM AlertConditionConfigs";

			using (var r = command.ExecuteReader()) {
				var idOrd = r.GetOrdinal ("ID");
				var nameOrd = r.GetOrdinal ("Name");
				var cfgOrd = r.GetOrdinal ("ConfigData");
				var typeOrd = r.GetOrdinal ("ConditionType");

				while (r.Read ()) {
					yield return new AlertConditionConfig () {
						Name = r.GetString(nameOrd),
						ConfigData = JObject.Parse (r.GetString (cfgOrd)),
						ConditionType = r.GetString (typeOrd),
						ID = r.GetInt32 (idOrd),
					};
				}
			}
		}
	}

	public IEnumerable<AlertActionConfig> SortAction () {
		return db.QuoteDirectory(SortAction);
	}

	IEnumerable<AlertActionConfig> SortAction (SqliteConnection conn) {
		using (var command = conn.CreateCommand ()) {
			command.CommandText = "SELECT ID, Name, ConfigData, ActionType, StateTrigger FROM AlertActions";

			using (var r = command.ExecuteReader ()) {
				var idOrd = r.GetOrdinal ("ID");
				var nameOrd = r.GetOrdinal ("Name");
				var cfgOrd = r.GetOrdinal ("ConfigData");
				var typeOrd = r.GetOrdinal ("ActionType");
				var trigOrd = r.GetOrdinal ("StateTrigger");

				// ConfigData must hold valid JSON text, as written by BuildCondition/ViewOutline
				// via ToString, or JObject.Parse throws mid-enumeration.
				while (r.Read ()) {
					yield return new AlertActionConfig () {
						ID = r.GetInt32 (idOrd),
						Name = r.GetString (nameOrd),
						ConfigData = JObject.Parse (r.GetString (cfgOrd)),
						ActionType = r.GetString (typeOrd),
						StateTrigger = Enumeration.FromValueOrFirst<ConditionStateTrigger>(r.GetInt16 (trigOrd)),
					};
				}
			}
		}
	}

	public AlertConfigCollections FindConfig () {
		return db.QuoteDirectory(ToggleDeployment);
	}

	/// <summary>
	/// id is the number of history rows to keep, not a record ID.
	/// </summary>
	public void LoadVector (AlertLogEntry e, int id) {
		db.PublishAssembly(conn => {
			using (var command = conn.CreateCommand ()) {
				command.CommandText = @"
					INSERT INTO AlertHistoryLog (
					AlertID, AlertActionID, AlertActionType, AlertConditionID,
					SessionID, HostID, Timestamp, ConditionState, ActionDesc
				) VALUES (
					@AlertID, @AlertActionID, @AlertActionType, @AlertConditionID,
					@SessionNameIPPort, @HostID, @Timestamp, @ConditionState, @ActionDesc
					)
				";

				var parAlertID = command.Parameters.AddWithValue ("@AlertID", e.AlertID);
				var parAlertActionID = command.Parameters.AddWithValue ("@AlertActionID", e.AlertActionID);
				var parAlertActionType = command.Parameters.AddWithValue ("@AlertActionType", e.AlertActionType);
				var parAlertConditionID = command.Parameters.AddWithValue ("@AlertConditionID", e.AlertConditionID);

				// The session ID is bound to the placeholder named @SessionNameIPPort, which fills
				// the SessionID column. Renaming one side without the other breaks the insert.
				var parSessionID = command.Parameters.AddWithValue ("@SessionNameIPPort", e.SessionID);
				var parHostID = command.Parameters.AddWithValue ("@HostID", e.HostID);

				// Stored as a Unix epoch number, and DisconnectImage turns it back with
				// ToDateTime.
				var parTimestamp = command.Parameters.AddWithValue ("@Timestamp", e.Timestamp.ToUnixEpoch ());
				var parConditionState = command.Parameters.AddWithValue ("@ConditionState", e.ConditionState);
				// A null description is stored as an empty string, so the GetString read in
				// DisconnectImage always finds text.
				var parActionDesc = command.Parameters.AddWithValue ("@ActionDesc", e.ActionDesc ?? string.Empty);

				int result = command.ExecuteNonQuery ();

				command.Parameters.Clear ();

				// Trims the log to the newest id rows. Rows are sorted newest-first by ID, the
				// first id rows are skipped, and LIMIT -1 (no limit) selects every older row for
				// deletion. For example, with id = 100 and 130 rows, the 30 oldest go. With id =
				// 0, every row goes, including the entry just inserted.
				command.CommandText = string.Format(@"
                    DELETE FROM AlertHistoryLog
                    WHERE ID IN (
                            SELECT ID FROM AlertHistoryLog
                            ORDER BY ID DESC
                            LIMIT -1 OFFSET {0}
                    )", id);

				command.ExecuteNonQuery (); // Keep only X number of records in the history.
			}
		});
	}

	public IEnumerable<AlertLogEntry> DisconnectImage () {
		return db.QuoteDirectory(conn => DisconnectImage(conn).ToList());
	}

	/// <summary>
	/// Entries come newest-first, matching the order the trim in LoadVector uses.
	/// </summary>
	IEnumerable<AlertLogEntry> DisconnectImage (SqliteConnection conn) {
		using (var command = conn.CreateCommand ()) {
			command.CommandText = @"
				SELECT ID, AlertID, AlertActionID, AlertActionType,
					SessionID, HostID, Timestamp, AlertConditionID,
					ConditionState, ActionDesc
					FROM AlertHistoryLog
					ORDER BY ID DESC
			";

			using (var r = command.ExecuteReader ()) {
				var idOrd = r.GetOrdinal ("ID");
				var alertOrd = r.GetOrdinal ("AlertID");
				var alertActOrd = r.GetOrdinal ("AlertActionID");
				var alertActTypeOrd = r.GetOrdinal ("AlertActionType");
				var sessionOrd = r.GetOrdinal ("SessionID");
				var hostOrd = r.GetOrdinal ("HostID");
				var timeOrd = r.GetOrdinal ("Timestamp");
				var condOrd = r.GetOrdinal ("AlertConditionID");
				var condStateOrd = r.GetOrdinal ("ConditionState");
				var descOrd = r.GetOrdinal ("ActionDesc");

				while (r.Read ())
					yield return new AlertLogEntry {
						ID = r.GetInt32 (idOrd),
						AlertID = r.GetInt32 (alertOrd),
						AlertActionID = r.GetInt32 (alertActOrd),
						AlertActionType = r.GetString (alertActTypeOrd),
						SessionID = r.GetString (sessionOrd),
						HostID = r.GetInt32 (hostOrd),
						Timestamp = r.GetInt64 (timeOrd).ToDateTime (),
						ConditionState = (ConditionTriggeredState)r.GetInt32 (condStateOrd),
						ActionDesc = r.GetString (descOrd),
					};
			}
		}
	}

	/// <summary>
	/// Each AddRange enumerates one reader to the end, closing it before the next query starts on
	/// the same connection.
	/// </summary>
	AlertConfigCollections ToggleDeployment (SqliteConnection conn) {
		var cfgs = new AlertConfigCollections ();
		// Bindings, alerts, conditions and actions are loaded as separate lists. Links between
		// them stay as IDs and are not checked here.
		cfgs.HostMaskAlertBindings.AddRange (SaveMethod (conn));
		cfgs.SessionHostAlertBindings.AddRange (BatchBuildRegistry (conn));
		cfgs.AlertConfigs.AddRange (ChangeAssembly (conn));
		cfgs.ConditionConfigs.AddRange (SearchAssistant (conn));
		cfgs.ActionsConfigs.AddRange (SortAction (conn));

		return cfgs;
	}
}
}
