/*
 * Squad storage contract reached through ServerType.SquadStorage. It lists every ISquad, looks one
 * up by string, runs several int-keyed operations, returns the sessions and summaries for an int,
 * and accepts squads, sessions, summaries and summary entries. TestDeployment and FindConfig each
 * have an int-only overload and a longer one.
 */
using Seldevel.Persistence;

namespace CoreLib
{
    public interface LineSet
    {
        ISquad[] QuoteDirectory();
        void AllocateDirectory(int currentFilter);
        void PublishAssembly(ISquad currentFilter);
        ISquad BuildCondition(string currentFilter);
        ISquadSession[] DisposeAddin(int currentFilter);
        void ViewOutline(ISquadSession currentFilter);
        void TestDeployment(int currentFilter);
        void TestDeployment(string currentFilter, int logMap);
        void RebuildConfig(ISquadSummary currentFilter);
        void RegisterForm(ISquadSummaryEntry currentFilter);
        void ClearAssistant(int currentFilter);
        void FindConfig(int currentFilter);
        void FindConfig(int currentFilter, string logMap, int idToken);
        ISquadSummary[] ChangeDomain(int currentFilter);
    }
}
