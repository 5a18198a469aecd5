// Stand-in for the host program's database library (namespace DalleRex.DataBaseLibrary): a
// database held in memory, with its folder for config files and the events the plug-ins follow.
// Only the members that the plug-ins in src/ and the stand-in host call. The real library ships
// with the host.
using System;
using System.Collections.Generic;
using System.IO;
using DalleRex.CommonData;
using DalleRex.PlugIn;

namespace DalleRex.DataBaseLibrary
{
	public class DataBaseBuildEventArgs : EventArgs { }

	public class PWObjectEventArgs : EventArgs
	{
		public readonly PWObject PWObject;

		public PWObjectEventArgs(PWObject a_objPWObject)
		{
			PWObject = a_objPWObject;
		}
	}

	public class RenamePWObjectEventArgs : PWObjectEventArgs
	{
		public readonly string OldName;

		public RenamePWObjectEventArgs(PWObject a_objPWObject, string a_strOldName) : base(a_objPWObject)
		{
			OldName = a_strOldName;
		}
	}

	public class UpdatePWObjectEventArgs : PWObjectEventArgs
	{
		public readonly bool Update;
		/// <summary>
		/// The readings that have just been logged.
		/// </summary>
		public readonly LoggingFunction m_NewData;

		public UpdatePWObjectEventArgs(PWObject a_objPWObject, bool a_blnUpdate, LoggingFunction a_objNewData) : base(a_objPWObject)
		{
			Update = a_blnUpdate;
			m_NewData = a_objNewData;
		}
	}

	public class ExportEventArgs : EventArgs
	{
		public readonly string SiteName;
		public readonly string FullDesc;
		public readonly DateTime Start;
		public readonly DateTime Finish;

		public ExportEventArgs(LoggingFunction a_objNewData)
		{
			SiteName = a_objNewData.SiteName;
			FullDesc = a_objNewData.Description;
			Start = a_objNewData.DataStart;
			Finish = a_objNewData.DataFinish;
		}
	}

	public delegate void BuildDatabaseStartEventHandler(Object sender, DataBaseBuildEventArgs e);
	public delegate void BuildDatabaseFinishEventHandler(Object sender, DataBaseBuildEventArgs e);
	public delegate void RenamePWObjectEventHandler(Object sender, RenamePWObjectEventArgs e);
	public delegate void RemovePWObjectEventHandler(Object sender, PWObjectEventArgs e);
	public delegate void RemovingPWObjectEventHandler(Object sender, PWObjectEventArgs e);
	public delegate void ExportDataPostPWObjectCreationEventHandler(Object sender, UpdatePWObjectEventArgs e);

	public class ObjectManager
	{
		public readonly PWObject Root = new PWObject("Database", ObjectType.Object, null);

		/// <summary>
		/// Finds an object by name and type among the children of a_objParent, or among all its
		/// descendants when a_blnRecurse is set; a null parent searches the whole database. A
		/// search for a DataObject also finds EventData.
		/// </summary>
		public PWObject FindObject(string a_strName, ObjectType a_eObjectType, PWObject a_objParent, bool a_blnRecurse)
		{
			bool blnRecurse = a_blnRecurse || a_objParent == null;
			foreach (PWObject objChild in (a_objParent ?? Root).Children)
			{
				if (string.Compare(objChild.Name, a_strName, true) == 0 && (objChild.DataObjectType == a_eObjectType
					|| a_eObjectType == ObjectType.DataObject && objChild.DataObjectType == ObjectType.EventData))
				{
					return objChild;
				}
				PWObject objFound = blnRecurse ? FindObject(a_strName, a_eObjectType, objChild, true) : null;
				if (objFound != null)
				{
					return objFound;
				}
			}
			return null;
		}
	}

	public class DataBase
	{
		public static bool Initialising = false;

		public readonly string DataBaseLocation;
		public readonly ObjectManager Manager = new ObjectManager();
		private Dictionary<PWObject, LoggingFunction> m_objLoggedData = new Dictionary<PWObject, LoggingFunction>();

		public event BuildDatabaseStartEventHandler OnBuildDatabaseStartEventHandler;
		public event BuildDatabaseFinishEventHandler OnBuildDatabaseFinishEventHandler;
		public event RenamePWObjectEventHandler OnRenamePWObjectEventHandler;
		public event RemovePWObjectEventHandler OnRemovePWObjectEventHandler;
		public event RemovingPWObjectEventHandler OnRemovingPWObjectEventHandler;
		public event ExportDataPostPWObjectCreationEventHandler OnExportDataPostPWObjectCreationEventHandler;

		public DataBase(string a_strLocation)
		{
			DataBaseLocation = Path.GetFullPath(a_strLocation);
			Directory.CreateDirectory(DataBaseLocation);
		}

		public PWObject RootPWObject
		{
			get { return Manager.Root; }
		}

		public PWObject FindObject(string a_strName, ObjectType a_eObjectType, PWObject a_objParent, bool a_blnRecurse)
		{
			return Manager.FindObject(a_strName, a_eObjectType, a_objParent, a_blnRecurse);
		}

		/// <summary>
		/// All readings logged for the object, or null when it has none.
		/// </summary>
		public LoggingFunction GetLoggedData(PWObject a_objPWObject)
		{
			LoggingFunction objLoggingFunction;
			lock (m_objLoggedData)
			{
				m_objLoggedData.TryGetValue(a_objPWObject, out objLoggingFunction);
			}
			return objLoggingFunction;
		}

