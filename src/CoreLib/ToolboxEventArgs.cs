/*
 * Abstract base that holds the display and general settings, a ControlFactory created per
 * instance, a ping server and two column definition sets. Subclasses fill in the abstract members
 * and set the column definitions through the protected setters. They report errors through
 * RebuildConfig, which raises TestDeployment with the exception. Live scrolling is switched on in
 * the constructor, and the private setter means only this class can change it. Dispose does
 * nothing here and is left for subclasses to override.
 */
using System;
using MetaUI;
using Seldevel;
using Seldevel.Controller;
using Seldevel.Settings;

namespace CoreLib
{
    public abstract class ToolboxEventArgs : IDisposable
    {
        /// <summary>
        /// Public field that is also returned by the DisplaySettings property, so both give the
        /// same object.
        /// </summary>
        public DisplaySettings hl;
        private GeneralSettings generalSettings;
        private bool isLiveScrolling;

        public readonly ControlFactory ho;
        protected IPingServer hp;
        private TreeNodeConverter colDefs;
        private TreeNodeConverter defaultColDefs;

        public abstract string QuoteDirectory();

        public abstract void AllocateDirectory(string value);

        public abstract TimeSpan PublishAssembly();

        public abstract void DisposeAddin(TimeSpan value);

        public abstract MenuInfo TgvmCollection { get; protected set; }

        /// <summary>
        /// The ControlFactory is made here, once per instance, and the readonly field keeps it from
        /// being replaced later.
        /// </summary>
        public ToolboxEventArgs(IPingServer pingServer, DisplaySettings displaySettings,
            GeneralSettings settings)
        {
            hp = pingServer;
            ho = new ControlFactory();
            IsLiveScrolling = true;
            hl = displaySettings;
            GeneralSettings = settings;
        }

        /// <summary>
        /// The graph time options (focus range and interaction mode) every graph of this holder
        /// shares.
        /// </summary>
        public ControlFactory graphOptions
        {
            get { return ho; }
        }

        public DisplaySettings DisplaySettings
        {
            get { return hl; }
        }

        public GeneralSettings GeneralSettings
        {
            get { return generalSettings; }
            set { generalSettings = value; }
        }

        public bool IsLiveScrolling
        {
            get { return isLiveScrolling; }
            private set { isLiveScrolling = value; }
        }

        public event NetworkList TestDeployment;

        public TreeNodeConverter ColDefs
        {
            get { return colDefs; }
            protected set { colDefs = value; }
        }

        public TreeNodeConverter DefaultColDefs
        {
            get { return defaultColDefs; }
            protected set { defaultColDefs = value; }
        }

        /// <summary>
        /// Does nothing when no handler is attached, so an error passed here with no subscriber is
        /// dropped silently.
        /// </summary>
        protected void RebuildConfig(Exception exception)
        {
            if (TestDeployment != null)
                TestDeployment(exception);
        }

        /// <summary>
        /// Virtual so subclasses can release what they hold; the base holds nothing that needs
        /// releasing.
        /// </summary>
        public virtual void Dispose()
        {
        }
    }
}
