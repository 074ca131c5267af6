/*
 * Forwards performer progress notifications from a .NET handler to one COM callback delegate.
 * OnPerformerProgressChanged passes its values straight to Notify. When a delegate is set, Notify
 * obtains two interface pointers, one for the performer and one for the accompanying data object,
 * calls the delegate with progress and completion between them, and releases both pointers
 * afterwards.
 */
using System;
using Zentevik.EvvaVex.Public.Interfaces.Job.Performer;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Public.Exceptions;

namespace Zentevik.EvvaVex.Private.Base.Com2Dotnet.Framework.NotificationAdapters
{
    /// <summary>
    /// This class is used to adopt the PerformerProgressChanged event of the COM world into a .Net event.
    /// </summary>
	public class PerformerProgressNotifyAdapter : MarshalByRefObject
	{
		/// <summary>
		/// Delegate variables
		/// </summary>
		private COMPerformerProgressEventHandler valueChangedDelegate;

		/// <summary>
		/// The object containing callback delegates
		/// </summary>
		public COMPerformerProgressEventHandler ValueChangedDelegate 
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
		/// Cached after the first read, so the same handler instance is always returned.
		/// </summary>
		private PerformerProgressEventHandler innerEvent;
		public PerformerProgressEventHandler AdoptedEvent
		{
			get
			{
				if (innerEvent == null)
					innerEvent=new PerformerProgressEventHandler(this.OnPerformerProgressChanged);
				return innerEvent;
			}
		}
		
		/// <summary>
		/// Progress and completion are passed through unchanged, with no range check or scaling.
		/// </summary>
		public void OnPerformerProgressChanged(IPerformer performer, int progress, int completion, IDataObject dataObject)
		{
			Notify( performer, progress, completion, dataObject);
		}

		private void Notify(object performer, int progress, int completion, object dataObject)
		{
            IntPtr performerObjectAsKnownToComLib = IntPtr.Zero;
			IntPtr dataObjectAsKnownToComLib = IntPtr.Zero;
			Exception err = null;
			bool tracing = ComUtils.EntryExitLogging("IPMSPerformerProgressEvents");
			
			try
			{
				if (tracing)
					ComUtils.LogEntry(this.GetType().Assembly.FullName, this.GetType().Name, "IPMSPerformerProgressEvents.OnPerformerProgressChanged");

				// Both conversions depend on this check, so without a listener neither pointer is
				// obtained.
				if (valueChangedDelegate != null)  
				{
					// Each object gets the GUID of its own interface: the performer GUID for the
					// performer and the data object GUID for the data object.
					ComUtils.returnPureAsRequestedCOMInterface( performer, ComUtils.IPMSPerformerGuid, out performerObjectAsKnownToComLib);
					ComUtils.returnPureAsRequestedCOMInterface( dataObject, ComUtils.IPMSDataObjectGuid, out dataObjectAsKnownToComLib);
					valueChangedDelegate(ref ComUtils.IPMSPerformerGuid, performerObjectAsKnownToComLib, progress, completion, ref ComUtils.IPMSDataObjectGuid, dataObjectAsKnownToComLib);
				}
			}
			catch(Exception e)
			{
				// Not rethrown, so a COM-side failure is only visible in the exit log when
				// tracing.
				err = ComUtils.ParseException( e );
			}
			finally
			{
				if (tracing)
					ComUtils.LogExit(this.GetType().Assembly.FullName, this.GetType().Name, "IPMSPerformerProgressEvents.OnPerformerProgressChanged", err);

				// Both pointers are released in the finally block, including when the second
				// conversion or the delegate throws.
				ComUtils.Release(performerObjectAsKnownToComLib);
				ComUtils.Release(dataObjectAsKnownToComLib);
			}
		}
	}
}
