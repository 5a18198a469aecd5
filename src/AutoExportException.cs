namespace DalleRex.Export
{
	using System;

	/// <summary>
	/// Exception raised by the auto export.
	/// </summary>
	public class AutoExportException : ApplicationException
	{
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="astrMessage"></param>
		public AutoExportException(string astrMessage) : base(astrMessage)
		{
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="astrMessage"></param>
		/// <param name="ainnerException"></param>
		public AutoExportException(string astrMessage, Exception ainnerException) : base(astrMessage, ainnerException)
		{
		}
	}
}
