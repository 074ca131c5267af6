using System;
using System.Text;

using Zentevik.EvvaVex.Public.Exceptions;
using Zentevik.EvvaVex.Private.Base.Com2Dotnet;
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
	public class JobQueueEligibleJobComToDotnetListener : ConnectionPointSinkSubscriber,
		IPMSJobQueueEligibleJobNotify
	{
		#region private fields

		/// <summary>
		/// The handler stays null until a caller assigns one, and the callback skips the invocation
		/// while it is null.
		/// </summary>
		private JobQueueEligibleJobEventHandler jobQueueEligibleJobEventDelegate = null;

		#endregion

		#region constructor

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="aComObject">The wrapped COM component object.</param>
		/// <param name="theRiid">The Guid.</param>
		public JobQueueEligibleJobComToDotnetListener(object aComObject, ref Guid theRiid)
		:
			base(aComObject, theRiid)
		{
		}

		#endregion

		#region public properties

		/// <summary>
		/// A job queue eligible job event delegate.
		/// </summary>
		public JobQueueEligibleJobEventHandler JobQueueEligibleJobEventDelegate
		{
			get { return jobQueueEligibleJobEventDelegate; }
			// Assigning replaces any handler already set rather than adding to it.
			set { jobQueueEligibleJobEventDelegate = value; }
		}

		#endregion

		#region Implementation of ConnectionPointSinkSubscriber

		/// <summary>
		/// Returns true only while no handler is assigned.
		/// </summary>
		public override bool CanUnadvise()
		{
			bool returnedValue = false;
			if( jobQueueEligibleJobEventDelegate == null )
			{
				returnedValue = true;
			}

			return returnedValue;
		}

		#endregion

		#region Implementation of IPMSJobQueueEligibleJobNotify

		/// <summary>
		/// Job queue eligible job available event method.
		/// </summary>
		/// <param name="riid1">The Guid</param>
		/// <param name="pIJobQueuePtr">Reference to IPMSJobQueue.</param>
		/// <param name="riid2">The Guid</param>
		/// <param name="pIJobPtr">Reference to job object.</param>
		/// <remarks>
		/// This method is called by COM component. Implement.
		/// </remarks>
		public virtual void onJobQueueEligibleJobAvailable(
			ref Guid riid1, IntPtr pIJobQueuePtr, ref Guid riid2, IntPtr pIJobPtr)
		{
			Exception comToDotnetException = null;

			// Read once so that the entry log and the exit log agree for this call.
			bool entryExitLogging = ComUtils.EntryExitLogging("IPMSJobQueueEligibleJobNotify");

			try
			{
				if( entryExitLogging )
				{
					ComUtils.LogEntry(this.GetType().Assembly.FullName,
						this.GetType().Name, "IPMSJobQueueEligibleJobNotify.onJobQueueEligibleJobAvailable");
				}

				// Guids should match. otherwise this function should not call.
				if (riid1.Equals(ComUtils.IPMSJobQueueGuid)
					&& riid2.Equals(ComUtils.IPMSJobGuid))
				{
					// Get .NET wrappers for this COM object.
					object jobQueueObject;
					object jobObject;
					// The queue and the job are wrapped outside the lock, and only the handler
					// call runs under it.
					PureDotnetWrapperFactory.GetPureDotnetWrappersFor(
						pIJobQueuePtr, "CPMSJobQueue", 
						out jobQueueObject, 
						pIJobPtr, "CPMSJob",
						out jobObject);

					// Acquire a lock for the key components.
					lock(listenerLockObject)
					{
						// Notify Dot Net event hanlders that event has occurred.
						if(jobQueueEligibleJobEventDelegate != null)
						{
							jobQueueEligibleJobEventDelegate(
								(IJobQueue)jobQueueObject, 
								(IJob)jobObject);
						}

					}
				}
				else
				{
					StringBuilder msg = new StringBuilder();
					msg.Append("iid's doesn't match in ");
					msg.Append("JobQueueEligibleJobComToDotnetListener:");
					msg.Append(" onJobQueueEligibleJobAvailable() method");
					throw new ArgumentException(msg.ToString());
				}
			}
			catch( Exception e )
			{
				// A mismatch of the Guids also ends up here, so callers receive the result of
				// ParseException.
				comToDotnetException = ComUtils.ParseException(e);
			}
			finally
			{
				if( entryExitLogging )
				{
					ComUtils.LogExit(this.GetType().Assembly.FullName,
						this.GetType().Name, "IPMSJobQueueEligibleJobNotify.onJobQueueEligibleJobAvailable",
						comToDotnetException);
				}
			}

			// Rethrown only after the exit log has recorded the exception.
			if (comToDotnetException != null)
			{
				throw comToDotnetException;
			}
		}

		#endregion
	}
}
