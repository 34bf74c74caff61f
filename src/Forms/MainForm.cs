/*
 * Main window that links a project model, shown in the diagram, machines and message views, and a
 * separately loaded local service model to one property grid. Both models reach the grid through
 * ShowInGrid: the project through ShowSelectedItem when its SelectedItem changes, and the local
 * service through ShowServiceItems, which adds a chooser combo when several items are selected.
 * Flags record which model filled the grid, because the grid's Default value menu works only on
 * local service items. Menu commands run through Execute, so their errors are shown to the user
 * instead of leaving the event handler.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using Neurotec.ClusterConfigurator.Controls;
using Neurotec.ClusterConfigurator.Model;

namespace Neurotec.ClusterConfigurator.Forms
{
	/// <summary>
	/// Main window: the cluster diagram, the machines, the advisor messages and a property grid for
	/// the selected item, with the project commands in the menu.
	/// </summary>
	public partial class MainForm : Form
	{
		private ModelView _modelView;
		private SimpleModelView _simpleModelView = new SimpleModelView();
		/// <summary>
		/// The unwrapped items last shown, kept so the grid can be rebuilt and so Default value
		/// knows its targets.
		/// </summary>
		private IEnumerable<ModelItem> _gridItems = new ModelItem[0];
		private bool _gridSimple;
		/// <summary>
		/// True while the grid shows local service items; it is the only case in which the grid
		/// menu opens.
		/// </summary>
		private bool _gridService;
		/// <summary>
		/// Parallel to itemComboBox.Items: combo index i names _serviceItems[i].
		/// </summary>
		private ModelItem[] _serviceItems = new ModelItem[0];
		/// <summary>
		/// Set while ShowInGrid assigns SelectedObjects, so the change event raised by that
		/// assignment is not taken for a replacement by the grid.
		/// </summary>
		private bool _wrapping;

		public MainForm()
		{
			InitializeComponent();
			// Mono's grid brings a menu of its own, which would hide gridMenu.
			propertyGrid.ContextMenu = null;
			foreach (TemplateProject template in TemplateProject.GetAvalableTemplates())
			{
				// The template is stored in the menu item's Tag, where NewFromTemplateClick reads
				// it back.
				newToolStripMenuItem.DropDownItems.Add(template.Name, template.Image, NewFromTemplateClick).Tag = template;
			}
			SetModelView(new ModelView());
			_simpleModelView.PropertyChanged += SimpleModelViewPropertyChanged;
			_simpleModelView.RefreshSelected += (sender, e) => BeginInvoke(new MethodInvoker(ShowServiceItems));
		}

		/// <summary>
		/// Hands the project to every view and to the grid.
		/// </summary>
		private void SetModelView(ModelView modelView)
		{
			if (_modelView != null)
			{
				// The old project is unhooked so its selection changes no longer redraw the grid.
				_modelView.PropertyChanged -= ModelViewPropertyChanged;
			}
			_modelView = modelView;
			_modelView.PropertyChanged += ModelViewPropertyChanged;
			clusterView.ModelView = modelView;
			machinesView.ModelView = modelView;
			messageView.ModelView = modelView;
			ShowSelectedItem();
		}

		private void ModelViewPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "SelectedItem")
			{
				// The model may raise the change off the UI thread.
				if (InvokeRequired)
				{
					BeginInvoke(new MethodInvoker(ShowSelectedItem));
				}
				else
				{
					ShowSelectedItem();
				}
			}
		}

		private void ShowSelectedItem()
		{
			_gridService = false;
			itemComboBox.Visible = false;
			// A null SelectedItem is filtered out in ShowInGrid, which leaves the grid empty.
			ShowInGrid(new ModelItem[] { _modelView.SelectedItem }, false);
		}

		private void ShowInGrid(IEnumerable<ModelItem> items, bool simple)
		{
			_gridItems = items;
			_gridSimple = simple;
			_wrapping = true;
			try
			{
				propertyGrid.SelectedObjects = items.Where(x => x != null).Select(x => PropertyGridAdapter.Instance.WrapModelItem(x, simple)).ToArray();
			}
			finally
			{
				_wrapping = false;
			}
		}

		/// <summary>
		/// Mono's grid puts the property owners in place of the wrappers it was given and refreshes
		/// from them (when a dialog opens, for instance); the wrappers are shown again.
		/// </summary>
		private void PropertyGridSelectedObjectsChanged(object sender, EventArgs e)
		{
			if (!_wrapping)
			{
				ShowInGrid(_gridItems, _gridSimple);
			}
		}

		private void MessageViewMessageActivated(object sender, EventArgs<AdvisorMessage> e)
		{
			AdvisorMessage message = e.Target;
			if (message.RelatedObjects.Length > 0)
			{
				// The first related object becomes the project selection; the matching row is then
				// searched from the root of the grid's current row tree.
				_modelView.SelectedItem = message.RelatedObjects[0];
				if (message.TargetProperty != null && propertyGrid.SelectedGridItem != null)
				{
					GridItem root = propertyGrid.SelectedGridItem;
					while (root.Parent != null)
					{
						root = root.Parent;
					}
					GridItem target = FindGridItem(root, message.TargetProperty);
					if (target != null)
					{
						propertyGrid.SelectedGridItem = target;
					}
				}
			}
		}

		/// <summary>
		/// Depth-first, parent before children; the first row whose label matches wins, or null if
		/// none does.
		/// </summary>
		private static GridItem FindGridItem(GridItem item, string label)
		{
			if (item.Label == label)
			{
				return item;
			}
			foreach (GridItem child in item.GridItems)
			{
				GridItem found = FindGridItem(child, label);
				if (found != null)
				{
					return found;
				}
			}
			return null;
		}

		/// <summary>
		/// Runs a command and shows its error, if any, to the user.
		/// </summary>
		private static void Execute(MethodInvoker command)
		{
			try
			{
				command();
			}
			catch (Exception ex)
			{
				Utilities.ShowError(ex);
			}
		}

		/// <summary>
		/// Any project command shows the project's selection in the grid again.
		/// </summary>
		private void ProjectMenuItemClicked(object sender, ToolStripItemClickedEventArgs e)
		{
			// Raised for items in the File and Accelerators menus, this moves the grid back from
			// local service items to the project selection.
			ShowSelectedItem();
		}

		private void NewEmptyClick(object sender, EventArgs e)
		{
			SetModelView(new ModelView());
		}

		private void NewFromTemplateClick(object sender, EventArgs e)
		{
			Execute(() => SetModelView(ModelView.Create(((TemplateProject)((ToolStripItem)sender).Tag).Template)));
		}

		private void OpenClick(object sender, EventArgs e)
		{
			if (openFileDialog.ShowDialog(this) == DialogResult.OK)
			{
				Execute(() => SetModelView(ModelView.Load(openFileDialog.FileName)));
			}
		}

		private void SaveClick(object sender, EventArgs e)
		{
			// A project that has never been saved has no file name, so Save acts as Save as.
			if (string.IsNullOrEmpty(_modelView.FileName))
			{
				SaveAsClick(sender, e);
			}
			else
			{
				Execute(_modelView.Save);
			}
		}

		private void SaveAsClick(object sender, EventArgs e)
		{
			if (saveFileDialog.ShowDialog(this) == DialogResult.OK)
			{
				Execute(() =>
				{
					// The name is assigned before Save, and it is kept even if Save throws.
					_modelView.FileName = saveFileDialog.FileName;
					_modelView.Save();
				});
			}
		}

		private void DeployClick(object sender, EventArgs e)
		{
			Execute(_modelView.DeployBinaries);
		}

		private void AddAcceleratorClick(object sender, EventArgs e)
		{
			Execute(() => _modelView.AddNewAccelerator());
		}

		private void AddFromApplianceClick(object sender, EventArgs e)
		{
			using (AcceleratorInfoDialog dialog = new AcceleratorInfoDialog())
			{
				if (dialog.ShowDialog(this) == DialogResult.OK)
				{
					Execute(() => LongActionDialog.ShowDialog(this, "Downloading configuration ...",
						new Func<string, string, string, Server>(_modelView.DownloadAcceleratorConfiguration), new UriBuilder("http://" + dialog.Address) { Port = dialog.Port }.Uri.Authority, dialog.UserName, dialog.Password));
				}
			}
		}

		/// <summary>
		/// Accelerators whose configuration was restored are read again from their appliances.
		/// </summary>
		private void BackupClick(object sender, EventArgs e)
		{
			using (AcceleratorBackupForm form = new AcceleratorBackupForm())
			{
				form.ModelAccelerators = _modelView.Machines.OfType<AcceleratorMachine>().ToArray();
				form.ShowDialog(this);
				// Each accelerator is downloaded under its own wait dialog, and because Execute
				// catches per call, one failure is shown and the loop goes on.
				foreach (AcceleratorMachine machine in form.EditedAccelerators)
				{
					Execute(() => LongActionDialog.ShowDialog(this, "Downloading configuration ...",
						new Action<AcceleratorMachine>(_modelView.DownloadAcceleratorConfiguration), machine));
				}
			}
		}

		#region local service

		private void SimpleModelViewPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "SelectedItems")
			{
				ShowServiceItems();
			}
			else if (e.PropertyName == "CanDefaultServerDb")
			{
				defaultDatabaseToolStripMenuItem.Enabled = _simpleModelView.CanDefaultServerDb;
			}
		}

		/// <summary>
		/// More than one item is shown one at a time, as chosen above the grid.
		/// </summary>
		private void ShowServiceItems()
		{
			// The shown item is taken from the old array before it is replaced, so a refresh keeps
			// the same item if it is still selected.
			ModelItem shown = itemComboBox.SelectedIndex >= 0 ? _serviceItems[itemComboBox.SelectedIndex] : null;
			_gridService = true;
			_serviceItems = (_simpleModelView.SelectedItems ?? new ModelItem[0]).ToArray();
			itemComboBox.Items.Clear();
			itemComboBox.Items.AddRange(_serviceItems.Select(x => x.GetType().Name).ToArray());
			// The combo lists items by type name and appears only when there is a choice to make.
			itemComboBox.Visible = _serviceItems.Length > 1;
			if (_serviceItems.Length > 1)
			{
				// IndexOf gives -1 for an item that has gone, so the first item is shown instead.
				// The combo was just cleared, so any index raises SelectedIndexChanged, which
				// fills the grid.
				itemComboBox.SelectedIndex = Math.Max(Array.IndexOf(_serviceItems, shown), 0);
			}
			else
			{
				// With zero or one item the grid is filled directly, in simple view unless
				// Advanced is checked.
				ShowInGrid(_serviceItems, !serviceAdvancedToolStripMenuItem.Checked);
			}
		}

		private void ItemComboBoxSelectedIndexChanged(object sender, EventArgs e)
		{
			if (itemComboBox.SelectedIndex >= 0)
			{
				ShowInGrid(new ModelItem[] { _serviceItems[itemComboBox.SelectedIndex] }, !serviceAdvancedToolStripMenuItem.Checked);
			}
		}

		private void ServiceAdvancedClick(object sender, EventArgs e)
		{
			ShowServiceItems();
		}

		private void LoadClusterServerClick(object sender, EventArgs e)
		{
			Execute(() => _simpleModelView.Load(ModelItemType.ClusterServer));
		}

		private void LoadClusterNodeClick(object sender, EventArgs e)
		{
			Execute(() => _simpleModelView.Load(ModelItemType.ClusterNode));
		}

		private void LoadServerClick(object sender, EventArgs e)
		{
			Execute(() => _simpleModelView.Load(ModelItemType.Server));
		}

		private void ServiceSaveClick(object sender, EventArgs e)
		{
			Execute(_simpleModelView.Save);
		}

		private void ServiceRunClick(object sender, EventArgs e)
		{
			Execute(_simpleModelView.Run);
		}

		private void ServiceDefaultClick(object sender, EventArgs e)
		{
			Execute(_simpleModelView.Default);
		}

		private void DefaultSQLiteClick(object sender, EventArgs e)
		{
			Execute(() => _simpleModelView.DefaultServerDb(ServerSqlDriver.SQLite));
		}

		private void DefaultODBCClick(object sender, EventArgs e)
		{
			Execute(() => _simpleModelView.DefaultServerDb(ServerSqlDriver.ODBC));
		}

		/// <summary>
		/// The grid's menu serves the local service only.
		/// </summary>
		private void GridMenuOpening(object sender, CancelEventArgs e)
		{
			// The menu is cancelled on category rows and when nothing is selected, because
			// DefaultValueClick needs a property label.
			e.Cancel = !_gridService || propertyGrid.SelectedGridItem == null || propertyGrid.SelectedGridItem.GridItemType != GridItemType.Property;
		}

		/// <summary>
		/// The row stands for the property of the item the grid shows.
		/// </summary>
		private void DefaultValueClick(object sender, EventArgs e)
		{
			// The label is read before Execute runs, while the row is still selected.
			string label = propertyGrid.SelectedGridItem.Label;
			Execute(() =>
			{
				foreach (ModelItem item in _gridItems.ToArray())
				{
					// With the combo in use, _gridItems holds only the item it shows, so only that
					// item is reset.
					_simpleModelView.DefaultProperty(item, label);
				}
			});
		}

		#endregion

		private void ExitClick(object sender, EventArgs e)
		{
			Close();
		}
	}
}
