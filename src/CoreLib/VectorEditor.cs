using System;

namespace CoreLib
{
    /// <summary>
    /// A protocol activator which enables or disables a discovery protocol
    /// </summary>
    public class VectorEditor
    {
        /// <summary>
        /// The vector name
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// The vector description
        /// </summary>
        public string Description { get; private set; }

        /// <summary>
        /// A value indicating whether scan is enabled
        /// </summary>
        public bool IsEnabled
        {
            get => this.isEnabled;
            set
            {
                // Assigning the same value again raises no event, so listeners hear only real
                // transitions. Activators start enabled, so a fresh activator fires nothing until
                // it is first switched off.
                if (this.isEnabled != value)
                {
                    this.isEnabled = value;
                    // The event fires after the field is updated, so a handler reading IsEnabled
                    // sees the new state.
                    this.IsEnabledChanged?.Invoke(this);
                }
            }
        }

        /// <summary>
        /// An event handler wich should be invoked when the enabled property changes
        /// </summary>
        public event Action<VectorEditor> IsEnabledChanged;

        /// <summary>
        /// A value indicating whether scan is enabled
        /// </summary>
        private bool isEnabled = true;

        /// <summary>
        /// Initializes a new instance of the <see cref="VectorEditor"/> class.
        /// </summary>
        /// <param name="name">The vector name</param>
        /// <param name="description">The vector description</param>
        public VectorEditor(string name, string description)
        {
            // Name and description are fixed here and have no public setter, so they stay as given
            // for the instance's lifetime.
            this.Name = name;
            this.Description = description;
        }
    }
}
