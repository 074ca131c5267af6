// Stand-in for a connection point of the product's native COM components.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace ComStubs
{
    /// <summary>
    /// Keeps the sinks advised for one notify interface.
    /// </summary>
    public class ConnectionPointStub : IConnectionPoint
    {
        private const int CONNECT_E_CANNOTCONNECT = unchecked((int)0x80040202);

        private readonly IConnectionPointContainer container;
        private readonly Guid iid;
        private readonly Dictionary<int, object> sinks = new Dictionary<int, object>();
        private int lastCookie;

        internal ConnectionPointStub(IConnectionPointContainer container, Guid iid)
        {
            this.container = container;
            this.iid = iid;
        }

        internal object[] Sinks()
        {
            lock (sinks)
            {
                return sinks.OrderBy(entry => entry.Key).Select(entry => entry.Value).ToArray();
            }
        }

        public void GetConnectionInterface(out Guid pIID)
        {
            pIID = iid;
        }

        public void GetConnectionPointContainer(out IConnectionPointContainer ppCPC)
        {
            ppCPC = container;
        }

        /// <summary>
        /// Advises a sink that implements the notify interface; refuses others as COM does.
        /// </summary>
        public void Advise(object pUnkSink, out int pdwCookie)
        {
            using (InterfacePointer sink = new InterfacePointer(pUnkSink, iid))
            {
                if (sink.Pointer == IntPtr.Zero)
                {
                    throw new COMException("Sink does not implement " + iid, CONNECT_E_CANNOTCONNECT);
                }
            }
            lock (sinks)
            {
                pdwCookie = ++lastCookie;
                // Stores the sink object itself, whereas a native COM connection point keeps the
                // interface pointer it queried.
                sinks[pdwCookie] = pUnkSink;
            }
        }

        public void Unadvise(int dwCookie)
        {
            lock (sinks)
            {
                if (!sinks.Remove(dwCookie))
                {
                    throw new COMException("Unknown cookie " + dwCookie, ComponentStub.CONNECT_E_NOCONNECTION);
                }
            }
        }

        public void EnumConnections(out IEnumConnections ppEnum)
        {
            throw new NotSupportedException();
        }
    }
}
