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
	public class NestedDataObjectTransientComToDotnetListener : ConnectionPointSinkSubscriber, IPMSNestedDataObjectTransientNotify
	{
		#region constants

		/// <summary>
		/// Each callback passes one of these values to Notify. A value outside 0 to 2 matches no
		/// case in the switch and does nothing.
		/// </summary>
		private const int NESTEDDATAOBJECTTRANSIENT_ADDED = 0;
		private const int NESTEDDATAOBJECTTRANSIENT_REMOVED = 1;
		private const int NESTEDDATAOBJECTTRANSIENT_CHANGED = 2;

		#endregion

		#region private fields

		/// <summary>
		/// The Created, Changed and Removed handlers stay null until assigned, and Notify skips a
		/// handler that is null.
		/// </summary>
		private NestedDataObjectEventHandler nestedDataObjectTransientCreatedEventDelegate = null;
		private NestedDataObjectEventHandler nestedDataObjectTransientChangedEventDelegate = null;
		private NestedDataObjectEventHandler nestedDataObjectTransientRemovedEventDelegate = null;

		#endregion

		#region constructor

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="aComObject">The wrapped COM component object.</param>
		/// <param name="theRiid">The Guid</param>
		public NestedDataObjectTransientComToDotnetListener(object aComObject, Guid theRiid)
			:
			base(aComObject, theRiid)
		{
		}

		#endregion

		#region public properties

		/// <summary>
		/// NestedDataObject Created event delegate.
		/// </summary>
		public NestedDataObjectEventHandler NestedDataObjectTransientCreatedEventDelegate
		{
			get { return nestedDataObjectTransientCreatedEventDelegate; }
			// Assigning replaces any handler already set. To keep several handlers, combine the
			// delegates before assigning.
			set { nestedDataObjectTransientCreatedEventDelegate = value; }
		}

		/// <summary>
		/// NestedDataObject Changed event delegate.
		/// </summary>
		public NestedDataObjectEventHandler NestedDataObjectTransientChangedEventDelegate
		{
			get { return nestedDataObjectTransientChangedEventDelegate; }
			set { nestedDataObjectTransientChangedEventDelegate = value; }
		}

		/// <summary>
		/// NestedDataObject Removed event delegate.
		/// </summary>
		public NestedDataObjectEventHandler NestedDataObjectTransientRemovedEventDelegate
		{
			get { return nestedDataObjectTransientRemovedEventDelegate; }
			set { nestedDataObjectTransientRemovedEventDelegate = value; }
		}

		#endregion

		#region Implementation of ConnectionPointSinkSubscriber

		/// <summary>
		/// Returns true only when none of the three transient handlers is assigned.
		/// </summary>
		public override bool CanUnadvise()
		{
			bool returnedValue = false;
			if( nestedDataObjectTransientCreatedEventDelegate == null &&
				nestedDataObjectTransientChangedEventDelegate == null
				&& nestedDataObjectTransientRemovedEventDelegate == null)
			{
				returnedValue = true;
			}

			return returnedValue;
		}

		#endregion

		#region Implementation of IPMSNestedDataObjectTransientNotify

		/// <summary>
		/// NestedDataObject added notification.
		/// </summary>
		/// <param name="iid1">The Guid</param>
		/// <param name="dataObjectPtr">Reference to data object.</param>
		/// <param name="tag">Tag</param>
		/// <param name="iid2">The Guid</param>
		/// <param name="valuePtr">Reference to data value object.</param>
		/// <remarks>
		/// This method is called by COM component. Implement.
		/// </remarks>
		public virtual void onNestedDataObjectTransientAdded(ref Guid iid1, IntPtr dataObjectPtr,
			int tag, ref Guid iid2, IntPtr valuePtr)
		{
			Exception comToDotnetException = null;

			bool entryExitLogging = ComUtils.EntryExitLogging("IPMSNestedDataObjectTransientNotify");

			try
			{
				if( entryExitLogging )
				{
					ComUtils.LogEntry(this.GetType().Assembly.FullName,
						this.GetType().Name, "IPMSNestedDataObjectTransientNotify.onNestedDataObjectTransientAdded");
				}

				// Everything that can fail, from the Guid check through to the handler call, runs
				// inside Notify and is caught below.
				Notify(iid1, dataObjectPtr, tag, iid2, valuePtr, NESTEDDATAOBJECTTRANSIENT_ADDED);

			}
			catch( Exception e )
			{
				// The rethrown exception is the result of ParseException, not e itself.
				comToDotnetException = ComUtils.ParseException(e);
			}
			finally
			{
				if( entryExitLogging )
				{
					ComUtils.LogExit(this.GetType().Assembly.FullName,
						this.GetType().Name, "IPMSNestedDataObjectTransientNotify.onNestedDataObjectTransientAdded",
						comToDotnetException);
				}
			}
			// Deferred until after finally so that the exit log records the exception first.
			if( comToDotnetException != null )
			{
				throw comToDotnetException;
			}
		}

		/// <summary>
		/// NestedDataObject removed notification.
		/// </summary>
		/// <param name="iid1">The Guid</param>
		/// <param name="dataObject">Reference to data object.</param>
		/// <param name="tag">Tag</param>
		/// <param name="iid2">The Guid</param>
		/// <param name="value">Reference to data value object.</param>
		/// <remarks>
		/// This method is called by COM component. Implement.
		/// </remarks>
		public virtual void onNestedDataObjectTransientRemoved(ref Guid iid1, IntPtr dataObject,
			int tag, ref Guid iid2, IntPtr value)
		{
			Exception comToDotnetException = null;

			bool entryExitLogging = ComUtils.EntryExitLogging("IPMSNestedDataObjectTransientNotify");

			try
			{
				if( entryExitLogging )
				{
					ComUtils.LogEntry(this.GetType().Assembly.FullName,
						this.GetType().Name, "IPMSNestedDataObjectTransientNotify.onNestedDataObjectTransientRemoved");
				}

				Notify(iid1, dataObject, tag, iid2, value, NESTEDDATAOBJECTTRANSIENT_REMOVED);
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
						this.GetType().Name, "IPMSNestedDataObjectTransientNotify.onNestedDataObjectTransientRemoved",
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
		/// <param name="dataObject">Reference to data object.</param>
		/// <param name="tag">Tag</param>
		/// <param name="iid2">The Guid</param>
		/// <param name="value">Reference to data value object.</param>
		/// <remarks>
		/// This method is called by COM component. Implement.
		/// </remarks>
		public virtual void onNestedDataObjectTransientChanged(ref Guid iid1, IntPtr dataObject,
			int tag, ref Guid iid2, IntPtr value)
		{
			Exception comToDotnetException = null;

			bool entryExitLogging = ComUtils.EntryExitLogging("IPMSNestedDataObjectTransientNotify");

			try
			{
				if( entryExitLogging )
				{
					ComUtils.LogEntry(this.GetType().Assembly.FullName,
						this.GetType().Name, "IPMSNestedDataObjectTransientNotify.onNestedDataObjectTransientChanged");
				}

				Notify(iid1, dataObject, tag, iid2, value, NESTEDDATAOBJECTTRANSIENT_CHANGED);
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
						this.GetType().Name, "IPMSNestedDataObjectTransientNotify.onNestedDataObjectTransientChanged",
						comToDotnetException);
				}
			}
			if( comToDotnetException != null )
			{
				throw comToDotnetException;
			}
		}

		/// <summary>
		/// Both Guids must equal IPMSDataObjectGuid, or an ArgumentException is thrown. The Guids
		/// arrive by value, so nothing is written back through the ref parameters of the callbacks.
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
				// Both pointers are wrapped as CPMSDataObject before the lock, so the lock covers
				// only the dispatch.
				PureDotnetWrapperFactory.GetPureDotnetWrappersFor(
					dataObjectPtr, "CPMSDataObject", out pmsDataObject, 
					valuePtr, "CPMSDataObject", out pmsDataValue);

				// Acquire a lock for the key components.
				lock(listenerLockObject)
				{
					// Notify Dot Net event hanlders that event has occurred.
					switch (notificationType)
					{
						// Each handler is read through its property and invoked while
						// listenerLockObject is held.
						case NESTEDDATAOBJECTTRANSIENT_ADDED :
							if(NestedDataObjectTransientCreatedEventDelegate != null)
							{
								// The tag is sent as a one-element uint array. In an unchecked
								// context a negative tag wraps around, for example -2 becomes
								// 4294967294.
								NestedDataObjectTransientCreatedEventDelegate((IDataObject)pmsDataObject, 
									new uint[] {(uint)tag}, 
									UtilityConversion.GetAsDataObjectArrays((IDataObject)pmsDataValue));
							}
							break;

						case NESTEDDATAOBJECTTRANSIENT_REMOVED :
							if(NestedDataObjectTransientRemovedEventDelegate != null)
							{
								NestedDataObjectTransientRemovedEventDelegate((IDataObject)pmsDataObject,
									new uint[] {(uint)tag}, 
									UtilityConversion.GetAsDataObjectArrays((IDataObject)pmsDataValue));
							}
							break;

						case NESTEDDATAOBJECTTRANSIENT_CHANGED :
							if(NestedDataObjectTransientChangedEventDelegate != null)
							{
								NestedDataObjectTransientChangedEventDelegate((IDataObject)pmsDataObject,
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
					"NestedDataObjectTransientComToDotnetListener:onNestedDataObjectAdded() method");
			}
		}

		#endregion

	}
}
