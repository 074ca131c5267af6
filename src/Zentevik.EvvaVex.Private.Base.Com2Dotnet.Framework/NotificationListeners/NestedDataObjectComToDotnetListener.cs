using System;

using Zentevik.EvvaVex.Public.Exceptions;
using Zentevik.EvvaVex.Private.Base.Com2Dotnet;
using Zentevik.EvvaVex.Private.Base.Com2Dotnet.Ipms.DataAccess.DataObject;
using Zentevik.EvvaVex.Private.Interfaces;
using Zentevik.EvvaVex.Private.Base.Utilities;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;

namespace Zentevik.EvvaVex.Private.Base.Com2Dotnet.Framework.NotificationListeners
{
	/// <summary>
	/// NotificationListener to receive notifications from COM component.
	/// </summary>
	/// <remarks>
	/// <para>
	/// Do not instantiate this class.
	/// </para>
	/// </remarks>
	public class NestedDataObjectComToDotnetListener : ConnectionPointSinkSubscriber, IPMSNestedDataObjectNotify
	{
		#region constants

		// determines the type of call
		private const int NESTEDDATAOBJECT_ADDED = 0;
		/// <summary>
		/// Notify picks a handler by these values. A value outside 0 to 2 matches no case and does
		/// nothing.
		/// </summary>
		private const int NESTEDDATAOBJECT_REMOVED = 1;
		private const int NESTEDDATAOBJECT_CHANGED = 2;

		#endregion

		#region private fields

		/// <summary>
		/// All three handlers share the same signature. Notify selects one by notification type and
		/// skips it while it is null.
		/// </summary>
		private NestedDataObjectEventHandler nestedDataObjectCreatedEventDelegate = null;
		private NestedDataObjectEventHandler nestedDataObjectChangedEventDelegate = null;
		private NestedDataObjectEventHandler nestedDataObjectRemovedEventDelegate = null;

		#endregion

		#region constructor

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="aComObject">The wrapped COM component object.</param>
		/// <param name="theRiid">The Guid</param>
		public NestedDataObjectComToDotnetListener(object aComObject, Guid theRiid)
			:
			base(aComObject, theRiid)
		{
		}

		#endregion

		#region public properties

		/// <summary>
		/// NestedDataObject Created event delegate.
		/// </summary>
		public NestedDataObjectEventHandler NestedDataObjectCreatedEventDelegate
		{
			get { return nestedDataObjectCreatedEventDelegate; }
			// Assigning replaces any handler already set. To keep several handlers, combine the
			// delegates before assigning.
			set { nestedDataObjectCreatedEventDelegate = value; }
		}

		/// <summary>
		/// NestedDataObject Changed event delegate.
		/// </summary>
		public NestedDataObjectEventHandler NestedDataObjectChangedEventDelegate
		{
			get { return nestedDataObjectChangedEventDelegate; }
			set { nestedDataObjectChangedEventDelegate = value; }
		}

		/// <summary>
		/// NestedDataObject Removed event delegate.
		/// </summary>
		public NestedDataObjectEventHandler NestedDataObjectRemovedEventDelegate
		{
			get { return nestedDataObjectRemovedEventDelegate; }
			set { nestedDataObjectRemovedEventDelegate = value; }
		}

		#endregion

		#region Implementation of ConnectionPointSinkSubscriber

		/// <summary>
		/// Returns true only when all three handlers are null.
		/// </summary>
		public override bool CanUnadvise()
		{
			bool returnedValue = false;
			if( nestedDataObjectCreatedEventDelegate == null &&
				nestedDataObjectChangedEventDelegate == null
				&& nestedDataObjectRemovedEventDelegate == null)
			{
				returnedValue = true;
			}

			return returnedValue;
		}

		#endregion

		#region Implementation of IPMSNestedDataObjectNotify

		/// <summary>
		/// NestedDataObject added notification.
		/// </summary>
		/// <param name="iid1">The Guid</param>
		/// <param name="dataObjectPtr">Reference to IPMSDataObject.</param>
		/// <param name="tag">Tag</param>
		/// <param name="iid2">The Guid</param>
		/// <param name="valuePtr">Reference to IPMSDataObject.</param>
		/// <remarks>
		/// This method is called by COM component. Implement.
		/// </remarks>
		public virtual void onNestedDataObjectAdded(ref Guid iid1, IntPtr dataObjectPtr,
			int tag, ref Guid iid2, IntPtr valuePtr)
		{
			Exception comToDotnetException = null;

			bool entryExitLogging = ComUtils.EntryExitLogging("IPMSNestedDataObjectNotify");

			try
			{
				if( entryExitLogging )
				{
					ComUtils.LogEntry(this.GetType().Assembly.FullName,
						this.GetType().Name, "IPMSNestedDataObjectNotify.onNestedDataObjectAdded");
				}

				// The Guid check, the wrapping and the dispatch all run inside Notify, so any
				// failure there comes back through the catch below.
				Notify(iid1, dataObjectPtr, tag, iid2, valuePtr, NESTEDDATAOBJECT_ADDED);
			}
			catch( Exception e )
			{
				// Whatever escapes Notify is passed through ComUtils.ParseException, and that
				// result is what gets rethrown.
				comToDotnetException = ComUtils.ParseException(e);

			}
			finally
			{
				if( entryExitLogging )
				{
					ComUtils.LogExit(this.GetType().Assembly.FullName,
						this.GetType().Name, "IPMSNestedDataObjectNotify.onNestedDataObjectAdded",
						comToDotnetException);
				}
			}
			// Thrown only after finally has logged the exit together with the exception.
			if( comToDotnetException != null )
			{
				throw comToDotnetException;
			}
		}

