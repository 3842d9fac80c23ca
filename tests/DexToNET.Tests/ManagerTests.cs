/*
 * RecordingDexterity answers the manager's identity questions with fixed values (instance TEST,
 * product 5964, the temp folder) and logs each script as "product:text". WithManager links a
 * manager to such a host, hands the test the manager and its default instance, and disposes the
 * manager afterwards. The tests drive the manager's data returner, trigger executor, index pools,
 * slot lookup and add-in loader through that instance. Order checks rest on the recorded script
 * list.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections;
using System.IO;
using Jalvanix.DexToNET;
using Jalvanix.DexToNET.Handlers;
using Microsoft.CSharp;
using Xunit;

namespace DexToNET.Tests
{
    /// <summary>
    /// The runtime's side for these tests only: answers the manager's questions and records the
    /// scripts it is asked to run.
    /// </summary>
    internal sealed class RecordingDexterity : IDexterityInstance
    {
        /// <summary>
        /// Scripts grows by one "productId:script" entry per execution. Answer is returned for each
        /// one and is empty unless a test sets it.
        /// </summary>
        public ArrayList Scripts = new ArrayList();
        public string Answer = "";

        public string GetDexToNETInstanceName() { return "TEST"; }
        public short GetDexToNETProductId() { return 5964; }
        public string GetRuntimePath() { return Path.GetTempPath(); }
        public string GetProductName(short productId) { return "Product " + productId; }

        public string ExecuteSanscript(short productId, string script)
        {
            Scripts.Add(productId + ":" + script);
            return Answer;
        }

        public string ExecuteSanscriptEx(short productId, string script, object data)
        {
            // The data argument is dropped; Ex calls are recorded exactly like plain ones.
            return ExecuteSanscript(productId, script);
        }
    }

    internal sealed class FocusHandler : IFocusTriggerHandler
    {
        /// <summary>
        /// Always answers true, so a false from the executor shows this handler was never reached.
        /// </summary>
        public bool OnFocusTrigger(short triggerTagId, short initiatingProductId) { return true; }
    }

    public class ManagerTests
    {
        /// <summary>
        /// Runs the test with a manager set up as the runtime does it, on the calling thread.
        /// </summary>
        private static void WithManager(RecordingDexterity dexterity, Action<DexToNETManager, IDexToNETInstance> test)
        {
            DexToNETManager manager = new DexToNETManager();
            manager.SetInstance(dexterity);
            try
            {
                // The default instance is fetched after SetInstance and handed to the test
                // together with the manager.
                test(manager, manager.GetInstanceProvider().GetInstance(""));
            }
            finally
            {
                // Disposed in finally, so the instance's slot is freed even when the test fails;
                // the slot test checks this after WithManager returns.
                manager.Dispose();
            }
        }

        [Fact]
        public void DataReturnerRejectsARemovedOrUnknownIndex()
        {
            WithManager(new RecordingDexterity(), delegate(DexToNETManager manager, IDexToNETInstance instance)
            {
                // AddDataHandler hands back the index the returner is later called with. Once the
                // handler is removed, that index is refused like the never-valid -1.
                short index = instance.AddDataHandler(new ArrayDataHandler());
                instance.RemoveDataHandler(index);
                Assert.Throws<ArgumentException>(delegate { manager.GetDataReturner().ReturnLongValue(index, 1); });
                Assert.Throws<ArgumentException>(delegate { manager.GetDataReturner().Return(-1); });
            });
        }

        [Fact]
        public void TriggerOfAnUnknownTagOrAnotherKindIsNotHandled()
        {
            WithManager(new RecordingDexterity(), delegate(DexToNETManager manager, IDexToNETInstance instance)
            {
                instance.AddTriggerHandler(12, new FocusHandler());
                // Tag 12 holds a focus handler, so a method trigger on it is not handled; tag 13
                // has no handler at all.
                Assert.False(manager.GetTriggerExecutor().ExecuteMethodTrigger(12, 0));
                Assert.False(manager.GetTriggerExecutor().ExecuteFocusTrigger(13, 0));
            });
        }

        [Fact]
        public void ExhaustedIndexPoolThrowsUntilAnIndexIsReleased()
        {
            WithManager(new RecordingDexterity(), delegate(DexToNETManager manager, IDexToNETInstance instance)
            {
                IDexToNETIndexManager indexes = manager.GetIndexManager();
                // Creates the pool "Windows" holding indexes 1 and 2. Acquiring hands out the
                // lowest free index, and the instance draws from the same pool as the index
                // manager.
                indexes.CreateManagedIndex("Windows", 1, 2);
                Assert.Equal(1, indexes.AcquireIndex("Windows"));
                Assert.Equal(2, instance.AcquireIndex("Windows"));
                // With both indexes taken, acquiring throws instead of waiting. After 1 is
                // released it is handed out again; an unknown pool name is an argument error.
                Assert.Throws<InvalidOperationException>(delegate { indexes.AcquireIndex("Windows"); });
                instance.ReleaseIndex("Windows", 1);
                Assert.Equal(1, indexes.AcquireIndex("Windows"));
                Assert.Throws<ArgumentException>(delegate { indexes.AcquireIndex("Unknown"); });
            });
        }

        /// <summary>
        /// The slot DexApplication finds the instance in, or -1.
        /// </summary>
        private static int SlotOf(Guid instanceId)
        {
            // Scans slots 0 to 99 and returns the first whose instance has the given id.
            for (int slot = 0; slot < 100; slot++)
            {
                IDexToNETInstance found = DexApplication.GetDexToNETInstance(slot);
                if (found != null && found.GetInstanceId() == instanceId)
                    return slot;
            }
            return -1;
        }

        [Fact]
        public void InstanceIsFoundBySlotUntilTheManagerIsDisposed()
        {
            // The id is kept outside the delegate so the slot can be checked again after the
            // manager is disposed.
            Guid instanceId = Guid.Empty;
            WithManager(new RecordingDexterity(), delegate(DexToNETManager manager, IDexToNETInstance instance)
            {
                instanceId = instance.GetInstanceId();
                int slot = SlotOf(instanceId);
                Assert.InRange(slot, 0, 99);
                Assert.Same(instance, DexApplication.GetDexToNETInstance(slot));
                // The provider also finds the instance by its id string; an unknown id gives null.
                Assert.Same(instance, manager.GetInstanceProvider().GetInstance(instanceId.ToString()));
                Assert.Null(manager.GetInstanceProvider().GetInstance(Guid.NewGuid().ToString()));
            });
            Assert.Equal(-1, SlotOf(instanceId));
        }

        /// <summary>
        /// Compiled into an add-in. Startup looks up the instance through the given service
        /// provider, and each hook runs one script in product 0 that names the step. The abstract
        /// subclass is compiled as well, yet the expected script list holds one entry per hook, so
        /// it yields no calls.
        /// </summary>
        private const string AddInSource = @"
using System;
using Jalvanix.DexToNET;
public class TestAddIn : HostedApplication
{
    private IDexToNETInstance _instance;
    public override void Startup(IServiceProvider services)
    {
        _instance = ((IDexToNETInstanceProvider)services.GetService(typeof(IDexToNETInstanceProvider))).GetInstance("""");
        _instance.ExecuteSanscript(0, ""Startup "" + _instance.GetInstanceName());
    }
    public override void AfterStartup() { _instance.ExecuteSanscript(0, ""AfterStartup""); }
    public override void Shutdown() { _instance.ExecuteSanscript(0, ""Shutdown""); }
}
public abstract class AbstractAddIn : HostedApplication { }
";

        [Fact]
        public void LoaderStartsNotifiesAndShutsDownTheAddInsOfTheDexToNETFolder()
        {
            // The add-in folder is named DexToNET inside a new temp folder, so the cleanup below
            // removes everything the test made.
            string folder = Path.Combine(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()), "DexToNET");
            Directory.CreateDirectory(folder);
            try
            {
                // References System.dll and the library assembly that defines HostedApplication.
                CompilerParameters parameters = new CompilerParameters(new string[] { "System.dll", typeof(HostedApplication).Assembly.Location }, Path.Combine(folder, "TestAddIn.dll"));
                CompilerResults results = new CSharpCodeProvider().CompileAssemblyFromSource(parameters, AddInSource);
                Assert.Empty(results.Errors);
                RecordingDexterity dexterity = new RecordingDexterity();
                WithManager(dexterity, delegate(DexToNETManager manager, IDexToNETInstance instance)
                {
                    IDexToNETLoader loader = manager.GetApplicationLoader();
                    // Load, NotifyStartupComplete and Unload map to Startup, AfterStartup and
                    // Shutdown, so the recorded order proves each hook ran once and in sequence.
                    loader.Load(manager.GetInstanceProvider(), folder);
                    loader.NotifyStartupComplete();
                    loader.Unload();
                });
                // The "0:" prefix is the product id the add-in passed, and TEST is the instance
                // name the host reports.
                Assert.Equal(new object[] { "0:Startup TEST", "0:AfterStartup", "0:Shutdown" }, dexterity.Scripts.ToArray());
            }
            finally
            {
                Directory.Delete(Path.GetDirectoryName(folder), true);
            }
        }
    }
}
