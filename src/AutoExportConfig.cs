using System;
using System.Collections;
using System.Xml;
using DalleRex.CommonData;

namespace DalleRex.Export
{
    /// <summary>
    /// Define which functinos have been auto exported.
    /// </summary>
    public class AutoExportConfig : LoggerConfig
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public AutoExportConfig()
            : this("")
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="strSiteName"></param>
        public AutoExportConfig(string strSiteName)
            : base(strSiteName)
        {
        }

        /// <summary>
        /// Save and Load cast every entry to AutoExportLoggingFunction, so any other type added
        /// here makes saving throw InvalidCastException.
        /// </summary>
        public ArrayList ExportFunctions = new ArrayList();

        /// <summary>
        /// This is the section name in the XML file that identifies the 
        /// start of the section unique to this derived logger config class
        /// </summary>
        /// <returns>Section name</returns>
        public override string GetCustomSectionName()
        {
            return "AutoExport";
        }

        /// <summary>
        /// Return if class is used for auto export
        /// </summary>
        public override bool IsAutoExport()
        {
            return true;
        }

        /// <summary>
        /// Sub to save the unique XML logger configuraiton section
        /// </summary>
        /// <param name="objAutoExportXMLElement">XmlElement for the node to insert the section to</param>
        protected override void SaveXMLLoggerConfigSection(XmlElement objAutoExportXMLElement)
        {
            // An empty list writes no LoggingFunction children, and loading that section later
            // yields an empty list.
            if (ExportFunctions.Count > 0)
            {
                foreach (AutoExportLoggingFunction objLoggingFunction in ExportFunctions)
                {
                    XmlElement objLoggingFunctionElement =
                        objAutoExportXMLElement.AppendChild(XMLDocument.CreateElement("LoggingFunction")) as XmlElement;
                    
                    // save
                    objLoggingFunctionElement.SetAttribute("description",objLoggingFunction.Description);
                    // Times are written with the current culture's format. Load reads them back
                    // with DateTime.Parse, which also uses the current culture, so both must run
                    // under the same culture.
                    objLoggingFunctionElement.SetAttribute("startTime",objLoggingFunction.StartTime.ToString());
                    objLoggingFunctionElement.SetAttribute("endTime",objLoggingFunction.EndTime.ToString());
                }
            }
        }

        /// <summary>
        /// Loads unique logger config XML section
        /// Should clear function list before loading.
        /// </summary>
        /// <param name="objAutoExportXMLElement">XmlElement containing node</param>
        protected override void LoadXMLLoggerConfigSection(XmlElement objAutoExportXMLElement)
        {
            // Cleared first so that a reload replaces the list instead of appending duplicates.
            ExportFunctions.Clear();

            // GetElementsByTagName matches descendants at any depth, not only direct children.
            foreach (XmlElement objLoggingFunctionElement
                in objAutoExportXMLElement.GetElementsByTagName("LoggingFunction"))
            {
                AutoExportLoggingFunction objLoggingFunction =
                    new AutoExportLoggingFunction(GetXMLAttributeString(objLoggingFunctionElement, "description", ""));

                // A missing attribute yields "" and DateTime.Parse throws FormatException. The
                // load then stops, leaving only the functions read so far in the list.
                objLoggingFunction.StartTime =
                    DateTime.Parse(GetXMLAttributeString(objLoggingFunctionElement, "startTime", ""));
                objLoggingFunction.EndTime =
                    DateTime.Parse(GetXMLAttributeString(objLoggingFunctionElement, "endTime", ""));

                ExportFunctions.Add(objLoggingFunction);
            }
        }

        /// <summary>
        /// Function to return logging function exists in the array by description string.
        /// </summary>
        /// <param name="strDescription">Description to search for.</param>
        /// <returns>AutoExportLoggingFunction if exists in array</returns>
        public AutoExportLoggingFunction GetLoggingFunction(string strDescription)
        {
            AutoExportLoggingFunction objFunction = null;

            foreach (AutoExportLoggingFunction objTmpFunction in ExportFunctions)
            {
                // The comparison ignores case, so "Flow" matches "FLOW". A null description on
                // either side throws. With duplicates the first match wins, and null is returned
                // when nothing matches.
                if (objTmpFunction.Description.ToUpper() == strDescription.ToUpper())
                {
                    objFunction = objTmpFunction;
                    break;
                }
            }
            return objFunction;
        }
    }
}
