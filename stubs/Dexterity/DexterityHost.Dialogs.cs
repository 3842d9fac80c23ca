// Stand-in for the Dexterity runtime (not a rebuilt Dexterity): what a person does with the host
// besides its windows. The dialogs that warning, error and ask() show (a plain WinForms dialog that
// answers with the button pressed, or with the button a test chose through AnswerNextDialog), and
// a request for help, as F1 in the main window makes it.
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace Dexterity
{
	public sealed partial class DexterityHost
	{
		public enum DialogKind
		{
			Warning,
			Error,
			Ask
		}

		private Queue _dialogAnswers = new Queue();
		private string _lastDialog;

		#region Dialogs

		/// <summary>
		/// The next dialog is answered with this button (1 to 3) as soon as it shows, instead of by a
		/// person.
		/// </summary>
		public void AnswerNextDialog(int button)	{
			lock (_dialogAnswers) {
				_dialogAnswers.Enqueue(button);
			}
		}

		/// <summary>
		/// The last dialog shown, as "kind: message [buttons]"; null before the first.
		/// </summary>
		public string LastDialog	{
			get { return _lastDialog; }
		}

		/// <summary>
		/// Shows a modal dialog with the message and a button for each non-empty label, and returns
		/// the position (1 to 3) of the label pressed; 0 when it is closed without a button.
		/// </summary>
		public int ShowDialog(DialogKind kind, string message, string[] buttons)	{
			object answer = null;
			lock (_dialogAnswers) {
				if (_dialogAnswers.Count > 0) {
					answer = _dialogAnswers.Dequeue();
				}
			}
			using (HostDialog dialog = new HostDialog(kind, message, buttons, _dictionary.MainProduct.Name)) {
				_lastDialog = kind.ToString().ToLowerInvariant() + ": " + message + " [" + dialog.Labels + "]";
				dialog.PresetAnswer = answer == null ? 0 : (int)answer;
				dialog.ShowDialog();
				return dialog.Answer;
			}
		}

		private sealed class HostDialog : Form
		{
			public int Answer;
			public int PresetAnswer;
			public string Labels = "";
			private Hashtable _buttons = new Hashtable();

			public HostDialog(DialogKind kind, string message, string[] buttons, string title)	{
				Text = title;
				FormBorderStyle = FormBorderStyle.FixedDialog;
				MaximizeBox = false;
				MinimizeBox = false;
				ShowInTaskbar = false;
				StartPosition = FormStartPosition.CenterScreen;
				ClientSize = new Size(380, 130);
				PictureBox picture = new PictureBox();
				picture.Image = (kind == DialogKind.Error ? SystemIcons.Error : kind == DialogKind.Warning ? SystemIcons.Warning : SystemIcons.Question).ToBitmap();
				picture.SetBounds(12, 12, 32, 32);
				Label text = new Label();
				text.Text = message;
				text.SetBounds(56, 12, 312, 72);
				Controls.Add(picture);
				Controls.Add(text);
				int x = 12;
				for (int i = 0; i < buttons.Length; i++) {
					if (buttons[i].Length == 0) {
						continue;
					}
					Button button = new Button();
					button.Text = buttons[i];
					button.Tag = i + 1;
					button.SetBounds(x, 94, 90, 26);
					button.Click += new EventHandler(OnButtonClick);
					Controls.Add(button);
					_buttons[i + 1] = button;
					Labels += (Labels.Length > 0 ? ", " : "") + buttons[i];
					x += 96;
				}
			}

			private void OnButtonClick(object sender, EventArgs e)	{
				Answer = (int)((Button)sender).Tag;
				Close();
			}

			/// <summary>
			/// Presses the preset button once the dialog is up.
			/// </summary>
			protected override void OnShown(EventArgs e)	{
				base.OnShown(e);
				if (PresetAnswer != 0) {
					BeginInvoke(new MethodInvoker(PressPresetButton));
				}
			}

			private void PressPresetButton()	{
				Button button = (Button)_buttons[PresetAnswer];
				if (button != null) {
					button.PerformClick();
				}	else {
					Close();
				}
			}
		}

		#endregion

		#region Help

		/// <summary>
		/// Tells the add-ins that help was asked for (helpType as DexHelpType: 1 the help key) on a
		/// window, as the runtime does when F1 is pressed.
		/// </summary>
		public void RequestHelp(short helpType, short formResourceId, short windowResourceId)	{
			_manager.GetTriggerExecutor().ExecuteHelpTrigger(helpType, formResourceId, windowResourceId);
		}

		private void OnMainWindowHelpRequested(object sender, HelpEventArgs e)	{
			RequestHelp(1, 0, 0);
			e.Handled = true;
		}

		#endregion
	}
}
