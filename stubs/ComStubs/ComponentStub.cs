// Stand-in for the product's native COM components (jobs, queues, performers, data objects ...),
// which this machine does not have: a component that sources notify interfaces through
// IConnectionPointContainer, as the product's components do.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace ComStubs
{
    /// <summary>
    /// A COM component that sources the notify interfaces given; Fire calls one notify method on the advised sinks.
    /// </summary>
    public class ComponentStub : IConnectionPointContainer
    {
        internal const int CONNECT_E_NOCONNECTION = unchecked((int)0x80040200);

        private readonly Dictionary<Guid, ConnectionPointStub> connectionPoints = new Dictionary<Guid, ConnectionPointStub>();

        public ComponentStub(params Guid[] sourcedIids)
        {
            // A native component lives while its server holds it, so the last reference to it is never
            // released by a .NET finalizer. Keep that true of this managed stand-in: Mono aborts when the
            // last reference to a managed object's COM callable wrapper is released on the finalizer thread.
            Marshal.GetIUnknownForObject(this);

            foreach (Guid iid in sourcedIids)
            {
                connectionPoints[iid] = new ConnectionPointStub(this, iid);
            }
        }

        /// <summary>
        /// Calls the notify method on every sink advised for the notify interface TNotify.
        /// </summary>
        public void Fire<TNotify>(Action<TNotify> notify)
        {
            foreach (object sink in connectionPoints[typeof(TNotify).GUID].Sinks())
            {
                notify((TNotify)sink);
            }
        }

        /// <summary>
        /// Number of sinks advised for a notify interface.
        /// </summary>
        public int SinkCount(Guid iid)
        {
            return connectionPoints[iid].Sinks().Length;
        }

        public void EnumConnectionPoints(out IEnumConnectionPoints ppEnum)
        {
            throw new NotSupportedException();
        }

        public void FindConnectionPoint(ref Guid riid, out IConnectionPoint ppCP)
        {
            ConnectionPointStub connectionPoint;
            if (!connectionPoints.TryGetValue(riid, out connectionPoint))
            {
                throw new COMException("No connection point for " + riid, CONNECT_E_NOCONNECTION);
            }
            ppCP = connectionPoint;
        }
    }
}
