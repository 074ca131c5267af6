/*
 * Forwards transient nested data object added, removed and changed notifications from .NET
 * handlers to COM callback delegates. A .NET source subscribes one of the handlers exposed by the
 * Adopted properties, each of which is built once on first read. When one fires, its On method
 * keeps only the first tag and a single inner object and passes them to Notify with a kind code.
 * Notify obtains interface pointers for the outer and inner objects, calls the COM delegate set
 * for that kind, if any, and releases the pointers in a finally block.
 */
using System;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Public.Exceptions;

namespace Zentevik.EvvaVex.Private.Base.Com2Dotnet.Framework.NotificationAdapters
{
    /// <summary>
    /// This class is used to adopt the NestedDataObjectTransientAdded, NestedDataObjectTransientChanged and
    /// NestedDataObjectTransientRemoved events of the COM world into .Net events.
    /// </summary>
    public class NestedDataObjectTransientNotifyAdapter : MarshalByRefObject
	{
		/// <summary>
		/// Private kind codes that link each On method to its COM delegate inside Notify's switch.
		/// </summary>
		private const int nestedDataObjectTransientAdded = 0;
		private const int nestedDataObjectTransientRemoved = 1;
		private const int nestedDataObjectTransientChanged = 2;
		
		/// <summary>
		/// Delegate variables
		/// </summary>
		private COMNestedDataObjectTransientEventHandler nestedDataObjectTransientAddedDelegate;
		/// <summary>
		/// When a callback is left null, the notification for that kind is dropped after the
		/// pointers are obtained.
		/// </summary>
		private COMNestedDataObjectTransientEventHandler nestedDataObjectTransientChangedDelegate;
		private COMNestedDataObjectTransientEventHandler nestedDataObjectTransientRemovedDelegate;

		/// <summary>
		/// The objects containing callback delegates
		/// </summary>
		public COMNestedDataObjectTransientEventHandler NestedDataObjectTransientAddedDelegate 
		{
			get
			{
				return nestedDataObjectTransientAddedDelegate;
			}
			set
			{
				nestedDataObjectTransientAddedDelegate = value;
			}
		}
		
		public COMNestedDataObjectTransientEventHandler NestedDataObjectTransientChangedDelegate 
		{
			get
			{
				return nestedDataObjectTransientChangedDelegate;
			}
			set
			{
				nestedDataObjectTransientChangedDelegate = value;
			}
		}
		
		public COMNestedDataObjectTransientEventHandler NestedDataObjectTransientRemovedDelegate 
		{
			get
			{
				return nestedDataObjectTransientRemovedDelegate;
			}
			set
			{
				nestedDataObjectTransientRemovedDelegate = value;
			}
		}

		/// <summary>
		/// The handlers are of the non-transient NestedDataObjectEventHandler type, so the
		/// transient On methods must keep its parameter list.
		/// </summary>
		private NestedDataObjectEventHandler innerNestedDataObjectTransientAddedEvent;
		public NestedDataObjectEventHandler AdoptedNestedDataObjectTransientAddedEvent
		{
			get
			{
				if (innerNestedDataObjectTransientAddedEvent == null)
					innerNestedDataObjectTransientAddedEvent=new NestedDataObjectEventHandler(this.OnNestedDataObjectTransientAdded);
				return innerNestedDataObjectTransientAddedEvent;
			}
		}
		
		private NestedDataObjectEventHandler innerNestedDataObjectTransientRemovedEvent;
		public NestedDataObjectEventHandler AdoptedNestedDataObjectTransientRemovedEvent
		{
			get
			{
				if (innerNestedDataObjectTransientRemovedEvent == null)
					innerNestedDataObjectTransientRemovedEvent=new NestedDataObjectEventHandler(this.OnNestedDataObjectTransientRemoved);
				return innerNestedDataObjectTransientRemovedEvent;
			}
		}
		
		private NestedDataObjectEventHandler innerNestedDataObjectTransientChangedEvent;
		public NestedDataObjectEventHandler AdoptedNestedDataObjectTransientChangedEvent
		{
			get
			{
				if (innerNestedDataObjectTransientChangedEvent == null)
					innerNestedDataObjectTransientChangedEvent=new NestedDataObjectEventHandler(this.OnNestedDataObjectTransientChanged);
				return innerNestedDataObjectTransientChangedEvent;
			}
		}
		
