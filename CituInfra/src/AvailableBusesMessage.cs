/*
 * Wraps the set of buses found on the device in a message tagged "Available Buses". Its text form
 * is the per-bus flag listing of the sub-message, or an empty string when no data is set.
 */
using CituInfra.Enums;
using OEMToolsCore.Messages;
using System.Collections.Generic;

namespace CituInfra
{
	public class AvailableBusesMessage : MessageBase<AvailableBusesSubMessage>
	{
		#region Const
		private const string RESPONSE_TYPE = "Available Buses";
		#endregion

		#region Ctor
		public AvailableBusesMessage(IEnumerable<BusType> availableBuses) : base(RESPONSE_TYPE)
		{
			Data = new AvailableBusesSubMessage(availableBuses);
		}
		#endregion

		#region Overloaded Methods
		public override string ToString()
		{
			if (Data == null)
			{
				return string.Empty;
			}

			return Data.ToString();
		}
		#endregion
	}
}
