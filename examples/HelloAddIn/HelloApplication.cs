// Example DexToNET add-in (see the README): the runtime loads it from its DexToNET folder.
using System;
using Jalvanix.DexToNET;

namespace HelloAddIn
{
	/// <summary>
	/// What an add-in does first: get the DexApplication of the runtime that loaded it. Without a
	/// DexToNET licence the provider's constructor throws LicenseException, which the runtime's
	/// DexToNET manager shows.
	/// </summary>
	public class HelloApplication : HostedApplication
	{
		private DexApplication _application;

		public override void Startup(IServiceProvider serviceProvider)	{
			_application = new DexApplicationProvider()[serviceProvider];
		}

		public override void AfterStartup()	{
			Console.WriteLine("HelloAddIn started in " + _application.MainProduct.Name + ".");
		}

		public override void Shutdown()	{
			_application = null;
		}
	}
}
