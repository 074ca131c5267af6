using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using Xunit;
using Zentevik.EvvaVex.Private.Interfaces.Utilities.Wrapper;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Public.Interfaces.Job.Performer;
using Zentevik.EvvaVex.Public.Interfaces.Job.Queue;
using Zentevik.EvvaVex.Public.Interfaces.Job.Scheduler;
using Zentevik.EvvaVex.Public.Interfaces.Job.Service;

// Wall settings, flag files, Trace listeners and the wrapper caches are process-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Com2Dotnet.Tests
{
    // Pure .NET objects as a caller of the framework has them.
    public class PureJob : IJob { }
    public class PureJobQueue : IJobQueue { }
    public class PureJobScheduler : IJobScheduler { }
    public class PurePerformer : IPerformer { }
    public class PureServiceStatus : IServiceStatus { }
    public class PureDataObject : IDataObject { }
    public class PureValue : IDataAttributeValue { }

    internal static class Com
    {
        /// <summary>
        /// The pure object behind the COM wrapper that a pointer handed to COM points to.
        /// </summary>
        public static object PureBehind(IntPtr pointer)
        {
            // For a pointer made from a .NET object, GetObjectForIUnknown gives back that managed
            // object, here the COM wrapper; a pointer to any other object fails the cast.
            return ((IComWrapper)Marshal.GetObjectForIUnknown(pointer)).PureDotnetObject;
        }

        /// <summary>
        /// The COM object behind a pure .NET wrapper.
        /// </summary>
        public static object ComBehind(object wrapper)
        {
            return ((IDotnetWrapper)wrapper).GetExternalCOMObject();
        }
    }

    /// <summary>
    /// Writes the Wall settings file for the time of a test.
    /// </summary>
    internal sealed class WallSettings : IDisposable
    {
        /// <summary>
        /// One path per process: every instance writes and deletes the same file, and the Guid
        /// keeps concurrent test runs apart.
        /// </summary>
        private static readonly string file = Path.Combine(Path.GetTempPath(), "com2dotnet-tests-" + Guid.NewGuid() + ".wall");

        public WallSettings(params string[] lines)
        {
            // Dispose deletes the file but leaves this variable set.
            Environment.SetEnvironmentVariable("EVVAVEX_WALL", file);
            File.WriteAllLines(file, lines);
        }

        public void Dispose()
        {
            File.Delete(file);
        }
    }

    /// <summary>
    /// Captures what is written through System.Diagnostics.Trace.
    /// </summary>
    internal sealed class TraceCapture : TraceListener
    {
        private readonly StringBuilder text = new StringBuilder();

        public TraceCapture()
        {
            // Capture starts on construction; the listener stays in the process-wide list until
            // disposed, so it belongs in a using block.
            Trace.Listeners.Add(this);
        }

        public string Text
        {
            get { return text.ToString(); }
        }

        public override void Write(string message)
        {
            text.Append(message);
        }

        public override void WriteLine(string message)
        {
            text.AppendLine(message);
        }

        protected override void Dispose(bool disposing)
        {
            Trace.Listeners.Remove(this);
            base.Dispose(disposing);
        }
    }
}
