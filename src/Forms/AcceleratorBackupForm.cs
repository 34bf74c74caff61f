/*
 * Shows a checklist of accelerator servers and backs them up to, or restores them from, local
 * files over HTTP. Rows come from ModelAccelerators on load or from the Add dialog, and each row's
 * Tag holds a Config. Backup and Restore pack the target directory and the chosen work into a
 * two-item array for the BackgroundWorker. DoWork picks the mode from that payload's type, reports
 * each step as text, and checks for cancellation between steps. Restores that succeed on rows
 * linked to a model machine are collected for EditedAccelerators.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Drawing;
using System.Windows.Forms;
using Neurotec.ClusterConfigurator.Model;
using System.ComponentModel;
using System.Threading;
using System.Collections.Generic;

namespace Neurotec.ClusterConfigurator.Forms
{
	public class AcceleratorBackupForm : Form
	{
		private AcceleratorMachine[] _modelAccelerators;
		/// <summary>
		/// Filled from the worker thread during a restore; a machine can appear more than once,
		/// which the EditedAccelerators getter removes with Distinct.
		/// </summary>
		private List<AcceleratorMachine> _editedAccelerators = new List<AcceleratorMachine>();
		/// <summary>
		/// Static, so the directory chosen in one form instance is shown again by later instances
		/// in the same process; it is written back on closing.
		/// </summary>
		private static string _workingDir = Utilities.GetCurrentApplicationLocation();

		private IContainer components;
		private Label lblBackupDirectory;
		private TextBox tbDirectory;
		private Button btnBrowse;
		private Label label1;
		private Button btnBackup;
		private Button btnRestore;
		private Button btnClose;
		private FolderBrowserDialog folderBrowserDialog;
		private Button btnAdd;
		private Button btnEdit;
		private Button btnSelectAll;
		private Label lblProgress;
		private ProgressBar pbProgress;
		private TableLayoutPanel tableLayoutPanel1;
		private Panel panel1;
		private ListView listView;
		private ColumnHeader columnAddress;
		private ColumnHeader columnPort;
		private ColumnHeader columnBackupDb;
		private BackgroundWorker backgroundWorker;
		private OpenFileDialog openFileDialog;

		public AcceleratorBackupForm()
		{
			InitializeComponent();
		}

		public AcceleratorMachine[] ModelAccelerators
		{
			get { return _modelAccelerators; }
			set { _modelAccelerators = value; }
		}

		public AcceleratorMachine[] EditedAccelerators
		{
			get { return _editedAccelerators.Distinct().ToArray(); }
		}

		/// <summary>
		/// Each model machine becomes a checked row with database backup on. The port comes from
		/// parsing the deployment address as an http URI, so "host:8080" gives 8080 and a bare
		/// "host" gives 80.
		/// </summary>
		private void AcceleratorBackupFormLoad(object sender, EventArgs e)
		{
			tbDirectory.Text = _workingDir;

			if (ModelAccelerators != null)
			{
				foreach (AcceleratorMachine accelerator in ModelAccelerators)
				{
					Config config = new Config(accelerator.DeploymentAddress, new Uri("http://" + accelerator.DeploymentAddress).Port, true, accelerator.UserName, accelerator.Password) { Machine = accelerator };
					ListViewItem item;
					listView.Items.Add(item = new ListViewItem(new string[] { config.Address, config.Port.ToString(), config.IncludeDb.ToString() }) { Tag = config });
					item.Checked = true;
				}
			}
		}

		/// <summary>
		/// Only requests cancellation and does not hold the form open. The worker notices at its
		/// next CancellationPending check, so an upload or download already running is not
		/// interrupted.
		/// </summary>
		private void AcceleratorBackupFormFormClosing(object sender, FormClosingEventArgs e)
		{
			_workingDir = tbDirectory.Text;
			if (backgroundWorker.IsBusy)
			{
				backgroundWorker.CancelAsync();
				lblProgress.Text = "Canceling current operation. Please wait ...";
				if(!Text.Contains("Canceling"))
				{
					Text = this.Text + ": Canceling. Please wait ...";
				}

				Application.DoEvents();
			}
		}

		private void BtnBrowseClick(object sender, EventArgs e)
		{
			try
			{
				folderBrowserDialog.SelectedPath = tbDirectory.Text;
				if (folderBrowserDialog.ShowDialog() == DialogResult.OK)
				{
					tbDirectory.Text = folderBrowserDialog.SelectedPath;
				}
			}
			catch (Exception ex)
			{
				Utilities.ShowError(ex);
			}
		}

		private void BtnAddClick(object sender, EventArgs e)
		{
			using (AcceleratorInfoDialog dialog = new AcceleratorInfoDialog())
			{
				if (dialog.ShowDialog(this) == DialogResult.OK)
				{
					Config config = new Config(dialog.Address, dialog.Port, dialog.IncludeDb, dialog.UserName, dialog.Password);
					ListViewItem item;
					listView.Items.Add(item = new ListViewItem(new string[] { dialog.Address, dialog.Port.ToString(), dialog.IncludeDb.ToString() }) { Tag = config });
					item.Selected = true;
					item.Checked = true;
				}
			}
		}

		/// <summary>
		/// Edits only the first selected row. Changing the address unlinks the model machine, so a
		/// later restore to the new address is not reported in EditedAccelerators.
		/// </summary>
		private void BtnEditClick(object sender, EventArgs e)
		{
			ListViewItem selectedItem = listView.SelectedItems.Cast<ListViewItem>().FirstOrDefault();
			if (selectedItem != null)
			{
				Config config = selectedItem.Tag as Config;
				using (AcceleratorInfoDialog dialog = new AcceleratorInfoDialog())
				{
					dialog.Address = config.Address;
					dialog.Port = config.Port;
					dialog.IncludeDb = config.IncludeDb;
					dialog.UserName = config.UserName;
					dialog.Password = config.Password;
					if (dialog.ShowDialog(this) == DialogResult.OK)
					{
						if (config.Machine != null && config.Address != dialog.Address)
						{
							config.Machine = null;
						}
						config.Address = dialog.Address;
						config.Port = dialog.Port;
						config.IncludeDb = dialog.IncludeDb;
						config.UserName = dialog.UserName;
						config.Password = dialog.Password;
						selectedItem.Text = config.Address;
						selectedItem.SubItems[1].Text = config.Port.ToString();
						selectedItem.SubItems[2].Text = config.IncludeDb.ToString();
					}
				}
			}
		}

		private void BtnSelectAllClick(object sender, EventArgs e)
		{
			foreach (ListViewItem item in listView.Items)
			{
				item.Checked = true;
			}
		}

		/// <summary>
		/// The button is disabled at once to block a second click; with nothing checked it is
		/// simply re-enabled, otherwise RunWorkerCompleted re-enables it through EnableControls.
		/// </summary>
		private void BtnBackupClick(object sender, EventArgs e)
		{
			btnBackup.Enabled = false;
			var checkedItems = listView.CheckedItems.Cast<ListViewItem>().Select(x => x.Tag as Config).ToArray();
			if (checkedItems.Length > 0)
			{
				backgroundWorker.RunWorkerAsync(new object[] { tbDirectory.Text, checkedItems });
				EnableControls(false);
			}
			else
			{
				btnBackup.Enabled = true;
			}
		}

		/// <summary>
		/// Asks, for each checked row, for a configuration file and, if the row includes the
		/// database, a database file. A cancelled dialog leaves that slot null, and a row with
		/// neither file is dropped; if every row is dropped, the worker is not started.
		/// </summary>
		private void BtnRestoreClick(object sender, EventArgs e)
		{
			btnRestore.Enabled = false;
			var checkedItems = listView.CheckedItems.Cast<ListViewItem>().Select(x => x.Tag as Config).ToArray();
			if (checkedItems.Length > 0)
			{
				// Seeds the dialog with the backup directory; later prompts then start from
				// whatever file was picked last.
				openFileDialog.FileName = tbDirectory.Text;
				Dictionary<Config, string[]> restoreFiles = new Dictionary<Config, string[]>();
				foreach (var item in checkedItems)
				{
					var files = new string[2];
					openFileDialog.Title = string.Format("Select config for server {0}", item.Address);
					if (openFileDialog.ShowDialog() == DialogResult.OK)
					{
						files[0] = openFileDialog.FileName;
					}

					if (item.IncludeDb)
					{
						openFileDialog.Title = string.Format("Select database for server {0}", item.Address);
						if (openFileDialog.ShowDialog() == DialogResult.OK)
						{
							files[1] = openFileDialog.FileName;
						}
					}

					if (!string.IsNullOrEmpty(files[0]) || !string.IsNullOrEmpty(files[1]))
					{
						restoreFiles.Add(item, files);
					}
				}

				if (restoreFiles.Count > 0)
				{
					backgroundWorker.RunWorkerAsync(new object[] { tbDirectory.Text, restoreFiles });
					EnableControls(false);
				}
				else
				{
					btnRestore.Enabled = true;
				}
			}
			else
			{
				btnRestore.Enabled = true;
			}
		}

		private void BtnCloseClick(object sender, EventArgs e)
		{
			DialogResult = DialogResult.OK;
		}

		/// <summary>
		/// The progress label stays visible after the first run so the last message, such as "Done"
		/// or an error, remains readable; the marquee bar shows only while work runs.
		/// </summary>
		private void EnableControls(bool enable)
		{
			btnSelectAll.Enabled = enable;
			btnRestore.Enabled = btnBackup.Enabled = enable;
			btnAdd.Enabled = btnEdit.Enabled = enable;
			btnBrowse.Enabled = tbDirectory.Enabled = enable;
			listView.Enabled = enable;
			lblProgress.Visible = true;
			pbProgress.Visible = !enable;
		}

		/// <summary>
		/// Expects [directory, payload]. A Dictionary&lt;Config, string[]&gt; payload means restore
		/// and anything else is read as a Config[] backup. An exception thrown here ends the whole
		/// run and arrives in RunWorkerCompleted as e.Error, so later accelerators are skipped.
		/// </summary>
		private void DoWork(object sender, DoWorkEventArgs e)
		{
			object[] arg = (object[])e.Argument;
			if (arg.Length != 2)
			{
				throw new ArgumentException();
			}

			string location = (string)arg[0];
			object item = arg[1];
			// A timestamped subfolder in year.month.day.hour.minute.second form, so runs sort by
			// time; it is created only for backups.
			string backupDir = Path.Combine(location, DateTime.Now.ToString("yyyy.MM.dd.HH.mm.ss"));

			if (item.GetType() == typeof(Dictionary<Config, string[]>))
			{
				backgroundWorker.ReportProgress(0, "Starting accelerator restore ...");
				Dictionary<Config, string[]> restoreFiles = item as Dictionary<Config, string[]>;
				foreach (var pair in restoreFiles)
				{
					var accelerator = pair.Key;
					var config = pair.Value[0];
					var db = pair.Value[1];
					string resource = null;
					if (!string.IsNullOrEmpty(config))
					{
						backgroundWorker.ReportProgress(0, string.Format("Restoring configuration for {0} ...", accelerator.Address));
						resource = "cgi-bin/cfg-restore.cgi";
						// Cancellation is checked after the step is announced but before it
						// starts, so the label may name a step that never ran.
						if (backgroundWorker.CancellationPending)
						{
							break;
						}

						if (Upload(accelerator.Server, accelerator.UserName, accelerator.Password, resource, config) != 0)
						{
							throw new InvalidOperationException(string.Format("Restoring configuration for {0} failed.", accelerator.Address));
						}
						// A machine is recorded only after its configuration restore succeeds; a
						// database-only restore does not count as an edit.
						if (accelerator.Machine != null)
						{
							_editedAccelerators.Add(accelerator.Machine);
						}
					}

					if (!string.IsNullOrEmpty(db))
					{
						backgroundWorker.ReportProgress(0, string.Format("Restoring database for {0} ...", accelerator.Address));
						resource = "cgi-bin/db-restore.cgi";
						if (backgroundWorker.CancellationPending)
						{
							break;
						}

						if (Upload(accelerator.Server, accelerator.UserName, accelerator.Password, resource, db) != 0)
						{
							throw new InvalidOperationException(string.Format("Restoring database for {0} failed.", accelerator.Address));
						}
					}

					if (backgroundWorker.CancellationPending)
					{
						break;
					}
				}
			}
			else
			{
				Directory.CreateDirectory(backupDir);
				backgroundWorker.ReportProgress(0, "Starting accelerator backup ...");
				Config[] accelerators = item as Config[];
				foreach (Config accelerator in accelerators)
				{
					backgroundWorker.ReportProgress(0, string.Format("Backing up configuration for {0} ...", accelerator.Address));
					string filename = string.Format("{0}.config.tar.gz", accelerator.Address);
					if (backgroundWorker.CancellationPending)
					{
						break;
					}

					// Files are saved as "<address>.config.tar.gz" and "<address>.database.tar.gz"
					// under the run folder, so two rows with the same address overwrite each
					// other's files.
					Download(accelerator.Server, accelerator.UserName, accelerator.Password, "download_log.php?a=3", Path.Combine(backupDir, filename));
					if (accelerator.IncludeDb)
					{
						backgroundWorker.ReportProgress(0, string.Format("Backing up database for {0} ...", accelerator.Address));
						filename = string.Format("{0}.database.tar.gz", accelerator.Address);
						if (backgroundWorker.CancellationPending)
						{
							break;
						}

						Download(accelerator.Server, accelerator.UserName, accelerator.Password, "download_log.php?a=5", Path.Combine(backupDir, filename));
					}

					if (backgroundWorker.CancellationPending)
					{
						break;
					}
				}
			}

			// Also reported after a cancelled loop, since the loops only break.
			backgroundWorker.ReportProgress(0, "Done");
		}

		/// <summary>
		/// Runs on the UI thread. Only the text in UserState is used, because the percentage is
		/// always 0 and the bar is a marquee.
		/// </summary>
		private void ProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			lblProgress.Text = e.UserState.ToString();
		}

		private void RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			EnableControls(true);
			if (e.Error != null)
			{
				lblProgress.Text = e.Error.Message;
			}
		}

		/// <summary>
		/// Uses WebClient with network credentials, so authentication follows the server's
		/// challenge, unlike Upload, which sends a Basic header up front.
		/// </summary>
		private static void Download(string server, string user, string password, string resource, string filename)
		{
			string url = string.Format(@"http://{0}/{1}", server, resource);

			var client = new WebClient()
				{
					Credentials = new NetworkCredential(user, password)
				};

			client.DownloadFile(url, filename);
		}

		/// <summary>
		/// Shared state between Upload and EndReadCallback. It is valid only during a single Upload
		/// call and is reset in its finally block.
		/// </summary>
		private static bool _eof;
		private static Stream _httpWebRequestStream;
		private static FileStream _fileStream;
		private static AutoResetEvent _waitReadEnd;
		private static Mutex _waitWriteEnd;

		/// <summary>
		/// Completes one file read, writes that chunk to the request stream while holding the
		/// mutex, then wakes Upload. A zero-byte read marks end of file instead of writing.
		/// </summary>
		private static void EndReadCallback(IAsyncResult asyncResult)
		{
			byte[] buffer = (byte[])asyncResult.AsyncState;
			int bytesProcessed = _fileStream.EndRead(asyncResult);
			_waitWriteEnd.WaitOne();
			if (bytesProcessed == 0)
			{
				_eof = true;
			}
			else
			{
				_httpWebRequestStream.Write(buffer, 0, bytesProcessed);
			}
			_waitWriteEnd.ReleaseMutex();
			_waitReadEnd.Set();
		}

		/// <summary>
		/// Posts the file as a hand-built multipart/form-data body and returns 0 if the response
		/// text contains "successful completed.", otherwise 1. Network and file errors propagate as
		/// exceptions.
		/// </summary>
		private static int Upload(string server, string user, string password, string resource, string filename)
		{
			try
			{
				const int BUFFER_SIZE = 33554432; // 32 MB
				const string BOUNDARY = "71vbmBJSHqSfOWSLj0ZxUkUNSO6MNRTcFKNxfsO1AaWZWWQDQghZROBp32bwZEaEaCaovb7PnhwToim6PxtX78YitKu1th5lNdFgEZoznE";
				const string CONTENT_TYPE = "multipart/form-data; boundary=" + BOUNDARY;
				_fileStream = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read, BUFFER_SIZE, FileOptions.SequentialScan);
				// Header and footer are ASCII, so their character counts equal their byte counts,
				// which the length sum below relies on.
				string header = string.Format("--{1}{0}{2}content-disposition: form-data; name=\"file\"; filename=\"file\"{0}Content-Type: application/octet-stream{0}{0}", "\r\n", BOUNDARY, "");
				string footer = string.Format("{0}--{1}--{0}", "\r\n", BOUNDARY);
				// Chunking and write buffering are off, so ContentLength must match the bytes
				// written exactly: for a 1000-byte file it is header.Length + 1000 +
				// footer.Length.
				long lenPostData = 0;
				lenPostData += header.Length;
				lenPostData += _fileStream.Length;
				lenPostData += footer.Length;
				string url = string.Format(@"http://{0}/{1}", server, resource);
				var uri = new Uri(url);
				var request = (HttpWebRequest)HttpWebRequest.Create(uri);
				byte[] byteEncodedAuthenticationString = Encoding.ASCII.GetBytes(string.Format("{0}:{1}", user, password));
				string base64EncodedAuthenticationString = Convert.ToBase64String(byteEncodedAuthenticationString);
				// Credentials are sent with the first request as a Basic header rather than
				// waiting for a challenge.
				request.Headers.Add("Authorization", "Basic " + base64EncodedAuthenticationString);
				request.SendChunked = false;
				request.ContentLength = lenPostData;
				request.ContentType = CONTENT_TYPE;
				request.Method = "POST";
				request.AllowWriteStreamBuffering = false;
				request.ReadWriteTimeout = 604800000;
				request.Timeout = 604800000;
				_httpWebRequestStream = request.GetRequestStream();
				byte[] buffer = System.Text.Encoding.ASCII.GetBytes(header);
				_httpWebRequestStream.Write(buffer, 0, buffer.Length);
				_waitReadEnd = new AutoResetEvent(false);
				_waitWriteEnd = new Mutex(false);
				var endReadCallback = new AsyncCallback(EndReadCallback);
				// Only one read is outstanding at a time: Upload waits on the event before
				// starting the next, so chunks reach the request stream in file order.
				do
				{
					buffer = new byte[BUFFER_SIZE];
					_fileStream.BeginRead(buffer, 0, buffer.Length, endReadCallback, buffer);
					_waitReadEnd.WaitOne();
				}
				while (!_eof);

				_fileStream.Close();

				buffer = System.Text.Encoding.ASCII.GetBytes(footer);
				_httpWebRequestStream.Write(buffer, 0, buffer.Length);
				_httpWebRequestStream.Close();

				// The response is read fully as ASCII before it is checked, so the success phrase
				// is found even when it spans reads.
				System.Net.WebResponse webResponse = request.GetResponse();
				Stream streamResponse = webResponse.GetResponseStream();
				string responseText = "";
				buffer = new byte[BUFFER_SIZE];
				while (true)
				{
					if (streamResponse == null)
					{
						break;
					}

					int read = streamResponse.Read(buffer, 0, buffer.Length);
					if (read <= 0)
					{
						break;
					}

					char[] ch = System.Text.Encoding.ASCII.GetChars(buffer, 0, read);
					responseText += new string(ch);
				}
				webResponse.Close();
				if (responseText.Contains("successful completed."))
				{
					return 0;
				}

				return 1;
			}
			finally
			{
				// Resetting _eof matters because the static flag would otherwise end the next
				// upload's loop after its first chunk.
				_eof = false;
				_httpWebRequestStream = null;
				if (_fileStream != null)
				{
					_fileStream.Close();
				}
				_fileStream = null;
				_waitReadEnd = null;
				_waitWriteEnd = null;
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Lays out a seven-row table where the list's row takes the spare height. It also wires
		/// the worker with progress and cancellation support, which ReportProgress and CancelAsync
		/// require.
		/// </summary>
		private void InitializeComponent()
		{
			ComponentResourceManager resources = new ComponentResourceManager(typeof(AcceleratorBackupForm));
			label1 = new Label();
			btnBackup = new Button();
			btnRestore = new Button();
			btnClose = new Button();
			lblBackupDirectory = new Label();
			tbDirectory = new TextBox();
			btnBrowse = new Button();
			folderBrowserDialog = new FolderBrowserDialog();
			btnAdd = new Button();
			btnEdit = new Button();
			btnSelectAll = new Button();
			lblProgress = new Label();
			pbProgress = new ProgressBar();
			tableLayoutPanel1 = new TableLayoutPanel();
			panel1 = new Panel();
			listView = new ListView();
			columnAddress = new ColumnHeader();
			columnPort = new ColumnHeader();
			columnBackupDb = new ColumnHeader();
			backgroundWorker = new BackgroundWorker();
			openFileDialog = new OpenFileDialog();
			tableLayoutPanel1.SuspendLayout();
			panel1.SuspendLayout();
			SuspendLayout();
			// 
			// label1
			// 
			label1.AutoSize = true;
			label1.Dock = DockStyle.Fill;
			label1.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			label1.Location = new Point(3, 39);
			label1.Name = "label1";
			label1.Size = new Size(90, 36);
			label1.TabIndex = 4;
			label1.Text = "Accelerators:";
			label1.TextAlign = ContentAlignment.MiddleRight;
			// 
			// btnBackup
			// 
			btnBackup.Anchor = AnchorStyles.Right;
			btnBackup.Location = new Point(18, 257);
			btnBackup.Name = "btnBackup";
			btnBackup.Size = new Size(75, 23);
			btnBackup.TabIndex = 5;
			btnBackup.Text = "B&ackup";
			btnBackup.UseVisualStyleBackColor = true;
			btnBackup.Click += new EventHandler(BtnBackupClick);
			// 
			// btnRestore
			// 
			btnRestore.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			btnRestore.Location = new Point(99, 257);
			btnRestore.Name = "btnRestore";
			btnRestore.Size = new Size(75, 23);
			btnRestore.TabIndex = 6;
			btnRestore.Text = "&Restore";
			btnRestore.UseVisualStyleBackColor = true;
			btnRestore.Click += new EventHandler(BtnRestoreClick);
			// 
			// btnClose
			// 
			btnClose.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			btnClose.Location = new Point(457, 257);
			btnClose.Name = "btnClose";
			btnClose.Size = new Size(75, 23);
			btnClose.TabIndex = 7;
			btnClose.Text = "&Close";
			btnClose.UseVisualStyleBackColor = true;
			btnClose.Click += new EventHandler(BtnCloseClick);
			// 
			// lblBackupDirectory
			// 
			lblBackupDirectory.AutoSize = true;
			lblBackupDirectory.Dock = DockStyle.Fill;
			lblBackupDirectory.Location = new Point(3, 0);
			lblBackupDirectory.Name = "lblBackupDirectory";
			lblBackupDirectory.Size = new Size(90, 29);
			lblBackupDirectory.TabIndex = 1;
			lblBackupDirectory.Text = "Backup directory:";
			lblBackupDirectory.TextAlign = ContentAlignment.MiddleRight;
			// 
			// tbDirectory
			// 
			tbDirectory.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			tbDirectory.Location = new Point(99, 3);
			tbDirectory.Name = "tbDirectory";
			tbDirectory.Size = new Size(352, 20);
			tbDirectory.TabIndex = 2;
			// 
			// btnBrowse
			// 
			btnBrowse.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			btnBrowse.Location = new Point(457, 3);
			btnBrowse.Name = "btnBrowse";
			btnBrowse.Size = new Size(75, 23);
			btnBrowse.TabIndex = 3;
			btnBrowse.Text = "&Browse";
			btnBrowse.UseVisualStyleBackColor = true;
			btnBrowse.Click += new EventHandler(BtnBrowseClick);
			// 
			// btnAdd
			// 
			btnAdd.Location = new Point(4, 3);
			btnAdd.Name = "btnAdd";
			btnAdd.Size = new Size(75, 23);
			btnAdd.TabIndex = 9;
			btnAdd.Text = "&Add";
			btnAdd.UseVisualStyleBackColor = true;
			btnAdd.Click += new EventHandler(BtnAddClick);
			// 
			// btnEdit
			// 
			btnEdit.Location = new Point(85, 3);
			btnEdit.Name = "btnEdit";
			btnEdit.Size = new Size(75, 23);
			btnEdit.TabIndex = 10;
			btnEdit.Text = "&Edit";
			btnEdit.UseVisualStyleBackColor = true;
			btnEdit.Click += new EventHandler(BtnEditClick);
			// 
			// btnSelectAll
			// 
			btnSelectAll.Location = new Point(166, 3);
			btnSelectAll.Name = "btnSelectAll";
			btnSelectAll.Size = new Size(75, 23);
			btnSelectAll.TabIndex = 11;
			btnSelectAll.Text = "&Select All";
			btnSelectAll.UseVisualStyleBackColor = true;
			btnSelectAll.Click += new EventHandler(BtnSelectAllClick);
			// 
			// lblProgress
			// 
			lblProgress.AutoSize = true;
			tableLayoutPanel1.SetColumnSpan(lblProgress, 3);
			lblProgress.Location = new Point(3, 226);
			lblProgress.Name = "lblProgress";
			lblProgress.Size = new Size(51, 13);
			lblProgress.TabIndex = 12;
			lblProgress.Text = "Progress:";
			lblProgress.Visible = false;
			// 
			// pbProgress
			// 
			tableLayoutPanel1.SetColumnSpan(pbProgress, 3);
			pbProgress.Dock = DockStyle.Fill;
			pbProgress.Location = new Point(3, 242);
			pbProgress.Name = "pbProgress";
			pbProgress.Size = new Size(529, 9);
			pbProgress.Style = ProgressBarStyle.Marquee;
			pbProgress.TabIndex = 13;
			pbProgress.Visible = false;
			// 
			// tableLayoutPanel1
			// 
			tableLayoutPanel1.ColumnCount = 3;
			tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
			tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
			tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
			tableLayoutPanel1.Controls.Add(panel1, 1, 2);
			tableLayoutPanel1.Controls.Add(btnClose, 2, 6);
			tableLayoutPanel1.Controls.Add(btnRestore, 1, 6);
			tableLayoutPanel1.Controls.Add(pbProgress, 0, 5);
			tableLayoutPanel1.Controls.Add(btnBackup, 0, 6);
			tableLayoutPanel1.Controls.Add(lblBackupDirectory, 0, 0);
			tableLayoutPanel1.Controls.Add(lblProgress, 0, 4);
			tableLayoutPanel1.Controls.Add(tbDirectory, 1, 0);
			tableLayoutPanel1.Controls.Add(btnBrowse, 2, 0);
			tableLayoutPanel1.Controls.Add(label1, 0, 2);
			tableLayoutPanel1.Controls.Add(listView, 0, 3);
			tableLayoutPanel1.Dock = DockStyle.Fill;
			tableLayoutPanel1.Location = new Point(0, 0);
			tableLayoutPanel1.Name = "tableLayoutPanel1";
			tableLayoutPanel1.RowCount = 7;
			tableLayoutPanel1.RowStyles.Add(new RowStyle());
			tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 10F));
			tableLayoutPanel1.RowStyles.Add(new RowStyle());
			tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
			tableLayoutPanel1.RowStyles.Add(new RowStyle());
			tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 15F));
			tableLayoutPanel1.RowStyles.Add(new RowStyle());
			tableLayoutPanel1.Size = new Size(535, 283);
			tableLayoutPanel1.TabIndex = 14;
			// 
			// panel1
			// 
			panel1.Controls.Add(btnAdd);
			panel1.Controls.Add(btnEdit);
			panel1.Controls.Add(btnSelectAll);
			panel1.Location = new Point(99, 42);
			panel1.Name = "panel1";
			panel1.Size = new Size(247, 30);
			panel1.TabIndex = 15;
			// 
			// listView
			// 
			listView.CheckBoxes = true;
			listView.Columns.AddRange(new ColumnHeader[] { columnAddress, columnPort, columnBackupDb });
			tableLayoutPanel1.SetColumnSpan(listView, 3);
			listView.Dock = DockStyle.Fill;
			listView.FullRowSelect = true;
			listView.HeaderStyle = ColumnHeaderStyle.Nonclickable;
			listView.Location = new Point(3, 78);
			listView.Name = "listView";
			listView.Size = new Size(529, 145);
			listView.TabIndex = 16;
			listView.UseCompatibleStateImageBehavior = false;
			listView.View = View.Details;
			// 
			// columnAddress
			// 
			columnAddress.Text = "Address";
			columnAddress.Width = 344;
			// 
			// columnPort
			// 
			columnPort.Text = "Port";
			columnPort.Width = 66;
			// 
			// columnBackupDb
			// 
			columnBackupDb.Text = "Backup database";
			columnBackupDb.Width = 110;
			// 
			// backgroundWorker
			// 
			backgroundWorker.WorkerReportsProgress = true;
			backgroundWorker.WorkerSupportsCancellation = true;
			backgroundWorker.DoWork += new DoWorkEventHandler(DoWork);
			backgroundWorker.ProgressChanged += new ProgressChangedEventHandler(ProgressChanged);
			backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(RunWorkerCompleted);
			// 
			// openFileDialog
			// 
			openFileDialog.FileName = "openFileDialog";
			// 
			// AcceleratorBackupForm
			// 
			AutoScaleDimensions = new SizeF(6F, 13F);
			AutoScaleMode = AutoScaleMode.Font;
			ClientSize = new Size(535, 283);
			Controls.Add(tableLayoutPanel1);
			Icon = ((Icon)(resources.GetObject("$this.Icon")));
			Name = "AcceleratorBackupForm";
			StartPosition = FormStartPosition.CenterParent;
			Text = "Accelerator backup and restore";
			FormClosing += new FormClosingEventHandler(AcceleratorBackupFormFormClosing);
			Load += new EventHandler(AcceleratorBackupFormLoad);
			tableLayoutPanel1.ResumeLayout(false);
			tableLayoutPanel1.PerformLayout();
			panel1.ResumeLayout(false);
			ResumeLayout(false);
		}

		/// <summary>
		/// Per-row settings edited in place by the Edit dialog. Machine links a row to a model
		/// accelerator and is null for rows added by hand or unlinked by an address change.
		/// </summary>
		private class Config
		{
			public Config(string address, int port, bool includeDb, string username, string password)
			{
				Address = address;
				Port = port;
				IncludeDb = includeDb;
				UserName = username;
				Password = password;
			}

			public string Address { get; set; }

			public int Port { get; set; }

			/// <summary>
			/// The address with the port, as the requests use it: "host" on port 80, else "host:port".
			/// </summary>
			public string Server
			{
				get { return new UriBuilder("http://" + Address) { Port = Port }.Uri.Authority; }
			}

			public bool IncludeDb { get; set; }

			public string UserName { get; set; }

			public string Password { get; set; }

			public AcceleratorMachine Machine { get; set; }
		}
	}
}