		/// <summary>
		/// NestedDataObject removed notification.
		/// </summary>
		/// <param name="iid1">The Guid</param>
		/// <param name="dataObject">Reference to IPMSDataObject.</param>
		/// <param name="tag">Tag</param>
		/// <param name="iid2">The Guid</param>
		/// <param name="value">Reference to IPMSDataObject.</param>
		/// <remarks>
		/// This method is called by COM component. Implement.
		/// </remarks>
		public virtual void onNestedDataObjectRemoved(ref Guid iid1, IntPtr dataObject,
			int tag, ref Guid iid2, IntPtr value)
		{
			Exception comToDotnetException = null;

			bool entryExitLogging = ComUtils.EntryExitLogging("IPMSNestedDataObjectNotify");

			try
			{
				if( entryExitLogging )
				{
					ComUtils.LogEntry(this.GetType().Assembly.FullName,
						this.GetType().Name, "IPMSNestedDataObjectNotify.onNestedDataObjectRemoved");
				}

				Notify(iid1, dataObject, tag, iid2, value, NESTEDDATAOBJECT_REMOVED);

			}
			catch( Exception e )
			{
				comToDotnetException = ComUtils.ParseException(e);
			}
			finally
			{
				if( entryExitLogging )
				{
					ComUtils.LogExit(this.GetType().Assembly.FullName,
						this.GetType().Name, "IPMSNestedDataObjectNotify.onNestedDataObjectRemoved",
						comToDotnetException);
				}
			}
			if( comToDotnetException != null )
			{
				throw comToDotnetException;
			}
		}

		/// <summary>
		/// NestedDataObject changed notification.
		/// </summary>
		/// <param name="iid1">The Guid</param>
		/// <param name="dataObject">Reference to IPMSDataObject.</param>
		/// <param name="tag">Tag</param>
		/// <param name="iid2">The Guid</param>
		/// <param name="value">Reference to IPMSDataObject.</param>
		/// <remarks>
		/// This method is called by COM component. Implement.
		/// </remarks>
		public virtual void onNestedDataObjectChanged(ref Guid iid1, IntPtr dataObject,
			int tag, ref Guid iid2, IntPtr value)
		{
			Exception comToDotnetException = null;

			bool entryExitLogging = ComUtils.EntryExitLogging("IPMSNestedDataObjectNotify");

			try
			{
				if( entryExitLogging )
				{
					ComUtils.LogEntry(this.GetType().Assembly.FullName,
						this.GetType().Name, "IPMSNestedDataObjectNotify.onNestedDataObjectChanged");
				}

				Notify(iid1, dataObject, tag, iid2, value, NESTEDDATAOBJECT_CHANGED);
			}
			catch( Exception e )
			{
				comToDotnetException = ComUtils.ParseException(e);
			}
			finally
			{
				if( entryExitLogging )
				{
					ComUtils.LogExit(this.GetType().Assembly.FullName,
						this.GetType().Name, "IPMSNestedDataObjectNotify.onNestedDataObjectChanged",
						comToDotnetException);
				}
			}
			if( comToDotnetException != null )
			{
				throw comToDotnetException;
			}
		}

		/// <summary>
		/// Both Guids must equal IPMSDataObjectGuid. The Guids arrive by value here, so the ref
		/// arguments of the callbacks are never written back.
		/// </summary>
		private void Notify(Guid iid1, IntPtr dataObjectPtr, int tag, Guid iid2,
			IntPtr valuePtr, int notificationType)
		{
			// Guids should match. otherwise this function should not call.
			if (iid1.Equals(ComUtils.IPMSDataObjectGuid)
				&& iid2.Equals(ComUtils.IPMSDataObjectGuid))
			{
				// Get .NET wrapper for this COM object.
				object pmsDataObject;
				object pmsDataValue;
				// Both pointers are wrapped as CPMSDataObject, outside the lock.
				PureDotnetWrapperFactory.GetPureDotnetWrappersFor(
					dataObjectPtr, "CPMSDataObject", out pmsDataObject, 
					valuePtr, "CPMSDataObject", out pmsDataValue);

				// Acquire a lock for the key components.
				lock(listenerLockObject)
				{
					// Notify Dot Net event hanlders that event has occurred.
					switch (notificationType)
					{
						// Each handler runs while listenerLockObject is held.
						case NESTEDDATAOBJECT_ADDED :
							if(NestedDataObjectCreatedEventDelegate != null)
							{
								// The single tag is passed as a one-element array. In an unchecked
								// context a negative tag wraps around, for example -1 becomes
								// 4294967295.
								NestedDataObjectCreatedEventDelegate((IDataObject)pmsDataObject, 
									new uint[] {(uint)tag},
									UtilityConversion.GetAsDataObjectArrays((IDataObject)pmsDataValue));
							}
							break;

						case NESTEDDATAOBJECT_CHANGED :
							if(NestedDataObjectChangedEventDelegate != null)
							{
								NestedDataObjectChangedEventDelegate((IDataObject)pmsDataObject, 
									new uint[] {(uint)tag},
									UtilityConversion.GetAsDataObjectArrays((IDataObject)pmsDataValue));
							}
							break;

						case NESTEDDATAOBJECT_REMOVED :
							if(NestedDataObjectRemovedEventDelegate != null)
							{
								NestedDataObjectRemovedEventDelegate((IDataObject)pmsDataObject, 
									new uint[] {(uint)tag},
									UtilityConversion.GetAsDataObjectArrays((IDataObject)pmsDataValue));
							}
							break;
					}
				}
			}
			else
			{
				throw new ArgumentException("iid's doesn't match in " +
					"NestedDataObjectComToDotnetListener:onNestedDataObjectAdded() method");
			}
		}

		#endregion
	}
}
