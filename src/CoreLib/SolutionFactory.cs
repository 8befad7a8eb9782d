/*
 * Alert configuration contract reached through ServerType.AlertConfigStorage. Six methods accept a
 * config or binding object, and five take a single string. FindConfig returns an
 * AlertConfigCollections, LoadVector accepts an AlertLogEntry with an int, and DisconnectImage
 * returns AlertLogEntry records.
 */
using Seldevel.Alerts;
using System.Collections.Generic;

namespace CoreLib
{
    public interface SolutionFactory
    {
        void QuoteDirectory(AlertComponentConfigBundle currentFilter);
        void AllocateDirectory(HostMaskAlertBinding currentFilter);
        void PublishAssembly(SessionHostAlertBinding currentFilter);
        void DisposeAddin(AlertConfig currentFilter);
        void BuildCondition(AlertConditionConfig currentFilter);
        void ViewOutline(AlertActionConfig currentFilter);
        void TestDeployment(string currentFilter);
        void RebuildConfig(string currentFilter);
        void ChangeDomain(string currentFilter);
        void RegisterForm(string currentFilter);
        void ClearAssistant(string currentFilter);
        Seldevel.Alerts.AlertConfigCollections FindConfig();
        void LoadVector(AlertLogEntry currentFilter, int logMap);
        IEnumerable<AlertLogEntry> DisconnectImage();
    }
}