		/// <summary>
		/// The tag comes from tags[0] and the inner object from innerObjects[0][1]. Input shorter
		/// than that throws an index exception here, outside Notify's try block.
		/// </summary>
		public void OnNestedDataObjectTransientAdded(IDataObject outerObject, uint[] tags, IDataObject[][] innerObjects)
		{
			// Cast of a uint tag to int: values up to 2147483647 keep their value, and larger ones
			// wrap to negatives in an unchecked context.
			Notify( outerObject, (int) tags[0], innerObjects [0] [1], nestedDataObjectTransientAdded );
		}

		public void OnNestedDataObjectTransientRemoved(IDataObject outerObject, uint[] tags, IDataObject[][] innerObjects)
		{
			Notify( outerObject, (int) tags[0], innerObjects [0] [1], nestedDataObjectTransientRemoved );
		}

		public void OnNestedDataObjectTransientChanged(IDataObject outerObject, uint[] tags, IDataObject[][] innerObjects)
		{
			Notify( outerObject, (int) tags[0], innerObjects [0] [1], nestedDataObjectTransientChanged );
		}

		/// <summary>
		/// Common path for the three transient kinds. Conversion, the delegate call and the release
		/// all happen inside one try/finally, so a failing delegate still leads to release.
		/// </summary>
		private void Notify(object outerObject, int tag, object innerObject, int type)
		{
			Exception err = null;
			// Tracing is switched per interface name, so this adapter can be logged separately
			// from the non-transient one.
			bool tracing = ComUtils.EntryExitLogging("IPMSNestedDataObjectTransientEvents");
			IntPtr pOuterObjectAsKnownToComLib = IntPtr.Zero;
			IntPtr pInnerObjectAsKnownToComLib = IntPtr.Zero;
					
			try
			{
				if (tracing)
					ComUtils.LogEntry(this.GetType().Assembly.FullName,this.GetType().Name, "IPMSNestedDataObjectTransientEvents.OnNestedDataObjectTransientChanged");

				// Converts both objects on every call, before the delegate null check in the
				// switch.
				ComUtils.returnPureAsRequestedCOMInterface(outerObject, ComUtils.IPMSDataObjectGuid, out pOuterObjectAsKnownToComLib);
				ComUtils.returnPureAsRequestedCOMInterface(innerObject, ComUtils.IPMSDataObjectGuid, out pInnerObjectAsKnownToComLib);

				// A type value outside 0 to 2 matches no case and falls through silently.
				switch (type)
				{
					case nestedDataObjectTransientAdded:
						if (nestedDataObjectTransientAddedDelegate != null)
						{
							nestedDataObjectTransientAddedDelegate(ref ComUtils.IPMSDataObjectGuid, pOuterObjectAsKnownToComLib, tag, ref ComUtils.IPMSDataObjectGuid, pInnerObjectAsKnownToComLib);
						}
						break;

					case nestedDataObjectTransientRemoved:
						if (nestedDataObjectTransientRemovedDelegate != null)
						{
							nestedDataObjectTransientRemovedDelegate(ref ComUtils.IPMSDataObjectGuid, pOuterObjectAsKnownToComLib, tag, ref ComUtils.IPMSDataObjectGuid, pInnerObjectAsKnownToComLib);
						}
						break;

					case nestedDataObjectTransientChanged:
						if (nestedDataObjectTransientChangedDelegate != null)
						{
							nestedDataObjectTransientChangedDelegate(ref ComUtils.IPMSDataObjectGuid, pOuterObjectAsKnownToComLib, tag, ref ComUtils.IPMSDataObjectGuid, pInnerObjectAsKnownToComLib);
						}

						break;
				}
			}
			catch(Exception e)
			{
				// Any exception, including one from the COM delegate, ends here. It is not
				// rethrown, so the caller of the .NET handler always returns normally.
				err = ComUtils.ParseException( e );
			}
			finally
			{
				if (tracing)
					ComUtils.LogExit(this.GetType().Assembly.FullName, this.GetType().Name, "IPMSNestedDataObjectTransientEvents.OnNestedDataObjectTransientChanged", err);

				// The two releases run whether or not a delegate was called or an exception
				// occurred.
				ComUtils.Release(pOuterObjectAsKnownToComLib);
				ComUtils.Release(pInnerObjectAsKnownToComLib);
			}
		}
	}
}
