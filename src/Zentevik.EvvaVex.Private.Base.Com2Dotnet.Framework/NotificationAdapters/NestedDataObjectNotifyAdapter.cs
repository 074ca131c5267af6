/*
 * Forwards nested data object added, removed and changed notifications from .NET handlers to COM
 * callback delegates. A .NET source subscribes the handler returned by one of the Adopted
 * properties. When that handler fires, the matching On method reduces its arguments to one tag and
 * one inner object and hands them to Notify with a kind code. Notify turns the outer and inner
 * objects into interface pointers, calls the COM delegate stored for that kind if one is set, and
 * releases both pointers.
 */
using System;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Public.Exceptions;

namespace Zentevik.EvvaVex.Private.Base.Com2Dotnet.Framework.NotificationAdapters
{
    /// <summary>
    /// This class is used to adopt the NestedDataObjectAdded, NestedDataObjectChanged and
    /// NestedDataObjectRemoved events of the COM world into .Net events.
    /// </summary>
	public class NestedDataObjectNotifyAdapter : MarshalByRefObject
	{
		/// <summary>
		/// Kind codes that the On methods pass to Notify to pick which COM delegate to call; they
		/// only need to differ from each other.
		/// </summary>
		private const int nestedDataObjectAdded = 0;
		private const int nestedDataObjectRemoved = 1;
		private const int nestedDataObjectChanged = 2;
		
		/// <summary>
		/// Delegate variables
		/// </summary>
		private COMNestedDataObjectEventHandler nestedDataObjectAddedDelegate;
		/// <summary>
		/// Each kind has its own COM callback; a null field means nobody is listening on the COM
		/// side, and Notify then skips the call.
		/// </summary>
		private COMNestedDataObjectEventHandler nestedDataObjectChangedDelegate;
		private COMNestedDataObjectEventHandler nestedDataObjectRemovedDelegate;
		
		/// <summary>
		/// The objects containing callback delegates
		/// </summary>
		public COMNestedDataObjectEventHandler NestedDataObjectAddedDelegate 
		{
			get
			{
				return nestedDataObjectAddedDelegate;
			}
			set
			{
				nestedDataObjectAddedDelegate = value;
			}
		}

		public COMNestedDataObjectEventHandler NestedDataObjectChangedDelegate 
		{
			get
			{
				return nestedDataObjectChangedDelegate;
			}
			set
			{
				nestedDataObjectChangedDelegate = value;
			}
		}

		public COMNestedDataObjectEventHandler NestedDataObjectRemovedDelegate 
		{
			get
			{
				return nestedDataObjectRemovedDelegate;
			}
			set
			{
				nestedDataObjectRemovedDelegate = value;
			}
		}

		/// <summary>
		/// Created on first read and cached, so every read returns the same delegate instance,
		/// which lets a caller unsubscribe with the value it subscribed.
		/// </summary>
		private NestedDataObjectEventHandler innerNestedDataObjectAddedEvent;
		public NestedDataObjectEventHandler AdoptedNestedDataObjectAddedEvent
		{
			get
			{
				if (innerNestedDataObjectAddedEvent == null)
					innerNestedDataObjectAddedEvent=new NestedDataObjectEventHandler(this.OnNestedDataObjectAdded);
				return innerNestedDataObjectAddedEvent;
			}
		}

		private NestedDataObjectEventHandler innerNestedDataObjectRemovedEvent;
		public NestedDataObjectEventHandler AdoptedNestedDataObjectRemovedEvent
		{
			get
			{
				if (innerNestedDataObjectRemovedEvent == null)
					innerNestedDataObjectRemovedEvent=new NestedDataObjectEventHandler(this.OnNestedDataObjectRemoved);
				return innerNestedDataObjectRemovedEvent;
			}
		}

		private NestedDataObjectEventHandler innerNestedDataObjectChangedEvent;
		public NestedDataObjectEventHandler AdoptedNestedDataObjectChangedEvent
		{
			get
			{
				if (innerNestedDataObjectChangedEvent == null)
					innerNestedDataObjectChangedEvent=new NestedDataObjectEventHandler(this.OnNestedDataObjectChanged);
				return innerNestedDataObjectChangedEvent;
			}
		}

