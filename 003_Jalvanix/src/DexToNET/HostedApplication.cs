/*
 * Abstract, serializable base class that declares three lifecycle methods, and only Startup
 * receives an IServiceProvider.
 */
using System;
using System.Runtime.InteropServices;

namespace Jalvanix.DexToNET
{
    [ClassInterface(ClassInterfaceType.None)]
    [Serializable()]
    public abstract class HostedApplication
    {
        public abstract void Startup(IServiceProvider serviceProvider);

        public abstract void AfterStartup();

        public abstract void Shutdown();
    }
}
