using Remoting;
using System.Collections.Generic;
using System.ComponentModel;

namespace Seldevel.Model
{
    /// <summary>
    /// Bindable summary of a route set. Every setter raises PropertyChanged only when the value
    /// actually changes, so assigning the same value twice raises no event.
    /// </summary>
    [ConstructClass(ConstructType.Class)]
    public class SummaryDetails : ISummaryDetails, INotifyPropertyChanged
    {
        /// <summary>
        /// The _is all targets
        /// </summary>
        private bool _isAllTargets;
        /// <summary>
        /// The _unique identifier
        /// </summary>
        private string _uniqueID;
        /// <summary>
        /// The _name
        /// </summary>
        private string _name;
        /// <summary>
        /// The _database identifier
        /// </summary>
        private int _dbID;
        /// <summary>
        /// The _configuration identifier
        /// </summary>
        private string _configurationID;
        /// <summary>
        /// The _hosts
        /// </summary>
        private List<ISummaryItem> _hosts;

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Initializes a new instance of the <see cref="SummaryDetails"/> class.
        /// </summary>
        public SummaryDetails()
        {
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is all targets.
        /// </summary>
        public bool IsAllTargets
        {
            get
            {
                return _isAllTargets;
            }

            set
            {
                if (_isAllTargets != value)
                {
                    _isAllTargets = value;
                    // Deletable is derived from this flag but gets no change notification of its
                    // own, so bound views must refresh it when IsAllTargets changes.
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsAllTargets)));
                }
            }
        }

        /// <summary>
        /// Gets or sets the unique identifier.
        /// </summary>
        public string UniqueID
        {
            get
            {
                return _uniqueID;
            }

            set
            {
                if (_uniqueID != value)
                {
                    _uniqueID = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(UniqueID)));
                }
            }
        }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        public string Name
        {
            get
            {
                return _name;
            }

            set
            {
                if (_name != value)
                {
                    _name = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Name)));
                }
            }
        }

        /// <summary>
        /// Gets or sets the database identifier.
        /// </summary>
        public int DbID
        {
            get
            {
                return _dbID;
            }

            set
            {
                if (_dbID != value)
                {
                    _dbID = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(DbID)));
                }
            }
        }

        /// <summary>
        /// Gets or sets the configuration identifier.
        /// </summary>
        public string ConfigurationID
        {
            get
            {
                return _configurationID;
            }

            set
            {
                if (_configurationID != value)
                {
                    _configurationID = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ConfigurationID)));
                }
            }
        }

        /// <summary>
        /// Gets or sets the hosts.
        /// </summary>
        public List<ISummaryItem> Hosts
        {
            get
            {
                return _hosts;
            }

            set
            {
                // This compares list references, not contents: replacing the list with an equal
                // copy still notifies, while changing the existing list in place raises nothing.
                if (_hosts != value)
                {
                    _hosts = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Hosts)));
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether [deletable].
        /// </summary>
        public bool Deletable
        {
            get
            {
                // A summary that covers all targets can never be deleted.
                return !IsAllTargets;
            }
        }


        /// <summary>
        /// Creates from summary.
        /// </summary>
        /// <param name="summary">The summary.</param>
        /// <returns>SummaryDetails.</returns>
        public static SummaryDetails FromSummary(ISummary summary)
        {
            // Object initializers run the setters, but no handler can be attached yet, so no
            // events fire. Hosts shares the source list rather than copying it.
            return new SummaryDetails
            {
                IsAllTargets = summary.IsAllTargets,
                UniqueID = summary.UniqueID,
                Name = summary.Name,
                DbID = summary.DbID,
                ConfigurationID = summary.ConfigurationID,
                Hosts = summary.Hosts
            };
        }
    }
}
