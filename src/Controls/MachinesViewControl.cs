/*
 * Shows one MachineControl for each machine of the assigned ModelView, laid out left to right and
 * wrapped into rows inside a scrolling panel. A change of the model, of its machine collection, of
 * this control's size or of an item's size rebuilds every item from scratch through UpdateViews.
 * The rebuild keeps each machine's saved view state. Rebuilds run on the UI thread, and a flag
 * stops a rebuild from starting while one is already in progress.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Neurotec.ClusterConfigurator.Model;

namespace Neurotec.ClusterConfigurator.Controls
{
    public partial class MachinesViewControl : UserControl
    {

        /// <summary>
        /// Gap in pixels between neighbouring items, both across a row and between rows.
        /// </summary>
        private const int Spacing = 5;

        private ModelView _modelView;
        private Point _machinesAutoscroll;
        /// <summary>
        /// Set only while UpdateViews runs, so events raised while controls are rebuilt and added,
        /// such as item size changes, return early instead of nesting another rebuild.
        /// </summary>
        private volatile bool _isUpdating;

        /// <summary>
        /// Controls built by the last rebuild, in machine order; RefreshMachinePanel places them
        /// from this list.
        /// </summary>
        private readonly List<ControlBase> _items = new List<ControlBase>();

        public MachinesViewControl()
        {
            InitializeComponent();
        }

        public ModelView ModelView
        {
            get { return _modelView; }
            // This goes through OnModelChanging without an equality check, so assigning the same
            // instance again rewires its handlers and rebuilds the view.
            set { OnModelChanging(_modelView, value); }
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Queued with BeginInvoke rather than called directly, so the rebuild runs later on
            // the UI thread even when the collection is changed from another thread.
            BeginInvoke((MethodInvoker)UpdateViews);
        }

        private void ModelViewPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        private void OnItemSizeChanged(object sender, EventArgs e)
        {
            UpdateViews();
        }

        private void PanelMachinesSizeChanged(object sender, EventArgs e)
        {

        }

        private void PanelDatabaseSizeChanged(object sender, EventArgs e)
        {

        }


        private void MachinesViewControlSizeChanged(object sender, EventArgs e)
        {
            UpdateViews();
        }

        /// <summary>
        /// Moves the event subscriptions from the old model to the new one so that only the current
        /// model triggers rebuilds; with a null new value the rebuild leaves the panel empty.
        /// </summary>
        private void OnModelChanging(ModelView oldValue, ModelView newValue)
        {
            if (oldValue != null)
            {
                oldValue.PropertyChanged -= ModelViewPropertyChanged;
                oldValue.Machines.CollectionChanged -= OnCollectionChanged;
            }
            _modelView = newValue;
            if (newValue != null)
            {
                newValue.PropertyChanged += ModelViewPropertyChanged;
                newValue.Machines.CollectionChanged += OnCollectionChanged;
            }
            UpdateViews();
        }

        private void UpdateViews()
        {
            if (InvokeRequired)
            {
                BeginInvoke((MethodInvoker)UpdateViews);
                return;
            }
            if (_isUpdating) return;
            try
            {
                _isUpdating = true;
                // Captures each existing control's state, keyed by its machine, before the
                // controls are disposed, so the new control for the same machine instance can be
                // restored; ToDictionary needs the machines on the panel to be distinct.
                Dictionary<Machine, object> states = panelMachines.Controls.OfType<MachineControl>()
                    .ToDictionary(k => k.Target, e => e.SaveState());
                _machinesAutoscroll = panelMachines.AutoScrollPosition;
                ClearControls();
                _items.Clear();

                if (_modelView != null)
                {
                    Machine[] machines = _modelView.Machines.ToArray();
                    foreach (Machine machine in machines)
                    {
                        MachineControl control = new MachineControl() { ModelView = _modelView, Target = machine };
                        if (states.ContainsKey(machine))
                        {
                            control.LoadState(states[machine]);
                        }
                        _items.Add(control);
                        // Subscribed after LoadState, so a size change caused by restoring state
                        // does not reach this handler.
                        control.SizeChanged += OnItemSizeChanged;
                    }
                    RefreshMachinePanel();
                }
            }
            finally
            {
                _isUpdating = false;
            }
        }

        /// <summary>
        /// Flows the items like text: each goes to the right of the previous one and starts a new
        /// row below the lowest bottom so far when it would pass the panel's right edge. With a 300
        /// pixel panel and 140 pixel items, the lefts are 0 and 145; the third item would end at
        /// 430, so it starts a row at that bottom plus 5. A row's first item never wraps, so an
        /// item wider than the panel sits alone on its row.
        /// </summary>
        private void RefreshMachinePanel()
        {
            int top = 0;
            int bottom = 0;
            int left = 0;
            foreach (MachineControl ctrl in _items.OfType<MachineControl>().ToArray())
            {
                if ((left != 0) && ((left + ctrl.Width) > panelMachines.Width))
                {
                    top = bottom + Spacing;
                    left = 0;
                }
                ctrl.Top = top;
                ctrl.Left = left;
                left = ctrl.Right + Spacing;
                bottom = Math.Max(bottom, ctrl.Bottom);
                panelMachines.Controls.Add(ctrl);
            }
        }

        /// <summary>
        /// Detaches and disposes only the ControlBase children, removing the handler first so the
        /// disposed controls keep no delegate pointing back to this view.
        /// </summary>
        private void ClearControls()
        {
            ControlBase[] referenceControls = panelMachines.Controls.OfType<ControlBase>().ToArray();
            panelMachines.Controls.Clear();
            foreach (ControlBase ctrl in referenceControls)
            {
                ctrl.SizeChanged -= OnItemSizeChanged;
                ctrl.Dispose();
            }
        }
    }
}
