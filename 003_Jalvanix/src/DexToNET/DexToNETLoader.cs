/*
 * Discovers, starts and stops the add-ins hosted in one folder, and keeps the ones that started so
 * later lifecycle calls reach them. Load must run first. NotifyStartupComplete then calls
 * AfterStartup on each kept add-in, and Unload calls Shutdown on each and forgets them. Every
 * failure goes to the manager's DisplayException, and the loop moves on to the next add-in or
 * file.
 */
using System;
using System.Collections;
using System.ComponentModel.Design;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Jalvanix.DexToNET
{
    /// <summary>
    /// Starts the add-ins found in the runtime's DexToNET folder: every public, non-abstract
    /// HostedApplication of every assembly there. An add-in's exception is shown through the
    /// manager and does not stop the others.
    /// </summary>
    [Guid("c7914c03-9b31-4bb3-a8d6-6d4e917fd1ce")]
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    public sealed class DexToNETLoader : IDexToNETLoader
    {
        private IDexToNETManager _manager;
        private ArrayList _applications = new ArrayList();

        internal DexToNETLoader(IDexToNETManager manager)
        {
            _manager = manager;
        }

        /// <summary>
        /// Each add-in gets its own service container, serving the instance provider; an add-in
        /// may add its own services to it.
        /// </summary>
        public void Load(IDexToNETInstanceProvider instanceProvider, string appPath)
        {
            // Only the folder's top level is searched, since GetFiles with a pattern defaults to
            // TopDirectoryOnly; an assembly that fails to load or to list its types is skipped by
            // the outer catch.
            foreach (string file in Directory.GetFiles(appPath, "*.dll"))
            {
                try
                {
                    foreach (Type type in Assembly.LoadFrom(file).GetExportedTypes())
                    {
                        // IsSubclassOf is false for HostedApplication itself, so only derived
                        // classes are started.
                        if (type.IsAbstract || !type.IsSubclassOf(typeof(HostedApplication)))
                            continue;
                        try
                        {
                            // CreateInstance needs a public parameterless constructor; without one
                            // the inner catch reports it, and the file's other types are still
                            // tried.
                            HostedApplication application = (HostedApplication)Activator.CreateInstance(type);
                            ServiceContainer services = new ServiceContainer();
                            services.AddService(typeof(IDexToNETInstanceProvider), instanceProvider);
                            application.Startup(services);
                            // Added only after Startup returns, so an add-in whose Startup throws
                            // never gets AfterStartup or Shutdown.
                            _applications.Add(application);
                        }
                        catch (Exception err)
                        {
                            _manager.DisplayException(err);
                        }
                    }
                }
                catch (Exception err)
                {
                    _manager.DisplayException(err);
                }
            }
        }

        public void NotifyStartupComplete()
        {
            foreach (HostedApplication application in _applications)
            {
                try
                {
                    application.AfterStartup();
                }
                catch (Exception err)
                {
                    _manager.DisplayException(err);
                }
            }
        }

        public void Unload()
        {
            foreach (HostedApplication application in _applications)
            {
                try
                {
                    application.Shutdown();
                }
                catch (Exception err)
                {
                    _manager.DisplayException(err);
                }
            }
            // Cleared after the loop, so a second Unload, or the manager's Dispose after an
            // explicit Unload, calls no Shutdown twice.
            _applications.Clear();
        }
    }
}
