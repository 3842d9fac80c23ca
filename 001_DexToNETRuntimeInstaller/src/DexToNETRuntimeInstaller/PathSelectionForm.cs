namespace DexToNETRuntimeInstaller {
	using System;
	using System.Collections.Specialized;
	using System.Windows.Forms;

	/// <summary>
	/// Lets the user choose the runtime folders to install into. Main reads the result from
	/// Program.SelectedRuntimePaths: the checked paths after OK, nothing after Cancel or the close box.
	/// </summary>
	public class PathSelectionForm : System.Windows.Forms.Form {

		private Label descriptionLabel;
		private CheckedListBox pathListBox;
		private Button addButton;
		private Button okButton;
		private Button cancelButton;

		/// <summary>
		/// The listed paths, each with a trailing backslash, in the order of pathListBox's items.
		/// </summary>
		private StringCollection paths = new StringCollection();
		private bool accepted = false;

		/// <summary>
		/// Paths already selected (from the arguments or /a) are listed first and checked, then
		/// the registered and the existing DexToNET paths. Duplicates are dropped ignoring case.
		/// </summary>
		public PathSelectionForm() {
			InitializeComponent();
			foreach (string path in Program.SelectedRuntimePaths) {
				Program.CaseSensitiveAdd(paths, Program.EnsureTrailingBackslash(path));
			}
			int selectedCount = paths.Count;
			foreach (string path in Program.RegisteredDexterityPaths) {
				Program.CaseSensitiveAdd(paths, Program.EnsureTrailingBackslash(path));
			}
			foreach (string path in Program.ExistingDexToNETPaths) {
				Program.CaseSensitiveAdd(paths, Program.EnsureTrailingBackslash(path));
			}
			for (int i = 0; i < paths.Count; i++) {
				pathListBox.Items.Add(paths[i], i < selectedCount);
			}
			okButton.Enabled = pathListBox.CheckedItems.Count > 0;
		}

		private void InitializeComponent() {
			this.descriptionLabel = new System.Windows.Forms.Label();
			this.pathListBox = new System.Windows.Forms.CheckedListBox();
			this.addButton = new System.Windows.Forms.Button();
			this.okButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// descriptionLabel
			// 
			this.descriptionLabel.Location = new System.Drawing.Point(6, 6);
			this.descriptionLabel.Name = "descriptionLabel";
			this.descriptionLabel.Size = new System.Drawing.Size(423, 30);
			this.descriptionLabel.TabIndex = 0;
			// 
			// pathListBox
			// 
			this.pathListBox.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right);
			this.pathListBox.CheckOnClick = true;
			this.pathListBox.HorizontalScrollbar = true;
			this.pathListBox.Location = new System.Drawing.Point(6, 40);
			this.pathListBox.Name = "pathListBox";
			this.pathListBox.Size = new System.Drawing.Size(423, 212);
			this.pathListBox.TabIndex = 1;
			this.pathListBox.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.pathListBox_ItemCheck);
			// 
			// addButton
			// 
			this.addButton.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
			this.addButton.Location = new System.Drawing.Point(6, 259);
			this.addButton.Name = "addButton";
			this.addButton.Size = new System.Drawing.Size(100, 23);
			this.addButton.TabIndex = 2;
			this.addButton.Text = "Add Folder...";
			this.addButton.Click += new System.EventHandler(this.addButton_Click);
			// 
			// okButton
			// 
			this.okButton.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this.okButton.Location = new System.Drawing.Point(273, 259);
			this.okButton.Name = "okButton";
			this.okButton.TabIndex = 3;
			this.okButton.Text = "OK";
			this.okButton.Click += new System.EventHandler(this.okButton_Click);
			// 
			// cancelButton
			// 
			this.cancelButton.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this.cancelButton.Location = new System.Drawing.Point(354, 259);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.TabIndex = 4;
			this.cancelButton.Text = "Cancel";
			this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
			// 
			// PathSelectionForm
			// 
			this.AcceptButton = this.okButton;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.cancelButton;
			this.ClientSize = new System.Drawing.Size(434, 288);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.addButton);
			this.Controls.Add(this.pathListBox);
			this.Controls.Add(this.descriptionLabel);
			this.MinimizeBox = false;
			this.Name = "PathSelectionForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = Application.ProductName;
			this.descriptionLabel.Text = "Select the " + Program.RuntimeDescription + " folders to install DexToNET into.";
			this.Closed += new System.EventHandler(this.PathSelectionForm_Closed);
			this.ResumeLayout(false);

		}

		/// <summary>
		/// Lists the folder checked, or checks it when it is already listed. A folder that is not
		/// a supported runtime is refused with a message and gives false.
		/// </summary>
		internal bool AddPath(string folder) {
			string path = Program.EnsureTrailingBackslash(Program.RemoveDoubleQuotes(folder));
			if (!Program.IsValidRuntimePath(path)) {
				MessageBox.Show("\"" + folder + "\" is not a supported runtime folder. It must hold " + Program.RuntimeEXEName + " of version "
								+ String.Join(", ", Array.ConvertAll(Program.RuntimeVersions, new Converter<decimal, string>(Convert.ToString)))
								+ " and " + Program.RuntimeSETName + ".",
								Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
				return false;
			}
			int count = paths.Count;
			Program.CaseSensitiveAdd(paths, path);
			if (paths.Count > count) {
				pathListBox.Items.Add(path);
			}
			for (int i = 0; i < paths.Count; i++) {
				if (String.Compare(paths[i], path, true) == 0) {
					pathListBox.SetItemChecked(i, true);
				}
			}
			okButton.Enabled = true;
			return true;
		}

		private void addButton_Click(object sender, System.EventArgs e) {
			using (FolderBrowserDialog dialog = new FolderBrowserDialog()) {
				dialog.Description = "Select a " + Program.RuntimeDescription + " folder.";
				if (dialog.ShowDialog(this) == DialogResult.OK) {
					AddPath(dialog.SelectedPath);
				}
			}
		}

		/// <summary>
		/// Raised before the check state changes, so the new state is counted in by hand.
		/// </summary>
		private void pathListBox_ItemCheck(object sender, System.Windows.Forms.ItemCheckEventArgs e) {
			int checkedCount = pathListBox.CheckedItems.Count;
			if (e.CurrentValue != CheckState.Checked && e.NewValue == CheckState.Checked) {
				checkedCount++;
			} else if (e.CurrentValue == CheckState.Checked && e.NewValue != CheckState.Checked) {
				checkedCount--;
			}
			okButton.Enabled = checkedCount > 0;
		}

		private void okButton_Click(object sender, System.EventArgs e) {
			Program.SelectedRuntimePaths.Clear();
			foreach (string path in pathListBox.CheckedItems) {
				Program.SelectedRuntimePaths.Add(path);
			}
			accepted = true;
			this.Close();
		}

		private void cancelButton_Click(object sender, System.EventArgs e) {
			this.Close();
		}

		/// <summary>
		/// Anything but OK, the close box included, leaves no selection, so Main cancels.
		/// </summary>
		private void PathSelectionForm_Closed(object sender, System.EventArgs e) {
			if (!accepted) {
				Program.SelectedRuntimePaths.Clear();
			}
		}
	}
}
