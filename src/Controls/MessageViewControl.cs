/*
 * Lists the current model's advisor messages in two tabs, errors and warnings, each numbered from
 * 1 within its own type. Every change to the message collection rebuilds both lists from a
 * snapshot on the UI thread. The rebuild keeps the row the user had selected on the visible tab
 * and refreshes the counts in the tab titles. Double-clicking a row raises OnMessageActivated with
 * that row's message, so a host form can respond to it.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Collections.Specialized;
using System.Linq;
using System.Collections.Generic;
using System.Drawing;
using Neurotec.ClusterConfigurator.Model;
using System.Globalization;

namespace Neurotec.ClusterConfigurator.Controls
{
    public partial class MessageViewControl : UserControl
    {
        private ModelView _modelView;

        public MessageViewControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Colours shown in the designer; GetTextColor and GetBackColor return them for warning and
        /// error messages.
        /// </summary>
        [Category("Appearance")]
        [DefaultValue(typeof(Color), "Black")]
        public Color WarningTextColor { get; set; }

        [DefaultValue(typeof(Color), "White")]
        [Category("Appearance")]
        public Color WarningBackColor { get; set; }

        [DefaultValue(typeof(Color), "DarkRed")]
        [Category("Appearance")]
        public Color ErrorTextColor { get; set; }

        [Category("Appearance")]
        [DefaultValue(typeof(Color), "White")]
        public Color ErrorBackColor { get; set; }

        [Browsable(false)]
        public ModelView ModelView
        {
            get { return _modelView; }
            set
            {
                // Assigning the current instance again does nothing, so the collection handler is
                // not subscribed twice.
                if (_modelView != value)
                {
                    OnModelViewChanging(_modelView, value);
                }
            }
        }

        /// <summary>
        /// Unsubscribes from the old model and empties both lists first, so the old model's
        /// messages never appear beside the new one's. The new model's messages are listed at once.
        /// With a null model the lists stay empty and the titles show zero counts.
        /// </summary>
        private void OnModelViewChanging(ModelView current, ModelView newModelView)
        {
            if (current != null)
            {
                current.Messages.CollectionChanged -= MessagesCollectionChanged;
                Clear();
                UpdateTitle();
            }

            _modelView = newModelView;
            if (newModelView != null)
            {
                newModelView.Messages.CollectionChanged += MessagesCollectionChanged;
                ListMessages();
            }
        }

        /// <summary>
        /// Raised when a listed message is double-clicked, with that message as Target.
        /// </summary>
        public event EventHandler<EventArgs<AdvisorMessage>> OnMessageActivated;

        /// <summary>
        /// Rebuilds both lists from a snapshot of the model's messages while keeping the user's
        /// selection. The selection is read from the list on the visible tab, index 0 being errors
        /// and 1 warnings as the tabs are added. It is matched back afterwards by the message
        /// object itself, because every ListViewItem is created anew.
        /// </summary>
        private void ListMessages()
        {
            ListViewItem selectedItem = null;
            if (tabControl.SelectedIndex == 0)
            {
                selectedItem = lvErrors.SelectedItems.Cast<ListViewItem>().FirstOrDefault();
            }
            else if (tabControl.SelectedIndex == 1)
            {
                selectedItem = lvWarnings.SelectedItems.Cast<ListViewItem>().FirstOrDefault();
            }
            AdvisorMessage selected = null;
            if (selectedItem != null)
            {
                selected = selectedItem.Tag as AdvisorMessage;
            }
            Clear();
            if (_modelView != null)
            {
                AdvisorMessage[] messages = _modelView.Messages.ToArray();
                // Numbers restart at 1 within each type: for warning A, error B and warning C, the
                // errors list shows 1 B and the warnings list shows 1 A and 2 C.
                ListViewItem[] errors = messages.Where(x => x.Type == MessageType.Error)
                    .Select((x, i) => new ListViewItem(new string[] { (i + 1).ToString(CultureInfo.InvariantCulture), x.Message }) { Tag = x }).ToArray();
                ListViewItem[] warnings = messages.Where(x => x.Type == MessageType.Warning)
                    .Select((x, i) => new ListViewItem(new string[] { (i + 1).ToString(CultureInfo.InvariantCulture), x.Message }) { Tag = x }).ToArray();
                ListViewItem[] logs = messages.Where(x => x.Type == MessageType.Log)
                    .Select(x => new ListViewItem(x.Message) { Tag = x }).ToArray();

                lvErrors.Items.AddRange(errors);
                lvWarnings.Items.AddRange(warnings);

                if (selected != null)
                {
                    selectedItem = null;
                    switch (selected.Type)
                    {
                        case MessageType.Warning:
                            selectedItem = warnings.FirstOrDefault(x => x.Tag == selected);
                            break;
                        case MessageType.Error:
                            selectedItem = errors.FirstOrDefault(x => x.Tag == selected);
                            break;
                        case MessageType.Log:
                            selectedItem = logs.FirstOrDefault(x => x.Tag == selected);
                            break;
                        default:
                            break;
                    }
                    // The selected message may no longer be in the model, in which case no row is
                    // selected.
                    if (selectedItem != null)
                    {
                        selectedItem.Selected = true;
                    }
                }
            }
            // Runs even with no model, so the titles show zero counts after Clear.
            UpdateTitle();
        }

        private void Clear()
        {
            lvErrors.Items.Clear();
            lvWarnings.Items.Clear();
            lvErrors.Items.Clear();
        }

        /// <summary>
        /// The collection may change off the UI thread, so the rebuild is queued there with
        /// BeginInvoke. After an addition, the tab control switches to the index equal to the
        /// numeric Type of the first added message.
        /// </summary>
        private void MessagesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            BeginInvoke((Action)(() =>
            {
                ListMessages();
                if (e.Action == NotifyCollectionChangedAction.Add)
                {
                    AdvisorMessage item = e.NewItems.Cast<AdvisorMessage>().First();
                    tabControl.SelectedIndex = (int)item.Type;
                }
            }));
        }

        /// <summary>
        /// Shows the counts in the tab headers, for example "(3) Warnings" when three warnings are
        /// listed.
        /// </summary>
        private void UpdateTitle()
        {
            tabWarnings.Text = string.Format("({0}) Warnings", lvWarnings.Items.Count);
            tabErrors.Text = string.Format("({0}) Errors", lvErrors.Items.Count);
        }

        /// <summary>
        /// Keeps the number column at 25 pixels and stretches the message column with the tab
        /// control; at the designer width of 394, the message column becomes 349.
        /// </summary>
        private void TabControlSizeChanged(object sender, EventArgs e)
        {
            lvWarnings.Columns[0].Width = 25;
            lvWarnings.Columns[1].Width = tabControl.Width - 45;

            lvErrors.Columns[0].Width = 25;
            lvErrors.Columns[1].Width = tabControl.Width - 45;
        }

        /// <summary>
        /// Warning and error types get the configured colours; any other type falls back to a white
        /// background here and to black text in GetTextColor.
        /// </summary>
        private Color GetBackColor(MessageType type)
        {
            switch (type)
            {
                case MessageType.Warning:
                    return WarningBackColor;
                case MessageType.Error:
                    return ErrorBackColor;
                default:
                    break;
            }
            return Color.White;
        }

        private Color GetTextColor(MessageType type)
        {
            switch (type)
            {
                case MessageType.Warning:
                    return WarningTextColor;
                case MessageType.Error:
                    return ErrorTextColor;
                default:
                    break;
            }
            return Color.Black;
        }

        private void LvWarningsDoubleClick(object sender, EventArgs e)
        {
            // The handler is copied to a local first, so a subscriber leaving between the null
            // check and the call cannot cause a call on null; the event carries the message of the
            // first selected row.
            EventHandler<EventArgs<AdvisorMessage>> ev = OnMessageActivated;
            if (ev != null)
            {
                AdvisorMessage target = lvWarnings.SelectedItems.Cast<ListViewItem>().First().Tag as AdvisorMessage;
                ev(this, new EventArgs<AdvisorMessage>(target));
            }
        }

        private void LvErrorsDoubleClick(object sender, EventArgs e)
        {
            // Works like the warnings handler but reads the selected row of the errors list.
            EventHandler<EventArgs<AdvisorMessage>> ev = OnMessageActivated;
            if (ev != null)
            {
                AdvisorMessage target = lvErrors.SelectedItems.Cast<ListViewItem>().First().Tag as AdvisorMessage;
                ev(this, new EventArgs<AdvisorMessage>(target));
            }
        }
    }
}
