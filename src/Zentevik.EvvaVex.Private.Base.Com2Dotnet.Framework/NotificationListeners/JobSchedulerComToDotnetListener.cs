using System;
using System.Text;

using Zentevik.EvvaVex.Public.Exceptions;
using Zentevik.EvvaVex.Private.Base.Com2Dotnet;
using Zentevik.EvvaVex.Private.Base.Utilities;
using Zentevik.EvvaVex.Private.Base.Com2Dotnet.Ipms.Job.Scheduler;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Public.Interfaces.Job.Scheduler;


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
	public class JobSchedulerComToDotnetListener : ConnectionPointSinkSubscriber, IPMSJobSchedulerNotify
	{
		#region private fields

		private JobSchedulerEventHandler jobSchedulerEventDelegate = null;

		#endregion

		#region constructor

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="aComObject">The wrapped COM component object.</param>
		/// <param name="theRiid">The Guid</param>
		public JobSchedulerComToDotnetListener(object aComObject, ref Guid theRiid)
			:
			base(aComObject, theRiid)
		{
		}

		#endregion

		#region public properties

		/// <summary>
		/// Job scheduler changed event delegate.
		/// </summary>
		public JobSchedulerEventHandler JobSchedulerEventDelegate
		{
			get { return jobSchedulerEventDelegate; }
			set { jobSchedulerEventDelegate = value; }
		}

		#endregion

		#region Implementation of ConnectionPointSinkSubscriber

		/// <summary>
		/// Unadvise is allowed only once no handler delegate is set; while one is assigned, the
		/// sink must stay connected.
		/// </summary>
		public override bool CanUnadvise()
		{
			bool returnedValue = false;
			if( jobSchedulerEventDelegate == null )
			{
				returnedValue = true;
			}

			return returnedValue;
		}

		#endregion

		#region Implementation of IPMSJobSchedulerNotify

		/// <summary>
		/// Job scheduler status changed event method.
		/// </summary>
		/// <param name="riid">The Guid</param>
		/// <param name="pIJobSchedulerPtr">Reference to IPMSJobScheduler.</param>
		/// <param name="disabled">IsEnabled (int is used to guarantee 4-byte 
		/// align with VC++ BOOL type) </param>
		/// <remarks>
		/// This method is called by COM component. Implement.
		/// </remarks>
		public virtual void onJobSchedulerChanged(ref Guid riid,
			IntPtr pIJobSchedulerPtr, int disabled)
		{
			Exception comToDotnetException = null;

			// Read once so the entry and exit logs are both written or both skipped, even if the
			// setting changes mid-call.
			bool entryExitLogging = ComUtils.EntryExitLogging("IPMSJobSchedulerNotify");

			try
			{

				if( entryExitLogging )
				{
					ComUtils.LogEntry(this.GetType().Assembly.FullName,
						this.GetType().Name, "IPMSJobSchedulerNotify.onJobSchedulerChanged");
				}

				// Guids should match. otherwise this function should not call.
				if (riid.Equals(ComUtils.IPMSJobSchedulerGuid) )
				{
					// Get .NET wrapper for this COM object.
					object pmsJobScheduler = 
						PureDotnetWrapperFactory.GetPureDotnetWrapperFor(
						pIJobSchedulerPtr, "CPMSJobScheduler");

					// Acquire a lock for the key components.
					lock(listenerLockObject)
					{
						// Notify Dot Net event hanlders that event has occurred.
						if(jobSchedulerEventDelegate != null)
						{
							// Any nonzero value counts as disabled: 0 gives false, 1 or -1 give
							// true. The handler runs while the lock is held.
							jobSchedulerEventDelegate( (IJobScheduler) pmsJobScheduler, (disabled != 0));
						}

					}
				}
				else
				{
					StringBuilder msg = new StringBuilder();
					msg.Append("iid's doesn't match in ");
					msg.Append("JobSchedulerComToDotnetListener:");
					msg.Append(" onJobSchedulerChanged() method");
					// Thrown inside the try so it is converted and logged like any handler
					// failure.
					throw new ArgumentException(msg.ToString());
				}
			}
			catch( Exception e )
			{
				// The converted exception, not the original, is what gets logged and rethrown.
				comToDotnetException = ComUtils.ParseException(e);
			}
			finally
			{
				if( entryExitLogging )
				{
					ComUtils.LogExit(this.GetType().Assembly.FullName,
						this.GetType().Name, "IPMSJobSchedulerNotify.onJobSchedulerChanged",
						comToDotnetException);
				}
			}

			// Rethrown after the finally block so the exit log has already recorded the converted
			// exception.
			if (comToDotnetException != null)
			{
				throw comToDotnetException;
			}
		}

		#endregion
	}
}
