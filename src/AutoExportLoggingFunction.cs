using System;

namespace DalleRex.Export
{
    /// <summary>
    /// Defines function to log back after auto export has been done.
    /// Contains unique description, start time, end time.
    /// Auto exported from the logging history will occur to ensure all history
    /// is preserved
    /// </summary>
    public class AutoExportLoggingFunction
    {
        /// <summary>
        /// StartTime starts far in the future and EndTime at DateTime.MinValue, so the first
        /// UpdateDateTime call replaces both.
        /// </summary>
        public DateTime StartTime = new DateTime(2099, 1, 1, 0, 0, 0,0);
        public DateTime EndTime=new DateTime();
        public string Description = "";

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="strDescription"></param>
        public AutoExportLoggingFunction(string strDescription)
        {
            Description = strDescription;
        }

        /// <summary>
        /// Function to update the internal start and end dates where applicable
        /// </summary>
        /// <param name="newStartTime">Start time to check against stored start time</param>
        /// <param name="newEndTime">End time to check against EndTime</param>
        public void UpdateDateTime(DateTime newStartTime, DateTime newEndTime)
        {
            // The span only ever widens. An earlier start or a later end replaces the stored
            // value, and times inside the span change nothing.
            if (newStartTime < StartTime)
            {
                StartTime = newStartTime;
            }
            if (newEndTime > EndTime)
            {
                EndTime = newEndTime;
            }
        }
    }
}
