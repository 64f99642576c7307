/*
 * Carries column headers in a "Table Headers" message and prints them as one comma-separated line.
 */
using OEMToolsCore.Messages;
using System.Collections.Generic;
using System.Linq;

namespace CituInfra
{
	public class TableHeadersMessage : MessageBase<string[]>
	{
		#region Const
		private const string RESPONSE_TYPE = "Table Headers";
		#endregion

		#region Ctor
		public TableHeadersMessage(IEnumerable<string> tableHeaders) : base(RESPONSE_TYPE)
		{
			// The headers are copied into an array now, so later changes to the source sequence
			// are not seen. A null sequence throws.
			Data = tableHeaders.ToArray();
		}
		#endregion

		#region Overloaded Methods
		public override string ToString()
		{
			if (Data == null)
			{
				return string.Empty;
			}

			return string.Join(", ", Data);
		}
		#endregion
	}
}
