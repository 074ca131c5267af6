/*
 * Forwards task control notifications from .NET handlers to COM callback delegates, in two groups.
 * Validated and executed events carry a task object and a result object and go through
 * NotifyControl. Stopped, suspended and resumed events carry one result object and go through
 * Notify. Each Adopted property builds its handler once, and each On method adds a kind code. The
 * two dispatchers obtain interface pointers for the objects, call the COM delegate stored for that
 * kind if one is set, and release every pointer in a finally block.
 */
using System;
using Zentevik.EvvaVex.Public.Interfaces.Services.ComponentControl;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Public.Exceptions;

namespace Zentevik.EvvaVex.Private.Base.Com2Dotnet.Framework.NotificationAdapters
{
    /// <summary>
    /// This class is used to adopt the TaskValidated, TaskExecuted, TaskStopped, TaskSuspended and TaskResumed
    /// events of the COM world into .Net events.
    /// </summary>
	public class TaskControlNotifyAdapter : MarshalByRefObject
	{
		/// <summary>
		/// The codes run from 1 to 5. Notify only handles 3 to 5 and NotifyControl only 1 and 2, so
		/// a code sent to the wrong dispatcher does nothing.
		/// </summary>
		private const int taskValidated = 1;
		private const int taskExecuted = 2;
		private const int taskStopped = 3;
		private const int taskSuspended = 4;
		private const int taskResumed = 5;

		/// <summary>
		/// Delegate variables
		/// </summary>
		private COMTaskExecutionControlEventHandler taskStoppedDelegate;
		/// <summary>
		/// The execution-control callbacks take one GUID and pointer pair; the two fields below
		/// take two pairs.
		/// </summary>
		private COMTaskExecutionControlEventHandler taskSuspendedDelegate;
		private COMTaskExecutionControlEventHandler taskResumedDelegate;

		/// <summary>
		/// The callbacks for validation and execution receive both the task and the result
		/// pointers.
		/// </summary>
		private COMTaskControlEventHandler taskValidatedDelegate;
		private COMTaskControlEventHandler taskExecutedDelegate;
		
		/// <summary>
		/// The objects containing callback delegates
		/// </summary>
		public COMTaskExecutionControlEventHandler TaskStoppedDelegate 
		{
			get
			{
				return taskStoppedDelegate;
			}
			set
			{
				taskStoppedDelegate = value;
			}
		}

		public COMTaskExecutionControlEventHandler TaskSuspendedDelegate 
		{
			get
			{
				return taskSuspendedDelegate;
			}
			set
			{
				taskSuspendedDelegate = value;
			}
		}

		public COMTaskExecutionControlEventHandler TaskResumedDelegate 
		{
			get
			{
				return taskResumedDelegate;
			}
			set
			{
				taskResumedDelegate = value;
			}
		}
				
		public COMTaskControlEventHandler TaskValidatedDelegate 
		{
			get
			{
				return taskValidatedDelegate;
			}
			set
			{
				taskValidatedDelegate = value;
			}
		}
		
		public COMTaskControlEventHandler TaskExecutedDelegate 
		{
			get
			{
				return taskExecutedDelegate;
			}
			set
			{
				taskExecutedDelegate = value;
			}
		}

		/// <summary>
		/// This and the following Adopted properties create their handler on first read and return
		/// the same instance afterwards, so a subscription can later be removed with it.
		/// </summary>
		private TaskControlEventHandler innerTaskValidatedDelegate;
		public TaskControlEventHandler AdoptedValidatedEvent
		{
			get
			{
				if (innerTaskValidatedDelegate == null)
					innerTaskValidatedDelegate=new TaskControlEventHandler(this.OnTaskValidated);
				return innerTaskValidatedDelegate;
			}
		}
		
		private TaskControlEventHandler innerTaskExecutedDelegate;
		public TaskControlEventHandler AdoptedExecutedEvent
		{
			get
			{
				if (innerTaskExecutedDelegate == null)
					innerTaskExecutedDelegate=new TaskControlEventHandler(this.OnTaskExecuted);
				return innerTaskExecutedDelegate;
			}
		}
		
		private TaskExecutionControlEventHandler innerTaskStoppedDelegate;
		public TaskExecutionControlEventHandler AdoptedStoppedEvent
		{
			get
			{
				if (innerTaskStoppedDelegate == null)
					innerTaskStoppedDelegate=new TaskExecutionControlEventHandler(this.OnTaskStopped);
				return innerTaskStoppedDelegate;
			}
		}
		
		private TaskExecutionControlEventHandler innerTaskSuspendedDelegate;
		public TaskExecutionControlEventHandler AdoptedSuspendedEvent
		{
			get
			{
				if (innerTaskSuspendedDelegate == null)
					innerTaskSuspendedDelegate=new TaskExecutionControlEventHandler(this.OnTaskSuspended);
				return innerTaskSuspendedDelegate;
			}
		}
		
		private TaskExecutionControlEventHandler innerTaskResumedDelegate;
		public TaskExecutionControlEventHandler AdoptedResumedEvent
		{
			get
			{
				if (innerTaskResumedDelegate == null)
					innerTaskResumedDelegate=new TaskExecutionControlEventHandler(this.OnTaskResumed);
				return innerTaskResumedDelegate;
			}
		}
		
