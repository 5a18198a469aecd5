using System;

namespace DalleRex.Export
{
	/// <summary>
	/// Summary description for ExportException.
	/// </summary>
	public class ExportException : System.ApplicationException 
	{
		/// <summary>
		/// Carries a localised resource message; ShowError in ExportDataForm displays only Message.
		/// </summary>
		public ExportException(string astrMessage) : base(astrMessage)
		{}

		public ExportException(string astrMessage, Exception ainnerException) : base(astrMessage, ainnerException)
		{}
	}//class - ExportException
}//namespace - DalleRex.Export
