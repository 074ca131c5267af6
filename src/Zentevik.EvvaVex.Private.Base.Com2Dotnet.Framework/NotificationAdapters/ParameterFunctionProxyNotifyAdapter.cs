/*
 * Forwards the parameter function proxy changed notification from a .NET handler to one COM
 * callback delegate. The handler from AdoptedProxyChangedEvent calls
 * OnParameterFunctionProxyChanged, which passes the result object to Notify. Unlike the other
 * adapters, Notify rethrows a failure after logging and releasing.
 */
using System;
using Zentevik.EvvaVex.Private.Interfaces.Services.FSF;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Public.Exceptions;

namespace Zentevik.EvvaVex.Private.Base.Com2Dotnet.Framework.NotificationAdapters
{
    /// <summary>
    /// This class is used to adopt the ParameterFunctionProxyChanged event of the COM world into a .Net event.
    /// </summary>
	public class ParameterFunctionProxyNotifyAdapter : MarshalByRefObject
	{
		/// <summary>
		/// Delegate variables
		/// </summary>
		private COMParameterFunctionProxyEventHandler valueChangedProxyDelegate;

		/// <summary>
		/// The object containing callback delegates
		/// </summary>
		public COMParameterFunctionProxyEventHandler ValueChangedProxyDelegate 
		{
			get
			{
				return valueChangedProxyDelegate;
			}
			set
			{
				valueChangedProxyDelegate = value;
			}
		}

		/// <summary>
		/// Built once and cached, so repeated reads return the same delegate instance.
		/// </summary>
		private ParameterFunctionProxyEventHandler innerProxyChangedEvent;
		public ParameterFunctionProxyEventHandler AdoptedProxyChangedEvent
		{
			get
			{
				if (innerProxyChangedEvent == null)
					innerProxyChangedEvent=new ParameterFunctionProxyEventHandler(this.OnParameterFunctionProxyChanged);
				return innerProxyChangedEvent;
			}
		}

		public void OnParameterFunctionProxyChanged(IDataObject resultDo)
		{
			Notify( resultDo);
		}

		private void Notify(object resultDO)
		{
            // Stays IntPtr.Zero when no delegate is set, because conversion happens only inside
            // the null check.
            IntPtr objectAsKnownToComLib = IntPtr.Zero;
			Exception err = null;
			bool tracing = ComUtils.EntryExitLogging("IParameterFunctionProxyEvents");
			
			try
			{
				if (tracing)
					ComUtils.LogEntry(this.GetType().Assembly.FullName, this.GetType().Name, "IParameterFunctionProxyEvents.Notify");
				
				if (valueChangedProxyDelegate != null) 
				{
					// Conversion happens only when a listener exists, so no pointer is obtained
					// for an unobserved change.
					ComUtils.returnPureAsRequestedCOMInterface( resultDO, ComUtils.IPMSDataObjectGuid, out objectAsKnownToComLib );
					valueChangedProxyDelegate(objectAsKnownToComLib);
				}
			}
			catch(Exception e)
			{
				// The converted exception is kept and rethrown after the finally block, once the
				// pointer has been released.
				err = ComUtils.ParseException( e );
			}
			finally
			{
				if (tracing)
					ComUtils.LogExit(this.GetType().Assembly.FullName, this.GetType().Name, "IParameterFunctionProxyEvents.Notify", err);

				ComUtils.Release(objectAsKnownToComLib);
			}

			// Propagates the failure to whoever raised the .NET event.
			if( err != null )
				throw err;

		}
	}
}
