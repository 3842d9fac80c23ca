using System;
using System.CodeDom.Compiler;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Jalvanix.DexToNET;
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
            return ExecuteSanscript(productId, script);
        }
    }

    internal sealed class RecordingDataHandler : IDataHandler
    {
        public ArrayList Values = new ArrayList();

        public bool Return() { Values.Add("Return"); return true; }
        public void ReturnObjectValue(object data) { Values.Add(data); }
        public void ReturnBooleanValue(bool data) { Values.Add(data); }
        public void ReturnTinyIntegerValue(byte data) { Values.Add(data); }
        public void ReturnIntegerValue(short data) { Values.Add(data); }
        public void ReturnLongValue(int data) { Values.Add(data); }
        public void ReturnCurrencyValue(decimal data) { Values.Add(data); }
        public void ReturnDateTimeValue(DateTime data) { Values.Add(data); }
        public void ReturnStringValue(string data) { Values.Add(data); }
        public void ReturnIntegerAndStringValue(short shortValue, string stringValue) { Values.Add(shortValue + "/" + stringValue); }
    }

    internal sealed class FocusHandler : IFocusTriggerHandler
    {
        public string Call;

        public bool OnFocusTrigger(short triggerTagId, short initiatingProductId)
        {
            Call = triggerTagId + "/" + initiatingProductId;
            return true;
        }
    }

    internal sealed class ThreadRecordingInvoker : IDelegateInvoker
    {
        public int ThreadId;

        public void Invoke() { ThreadId = NativeThreadId(); }

        /// <summary>
        /// The interface assembly's own Win32API.GetCurrentThreadId, found by name since the
        /// library carries a class of the same name.
        /// </summary>
        public static int NativeThreadId()
        {
            Type win32 = typeof(HostedApplication).Assembly.GetType("Jalvanix.Windows.Forms.Win32API");
            return ((IntPtr)win32.GetMethod("GetCurrentThreadId", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null)).ToInt32();
        }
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
                test(manager, manager.GetInstanceProvider().GetInstance(""));
            }
            finally
            {
                manager.Dispose();
            }
        }

        [Fact]
        public void DataHandlerGetsTheValuesReturnedUnderItsIndex()
        {
            WithManager(new RecordingDexterity(), delegate(DexToNETManager manager, IDexToNETInstance instance)
            {
                RecordingDataHandler handler = new RecordingDataHandler();
                short index = instance.AddDataHandler(handler);
                IDexToNETDataReturner returner = manager.GetDataReturner();
                DateTime date = new DateTime(2024, 2, 29);
                returner.ReturnIntegerValue(index, 7);
                returner.ReturnDateValue(index, date);
                returner.ReturnTimeValue(index, date.AddHours(13));
                returner.ReturnIntegerAndStringValue(index, 3, "three");
                Assert.True(returner.Return(index));
                Assert.Equal(new object[] { (short)7, date, date.AddHours(13), "3/three", "Return" }, handler.Values.ToArray());

                instance.RemoveDataHandler(index);
                Assert.Throws<ArgumentException>(delegate { returner.ReturnLongValue(index, 1); });
                Assert.Equal(index, instance.AddDataHandler(new RecordingDataHandler()));
            });
        }

        [Fact]
        public void FocusTriggerReachesItsHandlerAndItsAnswerComesBack()
        {
            WithManager(new RecordingDexterity(), delegate(DexToNETManager manager, IDexToNETInstance instance)
            {
                FocusHandler handler = new FocusHandler();
                instance.AddTriggerHandler(12, handler);
                IDexToNETTriggerExecutor executor = manager.GetTriggerExecutor();
                Assert.True(executor.ExecuteFocusTrigger(12, 0));
                Assert.Equal("12/0", handler.Call);
                Assert.False(executor.ExecuteMethodTrigger(12, 0));
                Assert.False(executor.ExecuteFocusTrigger(13, 0));
                instance.RemoveTriggerHandler(12);
                Assert.False(executor.ExecuteFocusTrigger(12, 0));
            });
        }

        [Fact]
        public void QueuedDelegateRunsAfterTheCallOnThePrimaryThread()
        {
            WithManager(new RecordingDexterity(), delegate(DexToNETManager manager, IDexToNETInstance instance)
            {
                ThreadRecordingInvoker invoker = new ThreadRecordingInvoker();
                Thread worker = new Thread(delegate() { instance.QueueDelegateExecution(invoker); });
                worker.Start();
                worker.Join();
                Assert.Equal(0, invoker.ThreadId);
                for (int i = 0; i < 100 && invoker.ThreadId == 0; i++)
                {
                    Application.DoEvents();
                    Thread.Sleep(10);
                }
                Assert.Equal(ThreadRecordingInvoker.NativeThreadId(), invoker.ThreadId);
                Assert.Equal(instance.GetPrimaryThreadId(), invoker.ThreadId);
            });
        }

        [Fact]
        public void ExhaustedIndexPoolThrowsUntilAnIndexIsReleased()
        {
            WithManager(new RecordingDexterity(), delegate(DexToNETManager manager, IDexToNETInstance instance)
            {
                IDexToNETIndexManager indexes = manager.GetIndexManager();
                indexes.CreateManagedIndex("Windows", 1, 2);
                Assert.Equal(1, indexes.AcquireIndex("Windows"));
                Assert.Equal(2, instance.AcquireIndex("Windows"));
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
            Guid instanceId = Guid.Empty;
            WithManager(new RecordingDexterity(), delegate(DexToNETManager manager, IDexToNETInstance instance)
            {
                instanceId = instance.GetInstanceId();
                int slot = SlotOf(instanceId);
                Assert.InRange(slot, 0, 99);
                Assert.Same(instance, DexApplication.GetDexToNETInstance(slot));
                Assert.Same(instance, manager.GetInstanceProvider().GetInstance(instanceId.ToString()));
                Assert.Null(manager.GetInstanceProvider().GetInstance(Guid.NewGuid().ToString()));
            });
            Assert.Equal(-1, SlotOf(instanceId));
        }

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
            string folder = Path.Combine(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()), "DexToNET");
            Directory.CreateDirectory(folder);
            try
            {
                CompilerParameters parameters = new CompilerParameters(new string[] { "System.dll", typeof(HostedApplication).Assembly.Location }, Path.Combine(folder, "TestAddIn.dll"));
                CompilerResults results = new CSharpCodeProvider().CompileAssemblyFromSource(parameters, AddInSource);
                Assert.Empty(results.Errors);
                RecordingDexterity dexterity = new RecordingDexterity();
                WithManager(dexterity, delegate(DexToNETManager manager, IDexToNETInstance instance)
                {
                    IDexToNETLoader loader = manager.GetApplicationLoader();
                    loader.Load(manager.GetInstanceProvider(), folder);
                    loader.NotifyStartupComplete();
                    loader.Unload();
                });
                Assert.Equal(new object[] { "0:Startup TEST", "0:AfterStartup", "0:Shutdown" }, dexterity.Scripts.ToArray());
            }
            finally
            {
                Directory.Delete(Path.GetDirectoryName(folder), true);
            }
        }
    }
}
