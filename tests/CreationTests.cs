/*
 * Checks how classes are created from an identifier string made of a type's full name and assembly
 * name. The static constructor registers three classes with ClassFactory once, before any test
 * runs. The tests then create those classes through ComUtils, through wrappers and through the
 * IRuntimeDerive interface. They cover the in-process flag and its settings override, an
 * unregistered class, binding a wrapper to exactly one plain object, and one shared instance for
 * singleton wrappers even under two concurrent activations. The last test covers the registry keys
 * that a surrogate registration writes and later removes.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using ComStubs;
using Microsoft.Win32;
using Xunit;
using Zentevik.EvvaVex.Private.Base.Com2Dotnet.Framework;
using Zentevik.EvvaVex.Private.Base.Com2Dotnet.Ipms.Job.Queue;
using Zentevik.EvvaVex.Private.Base.Com2Dotnet.WrapperUtil;
using Zentevik.EvvaVex.Private.Base.Utilities.Brokering;
using Zentevik.EvvaVex.Private.Interfaces.Utilities;
using Zentevik.EvvaVex.Public.Exceptions;

namespace Com2Dotnet.Tests
{
    [Guid("6f1b1a52-8f0e-4d3a-9d6c-1c2b3a4d5e01")]
    public class InProcJob : JobStub { }

    /// <summary>
    /// Not registered in the static constructor, so creating it by identifier is expected to give
    /// null.
    /// </summary>
    [Guid("6f1b1a52-8f0e-4d3a-9d6c-1c2b3a4d5e02")]
    public class UnregisteredJob : JobStub { }

    [CPMSSingletonProxy, Guid("6f1b1a52-8f0e-4d3a-9d6c-1c2b3a4d5e03")]
    public class SingletonJobWrapper : ComSingletonBaseWrapper, IPMSJob { }

    [CPMSSingletonProxy, Guid("6f1b1a52-8f0e-4d3a-9d6c-1c2b3a4d5e04")]
    public class SlowSingletonJobWrapper : ComSingletonBaseWrapper, IPMSJob
    {
        /// <summary>
        /// Holds construction for 200 ms so that a second thread asking for the same singleton
        /// arrives while the first is still being built; the test then checks both get one
        /// instance.
        /// </summary>
        public SlowSingletonJobWrapper()
        {
            Thread.Sleep(200);
        }
    }

    public class CreationTests
    {
        /// <summary>
        /// Static field initializers run before the static constructor body, which works here
        /// because building the identifier needs no registration.
        /// </summary>
        private static readonly string InProcJobId = Identifier(typeof(InProcJob));

        static CreationTests()
        {
            // A static constructor runs once per test class, before any test method, so every test
            // sees these registrations.
            ClassFactory.Register(typeof(InProcJob), ClassFactory.CLSCTX_INPROC_SERVER);
            ClassFactory.Register(typeof(SingletonJobWrapper), ClassFactory.CLSCTX_INPROC_SERVER);
            ClassFactory.Register(typeof(SlowSingletonJobWrapper), ClassFactory.CLSCTX_INPROC_SERVER);
        }

        private static string Identifier(Type type)
        {
            // For InProcJob this gives "Com2Dotnet.Tests.InProcJob, " followed by the test
            // assembly's simple name, with no version or key token.
            return type.FullName + ", " + type.Assembly.GetName().Name;
        }

        // COM objects are created by identifier through the COM runtime's class registry.
        [Fact]
        public void RegisteredClassesAreCreatedInTheContextAsked()
        {
            // Registered for in-process use, the class is created when the flag is true but gives
            // null when it is false.
            Assert.IsType<InProcJob>(ComUtils.GetDecoratedClassIdentifier(InProcJobId, true));
            Assert.Null(ComUtils.GetDecoratedClassIdentifier(InProcJobId, false));
            // Within this scope, the COMOutProc setting for this identifier set to 1 lets the same
            // request with the flag false create the object.
            using (new WallSettings("COMOutProc/" + InProcJobId + "=1"))
            {
                Assert.IsType<InProcJob>(ComUtils.GetDecoratedClassIdentifier(InProcJobId, false));
            }
            // A class never passed to ClassFactory.Register yields null rather than an exception,
            // even with the flag true.
            Assert.Null(ComUtils.GetDecoratedClassIdentifier(Identifier(typeof(UnregisteredJob)), true));
        }

        [Fact]
        public void WrappersAndRuntimeDeriveUseTheCreatedObject()
        {
            JobWrapper wrapper = new JobWrapper();
            // Setting the identifier makes the wrapper create the object, which
            // GetExternalCOMObject then returns.
            wrapper.SetDecoratedClassIdentifier(InProcJobId);
            Assert.IsType<InProcJob>(wrapper.GetExternalCOMObject());

            IRuntimeDerive runtimeDerive = new ComUtils();
            // For a queue stub, the runtime info is expected to be the name CPMSJobQueue.
            Assert.Equal("CPMSJobQueue", runtimeDerive.GetRuntimeInfo(new JobQueueStub()));
            Assert.IsType<InProcJob>(runtimeDerive.GetDecoratedClassObject(InProcJobId, true));
        }

        // COM wrappers decorate one pure object each.
        [Fact]
        public void ComWrappersDecorateOnePureObject()
        {
            PureJob first = new PureJob();
            ComJobWrapper wrapper = new ComJobWrapper();
            using (TraceCapture trace = new TraceCapture())
            {
                // The second assignment is refused: the first object stays decorated, and only a
                // trace message reports the attempt.
                wrapper.SetDecoratedObject(first);
                wrapper.PureDotnetObject = new PureJob();

                Assert.Same(first, wrapper.GetDecoratedObject());
                Assert.Contains("Illegal to re-associate COM wrapper with another pure object.", trace.Text);
            }
            // Decorating also records the pairing, so the factory can find the wrapper from the
            // plain object.
            Assert.Same(wrapper, ComWrapperFactory.GetWrapperForObject(first));

            ComJobWrapper brokered = new ComJobWrapper();
            // PureJob is not registered with ClassFactory, yet the wrapper still creates it from
            // its identifier and exposes it as PureDotnetObject.
            brokered.SetDecoratedClassIdentifier(Identifier(typeof(PureJob)));
            Assert.IsType<PureJob>(brokered.PureDotnetObject);

            // An identifier that no type matches surfaces as FailException, whose inner exception
            // is the broker's creation failure.
            FailException failure = Assert.Throws<FailException>(() => new ComJobWrapper().SetDecoratedClassIdentifier("No.Such.Class"));
            Assert.IsType<BrokerObjectCreationException>(failure.InnerException);
        }

        [Fact]
        public void SingletonClassesAreOneInstanceWhenComActivatesThem()
        {
            object first = ComUtils.GetDecoratedClassIdentifier(Identifier(typeof(SingletonJobWrapper)), true);
            object second = ComUtils.GetDecoratedClassIdentifier(Identifier(typeof(SingletonJobWrapper)), true);

            Assert.IsType<SingletonJobWrapper>(first);
            Assert.Same(first, second);
            // The shared singleton instance refuses a new identifier with FailException.
            Assert.Throws<FailException>(() => ((SingletonJobWrapper)first).SetDecoratedClassIdentifier("No.Such.Class"));

            object[] activated = new object[2];
            // Two threads activate the slow singleton at once, and each writes its own array slot.
            // Join makes the other thread's result visible before the two are compared.
            Thread other = new Thread(() => activated[1] = ComUtils.GetDecoratedClassIdentifier(Identifier(typeof(SlowSingletonJobWrapper)), true));
            other.Start();
            activated[0] = ComUtils.GetDecoratedClassIdentifier(Identifier(typeof(SlowSingletonJobWrapper)), true);
            other.Join();
            Assert.Same(activated[0], activated[1]);
        }

        // Surrogate registration in the registry (Mono's registry stands in for Windows').
        [Fact]
        public void SurrogateRegistrationWritesAndRemovesTheAppId()
        {
            // Pointing Mono's registry at a fresh temporary folder makes every run start with an
            // empty registry.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Path.GetTempPath(), "com2dotnet-registry-" + Guid.NewGuid()));
            const string clsid = "{6F1B1A52-8F0E-4D3A-9D6C-1C2B3A4D5E10}", appid = "{6F1B1A52-8F0E-4D3A-9D6C-1C2B3A4D5E11}";

            using (TraceCapture trace = new TraceCapture())
            {
                // With no CLSID key under ClassesRoot, registration fails, writes the failure to
                // trace and creates nothing.
                CustomRegistration.ComRegisterFunction(true, clsid, appid, "Surrogate");
                Assert.Contains("Failed to either register/unregister the key", trace.Text);
                Assert.Null(Registry.ClassesRoot.OpenSubKey("CLSID"));
            }

            // Creating the two parent keys first lets the registration write its subkeys.
            Registry.ClassesRoot.CreateSubKey("CLSID").Close();
            Registry.ClassesRoot.CreateSubKey("AppID").Close();
            CustomRegistration.ComRegisterFunction(true, clsid, appid, "Surrogate");

            Assert.Equal(appid, Registry.ClassesRoot.OpenSubKey(@"CLSID\" + clsid).GetValue("AppID"));
            RegistryKey appidKey = Registry.ClassesRoot.OpenSubKey(@"AppID\" + appid);
            Assert.Equal("Surrogate", appidKey.GetValue(""));
            Assert.Equal("\0", appidKey.GetValue("DllSurrogate"));
            Assert.Equal(appid, appidKey.GetValue("AppID"));
            Assert.Equal("Interactive User", appidKey.GetValue("RunAs"));

            // Unregistering deletes the whole AppID key, but under the CLSID key it removes only
            // the AppID value; the CLSID key itself remains.
            CustomRegistration.ComRegisterFunction(false, clsid, appid, "Surrogate");

            Assert.Null(Registry.ClassesRoot.OpenSubKey(@"AppID\" + appid));
            Assert.Null(Registry.ClassesRoot.OpenSubKey(@"CLSID\" + clsid).GetValue("AppID"));
        }
    }
}
