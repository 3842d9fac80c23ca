// Stand-in for the Dexterity runtime (not a rebuilt Dexterity): a plain host that lets DexToNET
// run on Linux. It loads the dictionary Dex.dic from its runtime folder, creates the DexToNET
// manager as the runtime does, runs the add-ins in the DexToNET sub-folder, and runs the scripts
// the library sends with a small Sanscript interpreter (Sanscript/). Dex.exe and the tests use
// this same class.
using System;
using System.IO;
using System.Windows.Forms;
using Dexterity.Sanscript;
using Jalvanix.DexToNET;

namespace Dexterity
{
	/// <summary>
	/// The runtime's side of DexToNET. Partial, so that an area (forms, reports, …) can keep its
	/// run-time state in a file of its own.
	/// </summary>
	public sealed partial class DexterityHost : IDexterityInstance
	{
		/// <summary>
		/// The DexToNET dictionary's product id; its chunk is 5964DNET.cnk.
		/// </summary>
		public const short DexToNETProductId = 5964;

		private string _launchFile;
		private string _runtimePath;
		private DicDictionary _dictionary;
		private FieldStore _fields = new FieldStore();
		private IDexToNETManager _manager;
		private object _scriptLock = new object();

		/// <summary>
		/// Reads the dictionary of the runtime folder that holds the launch file (Dex.set).
		/// </summary>
		public DexterityHost(string launchFile)	{
			_launchFile = Path.GetFullPath(launchFile);
			if (!File.Exists(_launchFile)) {
				throw new FileNotFoundException("Launch file not found.", _launchFile);
			}
			_runtimePath = Path.GetDirectoryName(_launchFile) + Path.DirectorySeparatorChar;
			_dictionary = new DicDictionary(Path.Combine(_runtimePath, "Dex.dic"));
		}

		#region Properties

		public DicDictionary Dictionary	{
			get { return _dictionary; }
		}

		/// <summary>
		/// Field values of globals and windows.
		/// </summary>
		public FieldStore Fields	{
			get { return _fields; }
		}

		/// <summary>
		/// The manager, between Start and Stop.
		/// </summary>
		public IDexToNETManager Manager	{
			get { return _manager; }
		}

		public string LaunchFile	{
			get { return _launchFile; }
		}

		#endregion

		#region Life cycle

		/// <summary>
		/// Creates the manager, hands it this instance, loads the add-ins of the DexToNET
		/// sub-folder and tells them that startup is complete.
		/// </summary>
		public void Start()	{
			_manager = new DexToNETManager();
			_manager.SetInstance(this);
			IDexToNETLoader loader = _manager.GetApplicationLoader();
			loader.Load(_manager.GetInstanceProvider(), Path.Combine(_runtimePath, "DexToNET"));
			loader.NotifyStartupComplete();
		}

		/// <summary>
		/// Runs the shutdown triggers, unloads the add-ins and releases the manager.
		/// </summary>
		public void Stop()	{
			_manager.GetTriggerExecutor().ExecuteShutdownTrigger();
			_manager.GetApplicationLoader().Unload();
			_manager.Dispose();
			_manager = null;
		}

		/// <summary>
		/// Start, a plain main window until it is closed, Stop.
		/// </summary>
		public void Run()	{
			Start();
			try {
				Form mainWindow = new Form();
				mainWindow.Text = _dictionary.MainProduct.Name;
				mainWindow.Width = 640;
				mainWindow.Height = 480;
				mainWindow.HelpRequested += new HelpEventHandler(OnMainWindowHelpRequested);
				Application.Run(mainWindow);
			}	finally {
				Stop();
			}
		}

		#endregion

		#region IDexterityInstance

		public string GetDexToNETInstanceName()	{
			return _dictionary.InstanceName;
		}

		public short GetDexToNETProductId()	{
			return DexToNETProductId;
		}

		public string GetRuntimePath()	{
			return _runtimePath;
		}

		/// <summary>
		/// "" for a product that is not in the launch set.
		/// </summary>
		public string GetProductName(short productId)	{
			DicProduct product = _dictionary.GetProduct(productId);
			return product == null ? "" : product.Name;
		}

		/// <summary>
		/// "" when the script ran, else the error text. One script runs at a time; a script that a
		/// trigger handler sends while another runs (on the same thread) runs nested.
		/// </summary>
		public string ExecuteSanscript(short productId, string script)	{
			return ExecuteSanscriptEx(productId, script, null);
		}

		/// <summary>
		/// As ExecuteSanscript, with data bound to the script's in reference parameter.
		/// </summary>
		public string ExecuteSanscriptEx(short productId, string script, object data)	{
			lock (_scriptLock) {
				return ScriptEngine.Execute(this, productId, script, data);
			}
		}

		#endregion

		[STAThread]
		private static int Main(string[] args)	{
			string launchFile = args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Dex.set");
			new DexterityHost(launchFile).Run();
			return 0;
		}
	}
}
