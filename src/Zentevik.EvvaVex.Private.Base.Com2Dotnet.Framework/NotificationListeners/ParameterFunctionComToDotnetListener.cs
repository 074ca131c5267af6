using System;

using Zentevik.EvvaVex.Public.Exceptions;
using Zentevik.EvvaVex.Private.Base.Com2Dotnet;
using Zentevik.EvvaVex.Private.Base.Com2Dotnet.Ipms.FSF;
using Zentevik.EvvaVex.Private.Base.Utilities;
using Zentevik.EvvaVex.Public.Interfaces.Services.FSF.Controller;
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
	public class ParameterFunctionComToDotnetListener : ConnectionPointSinkSubscriber, IPMSParameterFunctionNotify
	{
		#region private fields

		/// <summary>
		/// PMSParameterFunction event delegate.
		/// </summary>
		private ParameterFunctionEventHandler parameterFunctionEventDelegate = null;

		/// <summary>
		/// Reference to IParameterFunction.
		/// </summary>
		private object parameterFunction = null;

		#endregion

		#region constructor

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="aComObject">The wrapped COM component object.</param>
		/// <param name="theRiid">The Guid</param>
		public ParameterFunctionComToDotnetListener(object aComObject, Guid theRiid)
			:
			base(aComObject, theRiid)
		{
		}

		#endregion

		#region public properties

		/// <summary>
		/// Set Parameter Function object reference.
		/// </summary>
		public void SetParameterFunction(object parameterFunctionRef)
		{
			// Until this is called, handlers receive null as the parameter function.
			parameterFunction = parameterFunctionRef;
		}

		/// <summary>
		/// PMSParameterFunction event delegate.
		/// </summary>
		public ParameterFunctionEventHandler ParameterFunctionEventDelegate
		{
			get { return parameterFunctionEventDelegate; }
			set { parameterFunctionEventDelegate = value; }
		}

		#endregion

		#region Implementation of ConnectionPointSinkSubscriber

		/// <summary>
		/// Unadvise is allowed only while no handler delegate is assigned.
		/// </summary>
		public override bool CanUnadvise()
		{
			bool returnedValue = false;
			if( parameterFunctionEventDelegate == null )
			{
				returnedValue = true;
			}

			return returnedValue;
		}

		#endregion

		#region Implementation of IPMSParameterFunctionNotify

		/// <summary>
		/// Notifies about Parameter Function changed event.
		/// </summary>
		/// <remarks>
		/// This method is called by COM component. Implement.
		/// </remarks>
		public virtual void OnParameterFunctionChanged(IntPtr pEventData)
		{
			Exception comToDotnetException = null;

			// Read once so entry and exit logging always match for this call.
			bool entryExitLogging = ComUtils.EntryExitLogging("IPMSParameterFunctionNotify");

			try
			{
				if( entryExitLogging )
				{
					ComUtils.LogEntry(this.GetType().Assembly.FullName,
						this.GetType().Name, "IPMSParameterFunctionNotify.OnParameterFunctionChanged");
				}

				// Event data is always IPMSDataObject, so use it. 
				object pmsDataObject = PureDotnetWrapperFactory.GetPureDotnetWrapperFor(
					pEventData, "CPMSDataObject");

				// Acquire a lock for the key components.
				lock(listenerLockObject)
				{
					// Notify Dot Net event hanlders that event has occurred.
					if(parameterFunctionEventDelegate != null)
					{
						// The 'as' cast gives the handler null when the stored object is unset or
						// not an IParameterFunction, while the data object cast throws if the
						// wrapper has another type. The handler runs while the lock is held.
						parameterFunctionEventDelegate(parameterFunction as IParameterFunction, (IDataObject)pmsDataObject);
					}

				}
			}
			catch( Exception e )
			{
				// Any failure, including an invalid cast, is converted here before logging and
				// rethrow.
				comToDotnetException = ComUtils.ParseException(e);
			}
			finally
			{
				if( entryExitLogging )
				{
					ComUtils.LogExit(this.GetType().Assembly.FullName,
						this.GetType().Name, "IPMSParameterFunctionNotify.OnParameterFunctionChanged",
						comToDotnetException);
				}
			}

			// Thrown only after the exit log has recorded it.
			if (comToDotnetException != null)
			{
				throw comToDotnetException;
			}
		}

		#endregion
	}
}
