/*
 * Defines a contract for a session object that exposes database, session, sentinel, hub and
 * magneto identifiers, collector and dynamic DNS modes, and three events. Most methods take a
 * MenuItemService together with a Hosts value, and read or act on PackageService and
 * SolutionConverter records over a long or DateTime range. PersistenceMode and DynamicDnsMode are
 * read-only here. ChangePath and RegisterMenu are the only members that take those mode types, so
 * each implementation decides how the two relate.
 */
namespace CoreLib
{
	using System;
	using System.Collections.Generic;
	using Seldevel.Model;
    using Seldevel.Persistence;

	public interface ActionQueue
	{
		event ControlEventArgs QuoteDirectory;

		int DbID { get; }

		string SessionID { get; set; }

		long HubSessionID { get; set; }

		string SentinelID { get; set; }

		long HubSentinelID { get; set; }

		string MagnetoID { get; set; }

		Seldevel.Controller.CollectorMode CollectorMode { get; set; }

		SessionPersistenceMode PersistenceMode { get; }

		event Action AllocateDirectory;

		event Action<PackageService> PublishAssembly;

		void ChangePath(SessionPersistenceMode currentFilter);

		bool RebuildConfig(MenuItemService currentFilter, Hosts logMap);

		Seldevel.Controller.DynamicDnsMode DynamicDnsMode { get; }

		void RegisterMenu(Seldevel.Controller.DynamicDnsMode currentFilter);

		int AdHocLoadCycles { get; }

		string OriginalTarget { get; set; }

		void DisconnectImage(MenuItemService currentFilter, Hosts logMap, ProgressInfo idToken);

		void TestDeployment();

		void SearchAssistant(SolutionConverter currentFilter, MenuItemService logMap, Hosts idToken);

		void SortAction(PackageService currentFilter, MenuItemService logMap, Hosts idToken, long lastTimer);

		void ToggleDeployment(PackageService currentFilter, MenuItemService logMap, Hosts idToken);

		/// <summary>
		/// This overload takes a range as two longs plus an int and returns a plain array. The
		/// overload below takes a DateTime range and returns an ArraySegment, so callers must read
		/// only within its offset and count.
		/// </summary>
		PackageService[] FindConfig(
			MenuItemService currentFilter,
            Hosts logMap,
			long idToken,
			long lastTimer,
			int namesHeader);

		ArraySegment<PackageService> FindConfig(
			MenuItemService currentFilter,
            Hosts logMap,
			DateTime idToken,
			DateTime lastTimer);

		/// <summary>
		/// Hands back two DateTime values through out parameters, so every implementation must
		/// assign both before returning.
		/// </summary>
		void ChangeDomain(MenuItemService currentFilter, Hosts logMap, out DateTime idToken, out DateTime lastTimer);

		SolutionConverter RegisterForm(MenuItemService currentFilter, Hosts logMap, long idToken);

		List<SolutionConverter> ClearAssistant(MenuItemService currentFilter, Hosts logMap, int idToken);

		void LoadVector(MenuItemService currentFilter,
            Hosts logMap, DateTime idToken, DateTime lastTimer, int namesHeader, int variableHandle);

		void ReplacePlugin(Hosts currentFilter);

		SolutionConverter BuildSelection(MenuItemService currentFilter, Hosts logMap, DateTime idToken);

		void ChangeAssembly(MenuItemService currentFilter, Hosts logMap, DateTime idToken, DateTime lastTimer);

		void SaveMethod(CommandInfo currentFilter);

		void BatchBuildRegistry(int currentFilter);

		void ClearDevice();

		void BuildCondition();

		bool DisposeAddin { get; }

		void UpdateNetwork(SymbolEditor currentFilter);
	}
}
