using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Seldevel.Controller;
using Seldevel.Model;

namespace CoreLib
{
    /// <summary>
    /// Import of an older XML workspace: each target's trace file, named by WorkspaceDataFile in
    /// the folder basePath (the workspace's path without extension), is loaded as a new session.
    /// A target that fails is reported through the error event and the rest go on.
    /// </summary>
    public class RegistrySite : ToolboxOptions
    {
        public RegistrySite(string basePath, ConditionList workspace, IPingServer server, bool importToDB)
        {
            var targets = workspace.Targets.Where(t => !string.IsNullOrEmpty(t.WorkspaceDataFile)).ToList();
            Count = targets.Count;
            ImportTask = new Lazy<Task<GroupSite>>(async () =>
            {
                var result = new GroupSite();
                for (var i = 0; i < targets.Count; i++)
                {
                    CancelToken.Token.ThrowIfCancellationRequested();
                    var target = targets[i];
                    try
                    {
                        var fileBytes = File.ReadAllBytes(Path.Combine(basePath, target.WorkspaceDataFile));
                        var ph = server.CreateProgressInfo();
                        ph.ProgressChanged += f => ViewOutline(f);
                        CancelToken.Token.Register(ph.Cancel);
                        result.CollectorIDs[target.UniqueID] = await server.LoadPP2(fileBytes, ph.LoaderID, -1, importToDB, Path.GetFileNameWithoutExtension(target.WorkspaceDataFile), target.TargetName);
                    }
                    catch (Exception ex) when (!(ex is OperationCanceledException))
                    {
                        TestDeployment(ex.Message, ex);
                    }
                    ViewOutline(new ProgressChangedEventArgs { ProgressPercent = (i + 1f) / targets.Count * 100f });
                }
                return result;
            });
        }

        public Lazy<Task<GroupSite>> ImportTask { get; }
    }
}