		/// <summary>
		/// Only tags[0] and innerObjects[0][1] are forwarded. An empty tags array, an empty first
		/// row or a row with fewer than two entries throws before Notify runs, so nothing is logged
		/// or released.
		/// </summary>
		public void OnNestedDataObjectAdded(IDataObject outerObject, uint[] tags, IDataObject[][] innerObjects)
		{
			// The uint tag is cast to int. In an unchecked context 4294967295 becomes -1 on the
			// COM side.
			Notify( outerObject, (int) tags[0], innerObjects [0] [1], nestedDataObjectAdded );
		}

		public void OnNestedDataObjectRemoved(IDataObject outerObject, uint[] tags, IDataObject[][] innerObjects)
		{
			Notify( outerObject, (int) tags[0], innerObjects [0] [1], nestedDataObjectRemoved );
		}

		public void OnNestedDataObjectChanged(IDataObject outerObject, uint[] tags, IDataObject[][] innerObjects)
		{
			Notify( outerObject, (int) tags[0], innerObjects [0] [1], nestedDataObjectChanged );
		}

		/// <summary>
		/// Shared by all three On methods. The type argument selects the delegate, and a value
		/// matching no constant converts and releases the pointers without calling anything.
		/// </summary>
		private void Notify(object outerObject, int tag, object innerObject, int type)
		{
			Exception err = null;
			// Decides once per call whether entry and exit are logged, and LogExit below uses the
			// same flag.
			bool tracing = ComUtils.EntryExitLogging("IPMSNestedDataObjectEvents");
            IntPtr pOuterObjectAsKnownToComLib = IntPtr.Zero;
			IntPtr pInnerObjectAsKnownToComLib = IntPtr.Zero;
					
			try
			{
				if (tracing)
					ComUtils.LogEntry(this.GetType().Assembly.FullName,this.GetType().Name, "IPMSNestedDataObjectEvents.OnNestedDataObjectChanged");

				// Both pointers are obtained before the switch, even when no delegate is set for
				// the kind. The GUID passed here is the same one passed by ref to the delegate.
				ComUtils.returnPureAsRequestedCOMInterface(outerObject, ComUtils.IPMSDataObjectGuid, out pOuterObjectAsKnownToComLib);
				ComUtils.returnPureAsRequestedCOMInterface(innerObject, ComUtils.IPMSDataObjectGuid, out pInnerObjectAsKnownToComLib);

				switch (type)
				{
					case nestedDataObjectAdded:
						if (nestedDataObjectAddedDelegate != null)
						{
							nestedDataObjectAddedDelegate(ref ComUtils.IPMSDataObjectGuid, pOuterObjectAsKnownToComLib, tag, ref ComUtils.IPMSDataObjectGuid, pInnerObjectAsKnownToComLib);
						}
						break;

					case nestedDataObjectRemoved:
						if (nestedDataObjectRemovedDelegate != null)
						{
							nestedDataObjectRemovedDelegate(ref ComUtils.IPMSDataObjectGuid, pOuterObjectAsKnownToComLib, tag, ref ComUtils.IPMSDataObjectGuid, pInnerObjectAsKnownToComLib);
						}
						break;

					case nestedDataObjectChanged:
						if (nestedDataObjectChangedDelegate != null)
						{
							nestedDataObjectChangedDelegate(ref ComUtils.IPMSDataObjectGuid, pOuterObjectAsKnownToComLib, tag, ref ComUtils.IPMSDataObjectGuid, pInnerObjectAsKnownToComLib);
						}
						break;
				}
			}
			catch(Exception e)
			{
				// The converted exception is not rethrown. It is only handed to LogExit when
				// tracing is on, so the .NET event raiser never sees a failure.
				err = ComUtils.ParseException( e );
			}
			finally
			{
				if (tracing)
					ComUtils.LogExit(this.GetType().Assembly.FullName, this.GetType().Name, "IPMSNestedDataObjectEvents.OnNestedDataObjectChanged", err);

				// Runs on success and on failure, so a pointer obtained before an exception is
				// still released.
				ComUtils.Release(pOuterObjectAsKnownToComLib);
				ComUtils.Release(pInnerObjectAsKnownToComLib);
			}
		}
	}
}
