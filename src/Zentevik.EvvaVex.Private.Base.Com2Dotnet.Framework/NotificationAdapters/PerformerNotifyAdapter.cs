/*
 * Forwards performer changed notifications from a .NET handler to one COM callback delegate.
 * OnPerformerChanged turns the status enum and the hanging flag into integers, and Notify converts
 * the performer into an interface pointer, calls the delegate if set, and releases the pointer.
 */
using System;
using Zentevik.EvvaVex.Public.Interfaces.Job.Performer;
using Zentevik.EvvaVex.Public.Exceptions;

namespace Zentevik.EvvaVex.Private.Base.Com2Dotnet.Framework.NotificationAdapters
{
    /// <summary>
    /// This class is used to adopt the PerformerChanged event of the COM world into a .Net event.
    /// </summary>
	public class PerformerNotifyAdapter : MarshalByRefObject
	{
		/// <summary>
		/// Delegate variables
		/// </summary>
		private COMPerformerEventHandler valueChangedDelegate;

		/// <summary>
		/// The object containing callback delegates
		/// </summary>
		public COMPerformerEventHandler ValueChangedDelegate 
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
		/// Lazily created once, so every read of AdoptedEvent returns the same instance.
		/// </summary>
		private PerformerEventHandler innerEvent;
		public PerformerEventHandler AdoptedEvent
		{
			get
			{
				if (innerEvent == null)
					innerEvent=new PerformerEventHandler(this.OnPerformerChanged);
				return innerEvent;
			}
		}
		
		public void OnPerformerChanged(IPerformer performer, PerformerStatus status, bool hanging)
		{
			// The COM side takes an integer flag: true becomes 1 and false becomes 0.
			int hangingAsInt=hanging?1:0;
			Notify( performer, (int)status, hangingAsInt);
		}

		private void Notify(object performer, int status, int hanging)
		{
            IntPtr objectAsKnownToComLib = IntPtr.Zero;
			Exception err = null;
			bool tracing = ComUtils.EntryExitLogging("IPMSPerformerEvents");
			
			try
			{
				if (tracing)
					ComUtils.LogEntry(this.GetType().Assembly.FullName,this.GetType().Name, "IPMSPerformerEvents.OnPerformerChanged");

				// With no delegate set, nothing is converted and the pointer stays IntPtr.Zero.
				if (valueChangedDelegate != null) 
				{
					// This uses the performer GUID, not the data object GUID, and the same GUID is
					// passed by ref to the delegate.
					ComUtils.returnPureAsRequestedCOMInterface( performer, ComUtils.IPMSPerformerGuid, out objectAsKnownToComLib);
					valueChangedDelegate(ref ComUtils.IPMSPerformerGuid, objectAsKnownToComLib, status, hanging);
				}
			}
			catch(Exception e)
			{
				// The exception is swallowed here and reaches only LogExit when tracing is on.
				err = ComUtils.ParseException( e );
			}
			finally
			{
				if (tracing)
					ComUtils.LogExit(this.GetType().Assembly.FullName, this.GetType().Name, "IPMSPerformerEvents.OnPerformerChanged", err);

				// Runs even when the delegate throws, so an obtained pointer is released.
				ComUtils.Release(objectAsKnownToComLib);
			}
		}
	}
}
