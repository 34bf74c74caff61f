/*
 * Shows all secondary servers of one primary server as a panel of small, fixed ServerControl
 * children. RefreshInfo rebuilds those children each time Info is assigned. A dragged secondary
 * server can be dropped here to move it under this group's primary server through Tactic. Both
 * expansion and expanded size are saved and restored.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Neurotec.ClusterConfigurator.InfoObjects;
using Neurotec.ClusterConfigurator.Manipulation;

namespace Neurotec.ClusterConfigurator.Controls
{
    public partial class MultipleServerControl : ControlBase
    {
        /// <summary>
        /// Starts as an empty collection, so members that only enumerate it work before Info is
        /// set.
        /// </summary>
        private SecondaryServerInfoCollection _infoList = new SecondaryServerInfoCollection();

        public MultipleServerControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The marker is forwarded to each child server control, because this control has no marker
        /// of its own.
        /// </summary>
        public override void ShowMarker(bool marker, Info markerObject)
        {
            foreach (Control c in this.flpServers.Controls)
            {
                ServerControl w = c as ServerControl;
                w.ShowMarker(marker, markerObject);
            }
        }

        private class State
        {
            /// <summary>
            /// Stored as well as the expanded flag, so a user-resized group keeps its size when
            /// restored.
            /// </summary>
            public Size ExpandedSize;

            public bool IsExpanded;

            public State(bool isExpanded, Size expandedSize)
            {
                this.IsExpanded = isExpanded;
                this.ExpandedSize = expandedSize;
            }
        }

        public override object SaveState()
        {
            State state = new State(this.IsExpanded, this.ExpandedSize);
            return state;
        }

        public override void LoadState(object state)
        {
            if (state is State)
            {
                State s = state as State;
                this.ExpandedSize = s.ExpandedSize;
                this.IsExpanded = s.IsExpanded;
            }
            else
            {
                base.LoadState(state);
            }
        }

        #region Properties

        public SecondaryServerInfoCollection Info
        {
            get { return this._infoList; }
            set { this._infoList = value; this.RefreshInfo(); }
        }

        #endregion

        #region Methods

        public override bool ContainsInfo(Info info)
        {
            // True only for a SecondaryServerInfo that is a member of this group. Any other kind
            // of Info gives false.
            return info is SecondaryServerInfo && this._infoList.Contains(info as SecondaryServerInfo);
        }

        public static MultipleServerControl Create(SecondaryServerInfoCollection servers)
        {
            MultipleServerControl serverGroup = new MultipleServerControl();
            serverGroup.Info = servers;
            serverGroup.LoadState(servers.Tag);
            return serverGroup;
        }

        public override void RefreshInfo()
        {
            base.RefreshInfo();
            this.ShowInfoText = true;
            this.InfoText = string.Format("{0}", this._infoList.Count);
            // Disposing a WinForms control removes it from its parent's collection, so this loop
            // shrinks the panel to empty and frees the old child controls.
            while (this.flpServers.Controls.Count > 0)
            {
                this.flpServers.Controls[0].Dispose();
            }
            this.flpServers.Controls.Clear();
            foreach (SecondaryServerInfo info in this._infoList)
            {
                // Each child is collapsed, fixed in size and not resizable with the mouse, so the
                // panel shows a uniform row of icons.
                ServerControl server = ServerControl.Create(info);
                server.IsExpanded = false;
                server.IsExpandable = false;
                server.MouseResizeEnabled = false;
                this.flpServers.Controls.Add(server);
            }
        }

        private void MultipleServerControl_SizeChanged(object sender, EventArgs e)
        {
            this.flpServers.Left = this.Margin.Left;
            // Placed one pixel below the collapsed header. With a Width of 70 and a horizontal
            // margin of 6, starting at a Left of 3, the panel is 70 - 3 - 6 = 61 pixels wide.
            this.flpServers.Top = this._collapsedSize.Height + 1;
            this.flpServers.Width = this.Width - this.flpServers.Left - this.Margin.Horizontal;
            this.flpServers.Height = this.Height - this.flpServers.Top - this.Margin.Vertical;
        }

        protected override void OnGotFocus()
        {
            // Reports this control as selected, with no model object behind it.
            ItemsSelectionController.Instance.SetControl(null, null, null, this, false);
        }

        private void MultipleServerControl_DragDrop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(typeof(SecondaryServerInfo)))
            {
                SecondaryServerInfo info = (SecondaryServerInfo)e.Data.GetData(typeof(SecondaryServerInfo));
                // The group's cluster is found through its first server.
                ClusterInfo currentCluster = ConfigurationInfo.Instance.Clusters.GetClusterBySecondaryServer(this._infoList[0]);
                // Dropping a server that already belongs to this primary server does nothing.
                if (info.PrimaryServer != currentCluster.PrimaryServer)
                {
                    Tactic.MoveServerToServer(ConfigurationInfo.Instance, info, currentCluster.PrimaryServer);
                }
            }
        }

        private void MultipleServerControl_DragEnter(object sender, DragEventArgs e)
        {
            e.Effect = DragDropEffects.None;
            if (e.Data.GetDataPresent(typeof(SecondaryServerInfo)))
            {
                SecondaryServerInfo info = (SecondaryServerInfo)e.Data.GetData(typeof(SecondaryServerInfo));
                // XOR rejects mixing accelerator and non-accelerator servers: a drop is refused if
                // exactly one of the two comes from an accelerator.
                if (info == null || (this._infoList[0].IsFromAccelerator ^ info.IsFromAccelerator))
                {
                    return;
                }
                if (!this._infoList.Contains(info))
                {
                    e.Effect = DragDropEffects.Link;
                }
            }
        }

        public override string GetHelpDescription()
        {
            return "Multiple secondary server control contains all secondary servers linked to the same primary server.";
        }

        #endregion
    }
}
