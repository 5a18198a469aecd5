// Stand-in for the host program's common data library (namespace DalleRex.CommonData): the
// object tree, logged readings, logger config files and the message queue, with only the members
// that the plug-ins in src/ and the stand-in host call. The real library ships with the host.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Xml;

namespace DalleRex.CommonData
{
	[Flags]
	public enum ObjectType
	{
		Object = 1,
		Department = 2,
		LoggingStation = 4,
		Site = 8,
		DataObject = 16,
		EventData = 32,
		Project = 64,
		File = 128,
		Range = 256,
		Log = 512
	}

	/// <summary>
	/// An object of the database tree.
	/// </summary>
	public class PWObject
	{
		public delegate PWObject RecurseObjectsHandler(PWObject a_objPWObject, object a_objData);

		public string Name;
		public ObjectType DataObjectType;
		public PWObject Parent;
		public ArrayList Children = new ArrayList();
		public Hashtable CustomValues = new Hashtable();
		public DateTime SelectedDataStart = DateTime.MinValue;
		public DateTime SelectedDataEnd = DateTime.MinValue;

		public PWObject(string a_strName, ObjectType a_eObjectType, PWObject a_objParent)
		{
			Name = a_strName;
			DataObjectType = a_eObjectType;
			Parent = a_objParent;
			if (a_objParent != null)
			{
				a_objParent.Children.Add(this);
			}
		}

		public string LongName
		{
			get { return Name; }
		}

		/// <summary>
		/// Calls the handler on this object, then on its descendants, and returns the first
		/// non-null answer.
		/// </summary>
		public PWObject RecurseObjects(RecurseObjectsHandler a_objHandler, object a_objData)
		{
			PWObject objFound = a_objHandler(this, a_objData);
			for (int i = 0; objFound == null && i < Children.Count; i++)
			{
				objFound = ((PWObject)Children[i]).RecurseObjects(a_objHandler, a_objData);
			}
			return objFound;
		}

		public PWObject GetAssociatedSite()
		{
			PWObject objPWObject = this;
			while (objPWObject != null && objPWObject.DataObjectType != ObjectType.Site)
			{
				objPWObject = objPWObject.Parent;
			}
			return objPWObject;
		}

		public override string ToString()
		{
			return Name;
		}
	}

	/// <summary>
	/// Timed readings of one data object of a site.
	/// </summary>
	public class LoggingFunction
	{
		public string SiteName = "";
		public string Description = "";
		public TimeSpan DataInterval = TimeSpan.FromMinutes(15);
		public SortedList<DateTime, double> Readings = new SortedList<DateTime, double>();

		public LoggingFunction(string a_strSiteName, string a_strDescription)
		{
			SiteName = a_strSiteName;
			Description = a_strDescription;
		}

		public DateTime DataStart
		{
			get { return Readings.Count > 0 ? Readings.Keys[0] : DateTime.MinValue; }
		}

		public DateTime DataFinish
		{
			get { return Readings.Count > 0 ? Readings.Keys[Readings.Count - 1] : DateTime.MinValue; }
		}
	}

	public enum EventDataBlockTypes { Default }

	/// <summary>
	/// Readings logged as events.
	/// </summary>
	public class EventData
	{
		private LoggingFunction m_objEvents;

		public EventData(LoggingFunction a_objEvents)
		{
			m_objEvents = a_objEvents;
		}

		public LoggingFunction CreateNonDerivedLoggingFunction(EventDataBlockTypes a_eBlockType, int a_intChannel)
		{
			LoggingFunction objLoggingFunction = new LoggingFunction(m_objEvents.SiteName, m_objEvents.Description);
			objLoggingFunction.DataInterval = m_objEvents.DataInterval;
			lock (m_objEvents)
			{
				foreach (KeyValuePair<DateTime, double> objReading in m_objEvents.Readings)
				{
					objLoggingFunction.Readings.Add(objReading.Key, objReading.Value);
				}
			}
			return objLoggingFunction;
		}
	}

	/// <summary>
	/// A site's configuration file; a subclass keeps its own section under GetCustomSectionName().
	/// </summary>
	public class LoggerConfig
	{
		public string SiteName = "";
		public string FileName = "";
		public XmlDocument XMLDocument = null;

		public LoggerConfig(string a_strSiteName)
		{
			SiteName = a_strSiteName;
		}

		public virtual string GetCustomSectionName()
		{
			return "";
		}

		public virtual bool IsAutoExport()
		{
			return false;
		}

		protected virtual void SaveXMLLoggerConfigSection(XmlElement a_xmlSection)
		{
		}

		protected virtual void LoadXMLLoggerConfigSection(XmlElement a_xmlSection)
		{
		}

		public string GetXMLAttributeString(XmlElement a_xmlElement, string a_strName, string a_strDefault)
		{
			XmlAttribute xmlAttribute = a_xmlElement.Attributes[a_strName];
			return xmlAttribute != null ? xmlAttribute.Value : a_strDefault;
		}

		public void Save()
		{
			XMLDocument = new XmlDocument();
			XmlElement xmlRoot = XMLDocument.AppendChild(XMLDocument.CreateElement("LoggerConfig")) as XmlElement;
			xmlRoot.SetAttribute("siteName", SiteName);
			SaveXMLLoggerConfigSection(xmlRoot.AppendChild(XMLDocument.CreateElement(GetCustomSectionName())) as XmlElement);
			XMLDocument.Save(FileName);
		}

		public void Load(string a_strFileName)
		{
			FileName = a_strFileName;
			XMLDocument = new XmlDocument();
			XMLDocument.Load(a_strFileName);
			SiteName = GetXMLAttributeString(XMLDocument.DocumentElement, "siteName", "");
			XmlElement xmlSection = XMLDocument.DocumentElement[GetCustomSectionName()];
			if (xmlSection != null)
			{
				LoadXMLLoggerConfigSection(xmlSection);
			}
		}
	}

	/// <summary>
	/// A queue between threads: Get waits for an item when asked to, until Dispose1 wakes it.
	/// </summary>
	public class ThreadMessageQueue<T> where T : class
	{
		private Queue<T> m_objQueue = new Queue<T>();
		private bool m_blnDisposed = false;

		public void Put(T a_objItem)
		{
			lock (m_objQueue)
			{
				m_objQueue.Enqueue(a_objItem);
				Monitor.PulseAll(m_objQueue);
			}
		}

		public T Get(bool a_blnWait)
		{
			lock (m_objQueue)
			{
				while (a_blnWait && m_objQueue.Count == 0 && !m_blnDisposed)
				{
					Monitor.Wait(m_objQueue);
				}
				return m_objQueue.Count > 0 && !m_blnDisposed ? m_objQueue.Dequeue() : null;
			}
		}

		public void RemoveAllQueuedIems()
		{
			lock (m_objQueue)
			{
				m_objQueue.Clear();
			}
		}

		public void Dispose1()
		{
			lock (m_objQueue)
			{
				m_blnDisposed = true;
				Monitor.PulseAll(m_objQueue);
			}
		}
	}
}
