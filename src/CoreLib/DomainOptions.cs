using Seldevel.Persistence;
using Seldevel.ViewModel;

namespace CoreLib
{
    /// <summary>
    /// Only some properties are meaningful, depending on the result of reading the domain. NewSquad
    /// and WorkspaceState apply when the domain was missing or corrupt. LegacyWorkspaceResult
    /// applies when the domain was read successfully or not read at all.
    /// </summary>
    public class DomainOptions
    {
        #region fields

        private ISquad newSquad;
        private WorkspaceState workspaceState;
        private GroupSite legacyWorkspaceResult;

        #endregion

        #region properties

        /// <summary>
        /// Valid only when the domain was completely missing, or invalid/corrupt
        /// </summary>
        public ISquad NewSquad
        { 
            get
            {
                return newSquad;
            }
            set
            {
                newSquad = value;
            }
        }

        /// <summary>
        /// Valid only when the domain was completely missing, or invalid/corrupt
        /// </summary>
        public WorkspaceState WorkspaceState
        {
            get
            {
                return workspaceState;
            }
            set
            {
                workspaceState = value;
            }
        }

        /// <summary>
        /// Valid when the domain was successfully read, or if the domain was not read.
        /// </summary>
        public GroupSite LegacyWorkspaceResult
        {
            get
            {
                return legacyWorkspaceResult;
            }
            set
            {
                legacyWorkspaceResult = value;
            }
        }
        #endregion

        public DomainOptions()
        {
        }

    }
}