		public EventData GetEventData(PWObject a_objPWObject)
		{
			return new EventData(GetLoggedData(a_objPWObject));
		}

		private string ConfigFileName(string a_strSiteName, LoggerConfig a_objConfig, bool a_blnVirtual)
		{
			return Path.Combine(DataBaseLocation, a_strSiteName + "." + a_objConfig.GetCustomSectionName() + (a_blnVirtual ? ".virtual" : "") + ".setup.xml");
		}

		/// <summary>
		/// The saved config of the given LoggerConfig type of the object's site, or null.
		/// </summary>
		public object GetConfigData(PWObject a_objPWObject, Type a_objConfigType)
		{
			PWObject objSite = GetAssociatedSite(a_objPWObject);
			LoggerConfig objConfig = Activator.CreateInstance(a_objConfigType) as LoggerConfig;
			string strFileName = objSite != null ? ConfigFileName(objSite.Name, objConfig, false) : "";
			if (!File.Exists(strFileName))
			{
				return null;
			}
			objConfig.Load(strFileName);
			return objConfig;
		}

		public void SetConfigData(LoggerConfig a_objConfig)
		{
			SetConfigData(a_objConfig, false);
		}

		public void SetConfigData(LoggerConfig a_objConfig, bool a_blnVirtual)
		{
			a_objConfig.FileName = ConfigFileName(a_objConfig.SiteName, a_objConfig, a_blnVirtual);
			a_objConfig.Save();
		}

		public static bool ContainsLoggingFunctions(PWObject a_objPWObject, IHostBI a_objHost)
		{
			return (a_objHost.GetAppInfo().Database as DataBase).ContainsLoggingFunctions(a_objPWObject);
		}

		/// <summary>
		/// Whether the object or one of its descendants has readings.
		/// </summary>
		public bool ContainsLoggingFunctions(PWObject a_objPWObject)
		{
			return a_objPWObject.RecurseObjects(delegate(PWObject objPWObject, object objData)
				{ return GetLoggedData(objPWObject) != null ? objPWObject : null; }, null) != null;
		}

		public static PWObject GetAssociatedSite(PWObject a_objPWObject)
		{
			return a_objPWObject.GetAssociatedSite();
		}

		/// <summary>
		/// The number a description ends with ("Alarm 2" is channel 2), else 0.
		/// </summary>
		public static int GetChannelNumberFromDescription(string a_strDescription)
		{
			int intStart = a_strDescription.Length;
			while (intStart > 0 && char.IsDigit(a_strDescription[intStart - 1]))
			{
				intStart--;
			}
			return intStart < a_strDescription.Length ? int.Parse(a_strDescription.Substring(intStart)) : 0;
		}

		// The host's side: building, logging, renaming and removing.

		public void Build()
		{
			Initialising = true;
			if (OnBuildDatabaseStartEventHandler != null)
			{
				OnBuildDatabaseStartEventHandler(this, new DataBaseBuildEventArgs());
			}
			Initialising = false;
			if (OnBuildDatabaseFinishEventHandler != null)
			{
				OnBuildDatabaseFinishEventHandler(this, new DataBaseBuildEventArgs());
			}
		}

		/// <summary>
		/// Logs a reading for the object and raises the export event with it.
		/// </summary>
		public void LogReading(PWObject a_objPWObject, DateTime a_dtTime, double a_dblValue)
		{
			PWObject objSite = GetAssociatedSite(a_objPWObject);
			string strSiteName = objSite != null ? objSite.Name : "";
			LoggingFunction objNewData = new LoggingFunction(strSiteName, a_objPWObject.Name);
			objNewData.Readings.Add(a_dtTime, a_dblValue);
			LoggingFunction objLoggingFunction;
			lock (m_objLoggedData)
			{
				objLoggingFunction = GetLoggedData(a_objPWObject);
				if (objLoggingFunction == null)
				{
					objLoggingFunction = m_objLoggedData[a_objPWObject] = new LoggingFunction(strSiteName, a_objPWObject.Name);
				}
			}
			lock (objLoggingFunction)
			{
				objLoggingFunction.Readings[a_dtTime] = a_dblValue;
			}
			if (OnExportDataPostPWObjectCreationEventHandler != null)
			{
				OnExportDataPostPWObjectCreationEventHandler(this, new UpdatePWObjectEventArgs(a_objPWObject, true, objNewData));
			}
		}

		public void Rename(PWObject a_objPWObject, string a_strNewName)
		{
			string strOldName = a_objPWObject.Name;
			a_objPWObject.Name = a_strNewName;
			if (OnRenamePWObjectEventHandler != null)
			{
				OnRenamePWObjectEventHandler(this, new RenamePWObjectEventArgs(a_objPWObject, strOldName));
			}
		}

		public void Remove(PWObject a_objPWObject)
		{
			if (OnRemovingPWObjectEventHandler != null)
			{
				OnRemovingPWObjectEventHandler(this, new PWObjectEventArgs(a_objPWObject));
			}
			a_objPWObject.Parent.Children.Remove(a_objPWObject);
			lock (m_objLoggedData)
			{
				m_objLoggedData.Remove(a_objPWObject);
			}
			if (OnRemovePWObjectEventHandler != null)
			{
				OnRemovePWObjectEventHandler(this, new PWObjectEventArgs(a_objPWObject));
			}
		}
	}
}