		/// <summary>
		/// The task and result are forwarded in that order, and NotifyControl keeps that order in
		/// the delegate arguments.
		/// </summary>
		public void OnTaskValidated(IDataObject task, IDataObject result)
		{
			NotifyControl( task, result, taskValidated );
		}

		public void OnTaskExecuted(IDataObject task, IDataObject result)
		{
			NotifyControl( task, result, taskExecuted );
		}

		/// <summary>
		/// Single-object events go through Notify, which has no cases for codes 1 and 2.
		/// </summary>
		public void OnTaskStopped(IDataObject resultDo)
		{
			Notify( resultDo, taskStopped );
		}

		public void OnTaskSuspended(IDataObject resultDo)
		{
			Notify( resultDo, taskSuspended );
		}

		public void OnTaskResumed(IDataObject resultDo)
		{
			Notify( resultDo, taskResumed );
		}

		/// <summary>
		/// Handles only the stopped, suspended and resumed codes. The conversion happens before the
		/// switch, so a pointer is obtained and released even when the matching delegate is null.
		/// </summary>
		private void Notify(object resultDO, int type)
		{
            IntPtr objectAsKnownToComLib = IntPtr.Zero;
			Exception err = null;
			bool tracing = ComUtils.EntryExitLogging("ITaskControlEvents");
			
			try
			{
				if (tracing)
					ComUtils.LogEntry(this.GetType().Assembly.FullName, this.GetType().Name, "ITaskControlEvents.Notify");

				// The data object GUID used here is also passed by ref to whichever delegate is
				// called.
				ComUtils.returnPureAsRequestedCOMInterface( resultDO, ComUtils.IPMSDataObjectGuid, out objectAsKnownToComLib );
				
				// For example, OnTaskSuspended passes 4, so only taskSuspendedDelegate can be
				// called. Codes 1 and 2 fall through without a call.
				switch (type)
				{
					case taskStopped:
						if (taskStoppedDelegate != null) 
						{
							taskStoppedDelegate(ref ComUtils.IPMSDataObjectGuid, objectAsKnownToComLib);
						}
						break;

					case taskSuspended:
						if (taskSuspendedDelegate != null) 
						{
							taskSuspendedDelegate(ref ComUtils.IPMSDataObjectGuid, objectAsKnownToComLib);
						}
						break;

					case taskResumed:
						if (taskResumedDelegate != null) 
						{
							taskResumedDelegate(ref ComUtils.IPMSDataObjectGuid, objectAsKnownToComLib);
						}
						break;
				}
			}
			catch(Exception e)
			{
				// Failures are converted and only reported through LogExit when tracing; they are
				// not rethrown to the .NET caller.
				err = ComUtils.ParseException( e );
			}
			finally
			{
				if (tracing)
					ComUtils.LogExit(this.GetType().Assembly.FullName, this.GetType().Name, "ITaskControlEvents.Notify", err);

				ComUtils.Release(objectAsKnownToComLib);
			}
		}

		/// <summary>
		/// Two-object path for the validated and executed codes. Both pointers are obtained before
		/// the switch and released together in the finally block.
		/// </summary>
		private void NotifyControl(object task, object result, int type)
		{
            IntPtr taskObjectAsKnownToComLib = IntPtr.Zero;
			IntPtr resultObjectAsKnownToComLib = IntPtr.Zero;
			Exception err = null;
			bool tracing = ComUtils.EntryExitLogging("ITaskControlEvents");
			
			try
			{
				if (tracing)
					ComUtils.LogEntry(this.GetType().Assembly.FullName, this.GetType().Name, "ITaskControlEvents.Notify");

				// If the second conversion throws, the first pointer is still released in the
				// finally block.
				ComUtils.returnPureAsRequestedCOMInterface( task, ComUtils.IPMSDataObjectGuid, out taskObjectAsKnownToComLib );
				ComUtils.returnPureAsRequestedCOMInterface( result, ComUtils.IPMSDataObjectGuid, out resultObjectAsKnownToComLib );
				
				// Codes 3 to 5 match no case here and produce no call.
				switch (type)
				{
					case taskValidated:
						if (taskValidatedDelegate != null) 
						{
							taskValidatedDelegate(ref ComUtils.IPMSDataObjectGuid, taskObjectAsKnownToComLib,  ref ComUtils.IPMSDataObjectGuid, resultObjectAsKnownToComLib);
						}
						break;

					case taskExecuted:
						if (taskExecutedDelegate != null) 
						{
							taskExecutedDelegate(ref ComUtils.IPMSDataObjectGuid, taskObjectAsKnownToComLib,  ref ComUtils.IPMSDataObjectGuid, resultObjectAsKnownToComLib);
						}
						break;
				}
			}
			catch(Exception e)
			{
				// As in Notify, the exception ends here and the .NET event raiser returns
				// normally.
				err = ComUtils.ParseException( e );
			}
			finally
			{
				if (tracing)
					ComUtils.LogExit(this.GetType().Assembly.FullName, this.GetType().Name, "ITaskControlEvents.Notify", err);

				// Both releases run on every path, including when no delegate was set.
				ComUtils.Release(taskObjectAsKnownToComLib);
				ComUtils.Release(resultObjectAsKnownToComLib);
			}
		}
	}
}
