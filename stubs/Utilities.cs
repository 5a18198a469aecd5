// Stand-in for the host program's utility library (namespace Valmebex.Utilities): an XML config
// file and a date helper, with only the members that the plug-ins in src/ call. The real library
// ships with the host.
using System;
using System.IO;
using System.Xml;

namespace Valmebex.Utilities
{
	/// <summary>
	/// Config.xml in a folder: each section is an element under the root, each value an attribute
	/// of its section. Every Set saves the file at once.
	/// </summary>
	public class ConfigFile
	{
		/// <summary>
		/// The folder of the application's own config file; the host sets it.
		/// </summary>
		public static string ApplicationFolder = AppDomain.CurrentDomain.BaseDirectory;

		private string m_strFileName;
		private XmlDocument m_xmlDocument = new XmlDocument();

		public ConfigFile() : this(ApplicationFolder)
		{
		}

		public ConfigFile(string a_strFolder)
		{
			m_strFileName = Path.Combine(a_strFolder, "Config.xml");
			if (File.Exists(m_strFileName))
			{
				m_xmlDocument.Load(m_strFileName);
			}
			else
			{
				m_xmlDocument.AppendChild(m_xmlDocument.CreateElement("Config"));
			}
		}

		public XmlElement GetXMLElement(string a_strSection)
		{
			return m_xmlDocument.DocumentElement[a_strSection];
		}

		public XmlNodeList GetXMLChildNodes(string a_strSection)
		{
			XmlElement xmlSection = GetXMLElement(a_strSection);
			return xmlSection != null ? xmlSection.ChildNodes : null;
		}

		public XmlElement CreateElement(string a_strName)
		{
			return m_xmlDocument.CreateElement(a_strName);
		}

		/// <summary>
		/// Puts the section in the file, in place of the one of the same name, and saves.
		/// </summary>
		public void SetXMLElement(XmlElement a_xmlSection)
		{
			XmlElement xmlOld = GetXMLElement(a_xmlSection.Name);
			if (xmlOld == null)
			{
				m_xmlDocument.DocumentElement.AppendChild(a_xmlSection);
			}
			else if (xmlOld != a_xmlSection)
			{
				m_xmlDocument.DocumentElement.ReplaceChild(a_xmlSection, xmlOld);
			}
			m_xmlDocument.Save(m_strFileName);
		}

		public string GetString(string a_strSection, string a_strKey, string a_strDefault)
		{
			XmlElement xmlSection = GetXMLElement(a_strSection);
			return xmlSection != null && xmlSection.HasAttribute(a_strKey) ? xmlSection.GetAttribute(a_strKey) : a_strDefault;
		}

		public bool GetBoolean(string a_strSection, string a_strKey, bool a_blnDefault)
		{
			return Convert.ToBoolean(GetString(a_strSection, a_strKey, a_blnDefault.ToString()));
		}

		public void SetString(string a_strSection, string a_strKey, string a_strValue)
		{
			XmlElement xmlSection = GetXMLElement(a_strSection) ?? CreateElement(a_strSection);
			xmlSection.SetAttribute(a_strKey, a_strValue);
			SetXMLElement(xmlSection);
		}
	}

	public class DateTimeUtilities
	{
		/// <summary>
		/// The time rounded down to a whole multiple of the interval.
		/// </summary>
		public static DateTime RoundDateTimeDown(DateTime a_dtTime, TimeSpan a_tsInterval)
		{
			return new DateTime(a_dtTime.Ticks - a_dtTime.Ticks % a_tsInterval.Ticks, a_dtTime.Kind);
		}
	}
}
