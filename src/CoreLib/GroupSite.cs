using System.Collections.Generic;

namespace CoreLib
{
    /// <summary>
    /// What the import of an older XML workspace brought in: the new collector ID of each target,
    /// by the target's UniqueID in the workspace.
    /// </summary>
    public class GroupSite
    {
        public Dictionary<string, string> CollectorIDs { get; } = new Dictionary<string, string>();
    }
}
