/*
 * Tests the COM bridge helpers in ComUtils and UtilityConversion: turning HRESULTs into product
 * exceptions and back, GUID checks, error logging, COM identity and reference counting, entry and
 * exit tracing, and array conversion. Tracing tests wrap the code under test in a TraceCapture
 * scope and read its Text, and switch tracing on with a WallSettings scope. Identity tests build
 * their checks as a lambda returning one joined string, which RunOn runs on a new thread of a
 * chosen apartment.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using ComStubs;
using Xunit;
using Zentevik.EvvaVex.Private.Base.Com2Dotnet.Framework;
using Zentevik.EvvaVex.Private.Base.Com2Dotnet.WrapperUtil;
using Zentevik.EvvaVex.Private.Base.Utilities.Config;
using Zentevik.EvvaVex.Public.Exceptions;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.Bulk;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;

namespace Com2Dotnet.Tests
{
    /// <summary>
    /// Empty IBulkData implementation, so the conversion test has a bulk data object that needs no
    /// COM stub.
    /// </summary>
    public class PureBulkData : IBulkData { }

    public class ComUtilsTests
    {
        /// <summary>
        /// Expected HRESULT when a .NET exception with no product mapping is turned into a
        /// COMException.
        /// </summary>
        private const int E_FAIL = -2147467259;

        // HRESULTs of COM calls become product exceptions and back.
        [Theory]
        [InlineData(E_FAIL, typeof(FailException), typeof(FailException))]
        [InlineData(-2147188216, typeof(CancelledException), typeof(FailException))]
        [InlineData(-2147188222, typeof(OutAlreadyPresentException), typeof(OutAlreadyPresentException))]
        [InlineData(-2147188219, typeof(InConstraintException), typeof(InConstraintException))]
        [InlineData(-2147188221, typeof(InProtectedException), typeof(InProtectedException))]
        [InlineData(-2147188223, typeof(NoConnectionException), typeof(NoConnectionException))]
        [InlineData(-2147188220, typeof(NotEnoughResourcesException), typeof(NotEnoughResourcesException))]
        [InlineData(-2147188224, typeof(NotPresentException), typeof(NotPresentException))]
        [InlineData(-2147188218, typeof(WrongVersionException), typeof(FailException))]
        public void HresultsAndProductExceptionsTranslateBothWays(int hresult, Type productException, Type screenedException)
        {
            // Each row gives an HRESULT, the exception ParseException must make of it, and what
            // ScreenHresultAndThrowException throws. For the cancelled and wrong version rows the
            // screened type is FailException, not the parsed type.
            COMException comException = new COMException("from COM", hresult);
            // The parsed exception must keep the original COMException as its InnerException.
            Exception parsed = ComUtils.ParseException(comException);
            Assert.IsType(productException, parsed);
            Assert.Same(comException, parsed.InnerException);

            // Reflection calls the (string, Exception) constructor with a null cause. Parsing the
            // product exception must give back a COMException with the row's HRESULT, so every row
            // round-trips.
            Exception back = ComUtils.ParseException((Exception)Activator.CreateInstance(productException, "from .NET", null));
            Assert.Equal(hresult, Assert.IsType<COMException>(back).ErrorCode);

            // Record.Exception catches the throw, so the test checks its type instead of failing.
            Assert.IsType(screenedException, Record.Exception(() => ComUtils.ScreenHresultAndThrowException(hresult)));
        }

        [Fact]
        public void UnknownErrorsBecomeFailures()
        {
            // An HRESULT outside the table becomes FailException, an unmapped .NET exception
            // becomes E_FAIL, null gives null, and HRESULT zero returns without throwing.
            Assert.IsType<FailException>(ComUtils.ParseException(new COMException("odd", unchecked((int)0x80070005))));
            Assert.Equal(E_FAIL, Assert.IsType<COMException>(ComUtils.ParseException(new InvalidOperationException())).ErrorCode);
            Assert.Null(ComUtils.ParseException(null));
            ComUtils.ScreenHresultAndThrowException(0);
        }

        [Fact]
        public void GuidChecksAndNotPresentThrow()
        {
            // Equal GUIDs pass silently; different ones throw ArgumentException.
            ComUtils.CheckGUIDAndThrowException(ComUtils.IPMSJobGuid, ComUtils.IPMSJobGuid);
            Assert.Throws<ArgumentException>(() => ComUtils.CheckGUIDAndThrowException(ComUtils.IPMSJobGuid, ComUtils.IPMSJobQueueGuid));

            // The thrown COMException must parse as NotPresentException, and a second call must
            // throw a new instance.
            COMException notPresent = Assert.Throws<COMException>(() => ComUtils.ThrowNotPresentCOMException());
            Assert.IsType<NotPresentException>(ComUtils.ParseException(notPresent));
            Assert.NotSame(notPresent, Assert.Throws<COMException>(() => ComUtils.ThrowNotPresentCOMException()));
        }

        [Fact]
        public void UnexpectedErrorsAreLoggedWithTheirCauses()
        {
            using (TraceCapture trace = new TraceCapture())
            {
                // The nested cause checks that the log also records the inner exception's type and
                // message.
                FailException failure = new FailException("outer failure", new InvalidOperationException("inner cause"));

                // With true, the result is a COMException that keeps the outer message and wraps
                // the original failure, and the trace gets an ERROR line.
                Exception returned = ComUtils.LogUnexpectedError(failure, true);

                COMException comException = Assert.IsType<COMException>(returned);
                Assert.Equal("outer failure", comException.Message);
                Assert.Same(failure, comException.InnerException);
                Assert.Contains("ERROR UNKNOWN(71200.0): Error thrown by underlying implementation.  Zentevik.EvvaVex.Public.Exceptions.FailException: outer failure", trace.Text);
                Assert.Contains("System.InvalidOperationException: inner cause", trace.Text);
            }
        }

        // Identity answers are the same on an MTA thread and on an STA thread.
        [Fact]
        public void IdentityAnswersAreTheSameOnMtaAndStaThreads()
        {
            // Two wrappers share one stub and a third wraps another, so wrapper Equals and
            // GetHashCode are checked against the identity of the wrapped object.
            JobStub job = new JobStub();
            JobStub otherJob = new JobStub();
            JobWrapper wrapper = new JobWrapper();
            wrapper.SetExternalCOMObject(job);
            JobWrapper secondWrapper = new JobWrapper();
            secondWrapper.SetExternalCOMObject(job);
            JobWrapper otherWrapper = new JobWrapper();
            otherWrapper.SetExternalCOMObject(otherJob);

            Func<string> answers = () =>
            {
                // These identity pointers hold references that the lambda releases on the same
                // thread before it returns.
                IntPtr identity = ComUtils.GetIUnknownForObjectForIdentity(job);
                IntPtr[] identities = new IntPtr[2];
                ComUtils.GetIUnknownForObjectsForIdentity(new object[] { job, otherJob }, 2, identities);
                // Answers are joined in a fixed order of 14 values, and only the first reports the
                // apartment. The last checks that a one-slot target array with count 2 throws
                // IndexOutOfRangeException.
                string text = string.Join(" ",
                    Thread.CurrentThread.GetApartmentState() == ApartmentState.STA,
                    ComUtils.CheckObjectIsSame(job, job), ComUtils.CheckObjectIsSame(job, otherJob),
                    ComUtils.SupportsInterface(job, ComUtils.IPMSJobGuid), ComUtils.SupportsInterface(job, ComUtils.IPMSJobQueueGuid),
                    ComUtils.SupportsInterface(identity, ComUtils.IPMSJobGuid), ComUtils.SupportsInterface(identity, ComUtils.IPMSPerformerGuid),
                    identities[0] == identity, identities[1] != identity,
                    ComUtils.GetHashCode(job) == wrapper.GetHashCode(), ComUtils.GetHashCode(otherJob) == wrapper.GetHashCode(),
                    wrapper.Equals(secondWrapper), wrapper.Equals(otherWrapper),
                    Record.Exception(() => ComUtils.GetIUnknownForObjectsForIdentity(new object[] { job, otherJob }, 2, new IntPtr[1])) is IndexOutOfRangeException);
                // Releases the single pointer, then the first two slots of the array.
                ComUtils.ReleaseForIdentity(identity);
                ComUtils.ReleaseForIdentity(identities, 2);
                return text;
            };

            // The two expected strings differ only in their first word, so every identity answer
            // matches across apartments.
            Assert.Equal("False True False True False True False True True True False True False True", RunOn(ApartmentState.MTA, answers));
            Assert.Equal("True True False True False True False True True True False True False True", RunOn(ApartmentState.STA, answers));
        }

        [Fact]
        public void ReleaseForIdentityReleasesOnlyTheCountAsked()
        {
            JobStub job = new JobStub();
            Func<string> answers = () =>
            {
                IntPtr[] identities = new IntPtr[2];
                ComUtils.GetIUnknownForObjectsForIdentity(new object[] { job, job }, 2, identities);
                // Both slots hold the same object's IUnknown, so they share one count r. AddRef
                // returns r+1; releasing one slot leaves r, and Marshal.Release returns r-1. A
                // difference of 2 shows that count 1 released only one slot; releasing both would
                // give 3.
                int held = Marshal.AddRef(identities[1]);
                ComUtils.ReleaseForIdentity(identities, 1);
                int left = Marshal.Release(identities[1]);
                // Drops the second slot's reference, which the count-1 call left in place.
                ComUtils.ReleaseForIdentity(identities[1]);
                return (held - left).ToString();
            };

            Assert.Equal("2", RunOn(ApartmentState.STA, answers));
        }

        /// <summary>
        /// Apartment state must be set before Start. Join makes the result written on the worker
        /// thread visible here.
        /// </summary>
        private static string RunOn(ApartmentState apartment, Func<string> answers)
        {
            string result = null;
            Thread thread = new Thread(() => result = answers());
            thread.SetApartmentState(apartment);
            thread.Start();
            thread.Join();
            return result;
        }

        // Call tracing follows the flag files and the COMCALLSTRACER switch of the Wall.
        [Fact]
        public void EntryExitLoggingFollowsFlagFilesAndTheTracerSwitch()
        {
            // A name gets a <name>_ison or <name>_isoff flag file. The random tag keeps names
            // unique in the shared directory.
            Directory.CreateDirectory(SystemConstants.debugOnOffPath);
            string tag = Guid.NewGuid().ToString("N");
            string flagged = "IPMSFlagged" + tag, plain = "IPMSPlain" + tag, traced = "IPMSTraced" + tag, silenced = "IPMSSilenced" + tag;
            string isOn = Path.Combine(SystemConstants.debugOnOffPath, flagged + "_ison");
            string isOff = Path.Combine(SystemConstants.debugOnOffPath, silenced + "_isoff");
            File.WriteAllText(isOn, "");
            File.WriteAllText(isOff, "");
            try
            {
                // flagged has an _ison file and plain has none. Under the tracer switch, traced is
                // on without a file, but silenced's _isoff file still turns it off.
                Assert.True(ComUtils.EntryExitLogging(flagged));
                Assert.False(ComUtils.EntryExitLogging(plain));
                using (new WallSettings("COMCALLSTRACER=true"))
                {
                    Assert.True(ComUtils.EntryExitLogging(traced));
                    Assert.False(ComUtils.EntryExitLogging(silenced));
                }
            }
            finally
            {
                // Removes the flag files even when an assertion fails.
                File.Delete(isOn);
                File.Delete(isOff);
            }
        }

        [Fact]
        public void EntryAndExitAreTracedWhenTheTracerIsOn()
        {
            using (TraceCapture trace = new TraceCapture())
            {
                // Without the switch, nothing is traced. With COMCALLSTRACER set to on, the trace
                // shows the method name after its last dot and the assembly name cut at the comma.
                ComUtils.LogEntry("Some.Assembly, Version=1.0.0.0", "SomeClass", "IPMSJobNotify.onJobChanged");
                Assert.Equal("", trace.Text);

                using (new WallSettings("COMCALLSTRACER=on"))
                {
                    ComUtils.LogEntry("Some.Assembly, Version=1.0.0.0", "SomeClass", "IPMSJobNotify.onJobChanged");
                    // Passing an exception makes the exit line report that the method exited with
                    // an exception.
                    ComUtils.LogExit("Some.Assembly, Version=1.0.0.0", "SomeClass", "IPMSJobNotify.onJobChanged", new FailException());
                }
                Assert.Contains("INFO COMCALLSTRACER(71200.2):  Entring the method: onJobChanged", trace.Text);
                Assert.Contains("Contained Assembly: Some.Assembly  Generated Class: SomeClass", trace.Text);
                Assert.Contains("----  EXITED WITH EXCEPTION OCCURED IN METHOD   ----", trace.Text);
            }
        }

        // Arrays of pure objects for COM friendly calls.
        [Fact]
        public void ArraysAreConvertedToPureInterfaces()
        {
            PureDataObject first = new PureDataObject(), second = new PureDataObject();
            IDataObject[] dataObjects = new IDataObject[2];
            // Only the first count elements are copied, so the third object is ignored.
            UtilityConversion.GetDataObjectArray(new object[] { first, second, new PureDataObject() }, 2, dataObjects);
            Assert.Equal(new IDataObject[] { first, second }, dataObjects);

            PureBulkData bulk = new PureBulkData();
            IBulkData[] bulkData = new IBulkData[1];
            UtilityConversion.GetBulkDataArray(new object[] { bulk }, 1, bulkData);
            Assert.Same(bulk, bulkData[0]);

            IBulkData[] untouched = new IBulkData[1];
            // An object that does not implement IBulkData leaves its slot null instead of
            // throwing.
            UtilityConversion.GetBulkDataArray(new object[] { first }, 1, untouched);
            Assert.Null(untouched[0]);
        }
    }
}
