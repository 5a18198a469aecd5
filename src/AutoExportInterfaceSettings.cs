/*
 * Serialises the auto-export settings as one AutoExport element of the database's config file:
 * path, format, encoding and the enabled flag become attributes, and each export object becomes a
 * child element with its type, name and, if it has one, its parent's name. The element goes to
 * SetXMLElement before CheckAutoExportThread runs.
 */
using System.Xml;

using Valmebex.Utilities;

namespace DalleRex.Export
{
	public partial class AutoExportInterface
	{
		/// <summary>
		/// Writes what LoadSettings reads to the database's config file, then starts or stops the
		/// export as Enabled says.
		/// </summary>
		public void SaveSettings()
		{
			ConfigFile configFile = new ConfigFile(m_objDatabase.DataBaseLocation);
			XmlElement objXmlSection = configFile.CreateElement("AutoExport");

			objXmlSection.SetAttribute("path", Path);
			objXmlSection.SetAttribute("format", Format);
			objXmlSection.SetAttribute("encoding", TextEncoding.HeaderName);
			objXmlSection.SetAttribute("enabled", Enabled.ToString());

			foreach (AutoExportObject objAutoExportObject in AutoExportObjects)
			{
				XmlElement objXmlElement = objXmlSection.AppendChild(configFile.CreateElement("AutoExportObject")) as XmlElement;
				objXmlElement.SetAttribute("type", objAutoExportObject.ObjectType.ToString());
				objXmlElement.SetAttribute("description", objAutoExportObject.Name);
				// Objects without a parent get no parentName attribute, rather than an empty one.
				if (objAutoExportObject.Parent != null)
				{
					objXmlElement.SetAttribute("parentName", objAutoExportObject.Parent.Name);
				}
			}
			configFile.SetXMLElement(objXmlSection);

			CheckAutoExportThread();
		}
	}
}
