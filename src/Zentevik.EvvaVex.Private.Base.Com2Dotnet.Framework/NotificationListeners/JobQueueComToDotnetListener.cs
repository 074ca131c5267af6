using System;
using System.Text;

using Zentevik.EvvaVex.Public.Exceptions;
using Zentevik.EvvaVex.Private.Base.Com2Dotnet;
using Zentevik.EvvaVex.Private.Interfaces;
using Zentevik.EvvaVex.Private.Base.Utilities;
using Zentevik.EvvaVex.Private.Base.Com2Dotnet.Ipms.Job.Queue;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Public.Interfaces.Job.Queue;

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
	public class JobQueueComToDotnetListener : ConnectionPointSinkSubscriber, IPMSJobQueueNotify
	{
		#region private fields

		/// <summary>
		/// Each handler stays null until a caller assigns one; the callbacks below skip any handler
		/// that is null.
		/// </summary>
		private JobQueueStatusEventHandler jobQueueStatusEventDelegate = null;
		private JobQueueEventHandler jobQueueAddedEventDelegate = null;
		private JobQueueEventHandler jobQueueRemovedEventDelegate = null;

		#endregion

		#region constructor

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="aComObject">The wrapped COM component object.</param>
		/// <param name="theRiid">The Guid.</param>
		public JobQueueComToDotnetListener(object aComObject, ref Guid theRiid)
			:
			base(aComObject, theRiid)
		{
		}

		#endregion

		#region public properties

		/// <summary>
		/// Job queue status changed event delegate.
		/// </summary>
		public JobQueueStatusEventHandler JobQueueStatusEventDelegate
		{
			get { return jobQueueStatusEventDelegate; }
			// Assigning replaces any handler already set. To keep several handlers, combine the
			// delegates before assigning.
			set { jobQueueStatusEventDelegate = value; }
		}

		/// <summary>
		/// Job queue job added event delegate.
		/// </summary>
		public JobQueueEventHandler JobQueueAddedEventDelegate
		{
			get { return jobQueueAddedEventDelegate; }
			set { jobQueueAddedEventDelegate = value; }
		}

		/// <summary>
		/// Job queue job removed event delegate.
		/// </summary>
		public JobQueueEventHandler JobQueueRemovedEventDelegate
		{
			get { return jobQueueRemovedEventDelegate; }
			set { jobQueueRemovedEventDelegate = value; }
		}

		#endregion

		#region Implementation of ConnectionPointSinkSubscriber

		/// <summary>
		/// Returns true only when all three handlers are null, so clearing just one or two still
		/// leaves this listener counted as in use.
		/// </summary>
		public override bool CanUnadvise()
		{
			bool returnedValue = false;
			if( jobQueueStatusEventDelegate == null &&
				jobQueueAddedEventDelegate == null && jobQueueRemovedEventDelegate == null)
			{
				returnedValue = true;
			}

			return returnedValue;
		}

		#endregion

		#region Implementation of IPMSJobQueueNotify

		/// <summary>
		/// Job queue status changed event method.
		/// </summary>
		/// <param name="riid">The Guid</param>
		/// <param name="pIJobQueuePtr">Reference to IPMSJobQueue.</param>
		/// <param name="disabled">Disabled value.</param>
		/// <remarks>
		/// This method is called by COM component. Implement.
		/// </remarks>
		public virtual void onJobQueueStatusChanged(ref Guid riid, IntPtr pIJobQueuePtr, int disabled)
		{
			Exception comToDotnetException = null;

			// Read once per call so that the entry log and the exit log for this call are both
			// written or both skipped.
			bool entryExitLogging = ComUtils.EntryExitLogging("IJobQueueEvents");

			try
			{

				if( entryExitLogging )
				{
					ComUtils.LogEntry(this.GetType().Assembly.FullName,
						this.GetType().Name, "IJobQueueEvents.onJobQueueStatusChanged");
				}

				// Guids should match. otherwise this function should not call.
				if (riid.Equals(ComUtils.IPMSJobQueueGuid))
				{
					// Get .NET wrapper for this COM object.
					object primaryInteropAssembly = 
						PureDotnetWrapperFactory.GetPureDotnetWrapperFor(
						pIJobQueuePtr, "CPMSJobQueue");

					// Acquire a lock for the key components.
					lock(listenerLockObject)
					{
						// Notify Dot Net event hanlders that event has occurred.
						if(jobQueueStatusEventDelegate != null)
						{
							// Any nonzero value counts as disabled, so 1 and -1 both pass true.
							// The handler runs while listenerLockObject is held, so it blocks
							// other callbacks that take the same lock.
							jobQueueStatusEventDelegate( (IJobQueue)primaryInteropAssembly, (disabled != 0));
						}

					}
				}
				else
				{
					StringBuilder msg = new StringBuilder();
					msg.Append("iid's doesn't match in ");
					msg.Append("JobQueueComToDotnetListener:");
					msg.Append(" onJobQueueStatusChanged() method");
					// This is caught by the handler below, so it leaves the method only after it
					// passes through ComUtils.ParseException.
					throw new ArgumentException(msg.ToString());
				}
			}
			catch( Exception e )
			{
				// The exception thrown later is the result of ParseException, not e itself.
				comToDotnetException = ComUtils.ParseException(e);
			}
			finally
			{
				if( entryExitLogging )
				{
					ComUtils.LogExit(this.GetType().Assembly.FullName,
						this.GetType().Name, "IJobQueueEvents.onJobQueueStatusChanged",
						comToDotnetException);
				}
			}

			// The throw waits until after finally so that the exit log records the exception
			// before it leaves the method.
			if (comToDotnetException != null)
			{
				throw comToDotnetException;
			}
		}

		/// <summary>
		/// Job queue job added event method.
		/// </summary>
		/// <param name="riid1">The Guid</param>
		/// <param name="pIJobQueuePtr">Reference to IPMSJobQueue.</param>
		/// <param name="riid2">The Guid</param>
		/// <param name="pIJobPtr">Reference to IPMSJob.</param>
		/// <remarks>
		/// This method is called by COM component. Implement.
		/// </remarks>
		public virtual void onJobQueueJobAdded(ref Guid riid1, IntPtr pIJobQueuePtr, ref Guid riid2, IntPtr pIJobPtr)
		{
			Exception comToDotnetException = null;

			bool entryExitLogging = ComUtils.EntryExitLogging("IJobQueueEvents");

			try
			{
				if( entryExitLogging )
				{
					ComUtils.LogEntry(this.GetType().Assembly.FullName,
						this.GetType().Name, "IJobQueueEvents.onJobQueueJobAdded");
				}

				// Guids should match. otherwise this function should not call.
				if (riid1.Equals(ComUtils.IPMSJobQueueGuid)
					&& riid2.Equals(ComUtils.IPMSJobGuid))
				{
					// Get .NET wrappers for this COM object.
					object jobQueueObject;
					object jobObject;
					// Both pointers are wrapped before the lock is taken, so the lock covers only
					// the handler call.
					PureDotnetWrapperFactory.GetPureDotnetWrappersFor(
						pIJobQueuePtr, "CPMSJobQueue", 
						out jobQueueObject, 
						pIJobPtr, "CPMSJob",
						out jobObject);

					// Acquire a lock for the key components.
					lock(listenerLockObject)
					{
						// Notify Dot Net event hanlders that event has occurred.
						if(jobQueueAddedEventDelegate != null)
						{
							// The handler runs while the lock is held. The two wrappers are cast
							// to IJobQueue and IJob, so a wrapper of another type makes the cast
							// throw, and that exception is handled below.
							jobQueueAddedEventDelegate((IJobQueue)jobQueueObject, 
								(IJob)jobObject);
						}

					}
				}
				else
				{
					StringBuilder msg = new StringBuilder();
					msg.Append("iid's doesn't match in ");
					msg.Append("JobQueueComToDotnetListener:");
					msg.Append(" onJobQueueJobAdded() method");
					throw new ArgumentException(msg.ToString());
				}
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
						this.GetType().Name, "IJobQueueEvents.onJobQueueJobAdded",
						comToDotnetException);
				}
			}

			if (comToDotnetException != null)
			{
				throw comToDotnetException;
			}
		}

		/// <summary>
		/// Job queue job removed event method.
		/// </summary>
		/// <param name="riid1">The Guid</param>
		/// <param name="pIJobQueuePtr">Reference to IPMSJobQueue.</param>
		/// <param name="riid2">The Guid</param>
		/// <param name="pIJobPtr">Reference to IPMSJob.</param>
		/// <remarks>
		/// This method is called by COM component. Implement.
		/// </remarks>
		public virtual void onJobQueueJobRemoved(ref Guid riid1, IntPtr pIJobQueuePtr, ref Guid riid2, IntPtr pIJobPtr)
		{
			Exception comToDotnetException = null;

			bool entryExitLogging = ComUtils.EntryExitLogging("IJobQueueEvents");

			try
			{
				if( entryExitLogging )
				{
					ComUtils.LogEntry(this.GetType().Assembly.FullName,
						this.GetType().Name, "IJobQueueEvents.onJobQueueJobRemoved");
				}

				// Guids should match. otherwise this function should not call.
				if (riid1.Equals(ComUtils.IPMSJobQueueGuid)
					&& riid2.Equals(ComUtils.IPMSJobGuid))
				{
					// Get .NET wrappers for this COM object.
					object jobQueueObject;
					object jobObject;
					PureDotnetWrapperFactory.GetPureDotnetWrappersFor(
						pIJobQueuePtr, "CPMSJobQueue", 
						out jobQueueObject, 
						pIJobPtr, "CPMSJob",
						out jobObject);

					// Acquire a lock for the key components.
					lock(listenerLockObject)
					{
						// Notify Dot Net event hanlders that event has occurred.
						if(jobQueueRemovedEventDelegate != null)
						{
							jobQueueRemovedEventDelegate((IJobQueue)jobQueueObject, 
								(IJob)jobObject);
						}

					}
				}
				else
				{
					StringBuilder msg = new StringBuilder();
					msg.Append("iid's doesn't match in ");
					msg.Append("JobQueueComToDotnetListener:");
					msg.Append(" onJobQueueJobRemoved() method");
					throw new ArgumentException(msg.ToString());
				}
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
						this.GetType().Name, "IJobQueueEvents.onJobQueueJobRemoved",
						comToDotnetException);
				}
			}

			if (comToDotnetException != null)
			{
				throw comToDotnetException;
			}
		}

		#endregion
	}
}
