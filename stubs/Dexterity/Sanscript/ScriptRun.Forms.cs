// Stand-in for the Dexterity runtime (not a rebuilt Dexterity): the defaults a script sets with
// default form to and default window to, for the statements that name no window (abort close,
// restart field).
using System;

namespace Dexterity.Sanscript
{
	public sealed partial class ScriptRun
	{
		private DicForm _defaultForm;
		private string _defaultWindowName;

		public DicForm DefaultForm	{
			get { return _defaultForm; }
			set { _defaultForm = value; }
		}

		public string DefaultWindowName	{
			get { return _defaultWindowName; }
			set { _defaultWindowName = value; }
		}

		/// <summary>
		/// The default form's window of the default window name; null when no default window is
		/// set, an error when the default form has none of that name.
		/// </summary>
		public DicWindow DefaultWindow	{
			get {
				if (_defaultWindowName == null) {
					return null;
				}
				DicWindow window = _defaultForm == null ? null : _defaultForm.GetWindow(_defaultWindowName);
				if (window == null) {
					throw new SanscriptError("The default form has no window '" + _defaultWindowName + "'.");
				}
				return window;
			}
		}
	}
}
