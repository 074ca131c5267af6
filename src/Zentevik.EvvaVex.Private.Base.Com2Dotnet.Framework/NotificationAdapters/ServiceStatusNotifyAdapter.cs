/*
 * Forwards service status changed notifications from a .NET handler to one COM callback delegate.
 * OnServiceStatusChanged passes the status object and its integer status to Notify, which converts
 * the object into an interface pointer only when a delegate is set, calls it, and releases the
 * pointer.
 */
using System;
using Zentevik.EvvaVex.Public.Interfaces.Job.Service;
using Zentevik.EvvaVex.Public.Exceptions;

namespace Zentevik.EvvaVex.Private.Base.Com2Dotnet.Framework.NotificationAdapters
{
    /// <summary>
    /// This class is used to adopt the ServiceStatusChanged event of the COM world into a .Net event.
    /// </summary>
	public class ServiceStatusNotifyAdapter : MarshalByRefObject
	{
		/// <summary>
		/// Delegate variables
		/// </summary>
		private COMServiceStatusEventHandler valueChangedDelegate;

		/// <summary>
		/// The object containing callback delegates
		/// </summary>
		public COMServiceStatusEventHandler ServiceStatusChangedDelegate 
		{
			get
			{
				return valueChangedDelegate;
			}
			set
			{
				valueChangedDelegate = value;
			}
		}

		/// <summary>
		/// Built once on first read and reused for every later read.
		/// </summary>
		private ServiceStatusEventHandler innerEvent;
		public ServiceStatusEventHandler AdoptedEvent
		{
			get
			{
				if (innerEvent == null)
					innerEvent=new ServiceStatusEventHandler(this.OnServiceStatusChanged);
				return innerEvent;
			}
		}
		
		/// <summary>
		/// The integer status goes through unchanged, beside the pointer for the status object.
		/// </summary>
		public void OnServiceStatusChanged(IServiceStatus serviceStatus, int status)
		{
			Notify( serviceStatus, status);
		}

		private void Notify(object serviceStatus, int status)
		{
            IntPtr objectAsKnownToComLib = IntPtr.Zero;
			Exception err = null;
			bool tracing = ComUtils.EntryExitLogging("IPMSServiceStatusChangedListener");
			
			try
			{
				if (tracing)
					ComUtils.LogEntry(this.GetType().Assembly.FullName,this.GetType().Name, "IPMSServiceStatusChangedListener.OnServiceStatusChanged");

				// Without a delegate, the pointer stays IntPtr.Zero and only logging and release
				// run.
				if (valueChangedDelegate != null) 
				{
					// The service status GUID is used both to obtain the pointer and as the by-ref
					// GUID argument.
					ComUtils.returnPureAsRequestedCOMInterface( serviceStatus, ComUtils.IPMSServiceStatusGuid, out objectAsKnownToComLib );
					valueChangedDelegate(ref ComUtils.IPMSServiceStatusGuid, objectAsKnownToComLib, status);
				}
			}
			catch(Exception e)
			{
				// The exception is converted and logged but not rethrown, so the .NET event raiser
				// continues normally.
				err = ComUtils.ParseException( e );
			}
			finally
			{
				if (tracing)
					ComUtils.LogExit(this.GetType().Assembly.FullName, this.GetType().Name, "IPMSServiceStatusChangedListener.OnServiceStatusChanged", err);
				// Always reached, so the pointer is released even after a failed delegate call.
				ComUtils.Release(objectAsKnownToComLib);
			}
		}
	}
}
