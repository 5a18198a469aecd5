/*
 * Exports logged data automatically through whichever file-format plug-in is selected, in response
 * to database events. Init fetches the format plug-ins from the host and subscribes to the
 * database; each finished database build calls LoadSettings, which reads the output path, format,
 * encoding, tagged objects and enabled flag, then picks a consumer. New or updated data passing
 * AllowedToProcessObject is queued as a {FileAction, ExportEventArgs} pair, drained either by a
 * background thread that blocks on the queue or by a daily timer. StartExport resolves each queued
 * item back to a data object and hands it to the plug-in, directly for plug-ins that export
 * everything, or through ExportObject and the tag list otherwise. Rename and remove events either
 * edit the tag list or emit rename/delete output, and Term unsubscribes and stops the consumers.
 */
using System;

using System.Reflection;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Text;
using System.IO;
using System.Resources;
using System.Threading;

using System.Windows.Forms;

using System.Xml;

using Valmebex.Utilities;

using DalleRex.CommonLib;
using DalleRex.CommonData;
using DalleRex.PlugIn;
using DalleRex.DataBaseLibrary;

namespace DalleRex.Export
{
	public partial class AutoExportInterface : IPlugBI
	{
		/// <summary>
		/// Form IDs sent to the host's CreatePlugInForm as ints and cast back in CreateForm;
		/// AutoExportData is 0.
		/// </summary>
		private enum FormID {
			AutoExportData
		};
	
		/// <summary>
		/// Localized menu, warning and error strings come from the "Export.Language" resources
		/// embedded in this assembly.
		/// </summary>
		private static ResourceManager resourceManager = new ResourceManager("Export.Language",Assembly.GetExecutingAssembly());

		private DataBase m_objDatabase = null;
		private AutoExportConfig m_autoExportConfig = null;
		private bool m_blnEnabled = false;
		/// <summary>
		/// Filled by GetExportPlugIns during Init; the Format setter searches it, so Init must run
		/// before Format is assigned.
		/// </summary>
		public ArrayList m_arlExportPlugIns = null;
		/// <summary>
		/// The selected format plug-in; while it is null nothing is exported, and most handlers
		/// check it before use.
		/// </summary>
		public IPlugInFileFormat m_objFileFormatPlugIn = null;
		private bool m_blnRenameUpdate = false;
		private int m_intNumberOfExports = 0;
		private ProgressForm m_objProgressForm = null;
		private bool m_blnShowProgress = false;
		/// <summary>
		/// Queue consumer used in thread mode, started by CheckAutoExportThread.
		/// </summary>
		private Thread threadAutoExport = null;
		/// <summary>
		/// Created lazily by SetNewTime in timer mode; its callback drains the queue once a day.
		/// </summary>
		private System.Threading.Timer m_autoExportTimer = null;
		private System.Threading.TimerCallback exportTimerCallback;
		/// <summary>
		/// Holds object[] {FileAction, ExportEventArgs} items put by the post-creation handler and
		/// taken by the thread or the timer.
		/// </summary>
		private CommonData.ThreadMessageQueue<object> queueExport = new CommonData.ThreadMessageQueue<object>();
		private DalleRex.PlugIn.IHostBI m_objHost = null;

		/// <summary>
		/// m_Exit ends the background thread's loop and m_ExitTimerThread ends the timer's drain
		/// loop; CheckAutoExportThread sets them so only one consumer mode is active, and sets both
		/// true when disabled.
		/// </summary>
		bool m_Exit = false;
		bool m_ExitTimerThread = false;
		/// <summary>
		/// Tags of name and ObjectType, with an optional parent tag, loaded from config or added by
		/// AddItem; used for filtering and matching exports.
		/// </summary>
		public ArrayList AutoExportObjects = new ArrayList();
		/// <summary>
		/// Output folder, copied into the plug-in's OutputPath before each export.
		/// </summary>
		public string Path = "";
		
		/// <summary>
		/// The getter gives the selected FormatID or an empty string; the setter matches ignoring
		/// case after removing spaces from the value, so "a b" selects FormatID "AB", and an
		/// unmatched value leaves no plug-in selected.
		/// </summary>
		public string Format
		{
			get 
			{ 
				if (m_objFileFormatPlugIn != null)
				{
					return m_objFileFormatPlugIn.FormatID;
				}
				return "";
			}
			set 
			{
				// Same lock the handlers and StartExport take, so the plug-in cannot be swapped
				// during an export.
				lock (this)
				{
					m_objFileFormatPlugIn = null;
					foreach (IPlugInFileFormat objFileFormatPlugIn  in m_arlExportPlugIns)
					{
						if (objFileFormatPlugIn.FormatID.ToUpper() == value.Replace(" ","").ToUpper()) 
						{
							m_objFileFormatPlugIn = objFileFormatPlugIn;
							break;
						}
					}
				}
			}
		}

		public bool Enabled
		{
			get { return m_blnEnabled; }
			set { m_blnEnabled = value; }
		}

		/// <summary>
		/// Passed to the plug-in before each export; LoadSettings sets it.
		/// </summary>
		public Encoding TextEncoding { get; set; }

		public AutoExportInterface()
		{
		}

		#region IPlugBI Members

		#region PlugIn

		DalleRex.PlugIn.IHostBI IPlugBI.Host
		{
			get {
				return m_objHost;
			}
			set {
				m_objHost = value;
			}
		}
		/// <summary>
		/// No action is supported.
		/// </summary>
		bool IPlugBI.Support(string strAction)
		{
			return false;
		}

		string IPlugBI.PlugID
		{
			get {
				return "AutoExport";
			}
		}

		string IPlugBI.Name
		{
			get {
				return "Exporter (Automatic)";
			}
		}

		string IPlugBI.Version
		{
			get {
				return System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
			}
		}

		/// <summary>
		/// The plug-in list must be fetched first and the host's database must be a DataBase, since
		/// the handlers below are attached to it.
		/// </summary>
		void IPlugBI.Init()
		{
			GetExportPlugIns();
			
			m_objDatabase = m_objHost.GetAppInfo().Database as DataBase;

			m_objDatabase.OnBuildDatabaseStartEventHandler += new BuildDatabaseStartEventHandler(objDatabase_OnBuildDatabaseStartEventHandler);
			m_objDatabase.OnBuildDatabaseFinishEventHandler += new BuildDatabaseFinishEventHandler(AutoExportInterface_OnBuildDatabaseFinishEventHandler);
			m_objDatabase.OnRenamePWObjectEventHandler += new RenamePWObjectEventHandler(objDatabase_OnRenamePWObjectEventHandler);
			m_objDatabase.OnRemovePWObjectEventHandler += new RemovePWObjectEventHandler(objDatabase_OnRemovePWObjectEventHandler);
			m_objDatabase.OnExportDataPostPWObjectCreationEventHandler += new ExportDataPostPWObjectCreationEventHandler(m_objDatabase_OnExportDataPostPWObjectCreationEventHandler);
			m_objDatabase.OnRemovingPWObjectEventHandler += new RemovingPWObjectEventHandler(objDatabase_OnRemovingPWObjectEventHandler);

			// Only the callback is built here; the timer exists once timer mode calls SetNewTime.
			exportTimerCallback = new System.Threading.TimerCallback(exportOnTimeProc);
			
		}
	
		/// <summary>
		/// Runs on a thread-pool thread; Get(false) does not wait, so queued items are exported one
		/// by one until the queue is empty.
		/// </summary>
		private void exportOnTimeProc(Object stateInfo)
		{
			do

			{
				object autoExportData = queueExport.Get(false);
				
				if (autoExportData != null)
				{
					StartExport(autoExportData);
				}
				else
				{
					// With the current time as trigger, the due time becomes the trigger plus a
					// day minus now, about 24 hours, so the next drain comes a day later. If
					// m_ExitTimerThread is set, the loop ends after one item without this call,
					// and the timer keeps the period from its last Change.
					SetNewTime(System.DateTime.Now);
					return;
				}
			} while (m_ExitTimerThread == false);
			
		}

		/// <summary>
		/// Each finished build reloads the settings and reselects the consumer mode.
		/// </summary>
		private void AutoExportInterface_OnBuildDatabaseFinishEventHandler(Object sender, DataBaseBuildEventArgs e)
		{
			LoadSettings();
		}

		/// <summary>
		/// m_Exit is set before the queue is disposed so the consumer thread does not start another
		/// export once its wait ends.
		/// </summary>
		void IPlugBI.Term()
		{
			m_Exit = true;
			queueExport.Dispose1();
			if (m_objDatabase != null)
			{
				// Removal works with fresh delegates because delegates compare equal when target
				// and method match.
				m_objDatabase.OnBuildDatabaseStartEventHandler -= new BuildDatabaseStartEventHandler(objDatabase_OnBuildDatabaseStartEventHandler);
				m_objDatabase.OnBuildDatabaseFinishEventHandler -= new BuildDatabaseFinishEventHandler(AutoExportInterface_OnBuildDatabaseFinishEventHandler);
				m_objDatabase.OnRenamePWObjectEventHandler -= new RenamePWObjectEventHandler(objDatabase_OnRenamePWObjectEventHandler);
				m_objDatabase.OnRemovePWObjectEventHandler -= new RemovePWObjectEventHandler(objDatabase_OnRemovePWObjectEventHandler);
				m_objDatabase.OnExportDataPostPWObjectCreationEventHandler -= new ExportDataPostPWObjectCreationEventHandler(m_objDatabase_OnExportDataPostPWObjectCreationEventHandler);
				m_objDatabase.OnRemovingPWObjectEventHandler -= new RemovingPWObjectEventHandler(objDatabase_OnRemovingPWObjectEventHandler);

				if (m_autoExportTimer != null)
				{
					// Change with Infinite stops further callbacks before the timer is disposed.
					m_autoExportTimer.Change(Timeout.Infinite, Timeout.Infinite);
					m_autoExportTimer.Dispose();

				}
			}
		}

		/// <summary>
		/// Only AutoExportData is recognised; other IDs give null. objData may be null, as from the
		/// menu.
		/// </summary>
		IPlugInForm IPlugBI.CreateForm(int iPlugInFormID, Object objData)
		{
			IPlugInForm objPlugInForm = null;
			switch ((FormID)iPlugInFormID)
			{
				case FormID.AutoExportData:
					objPlugInForm = new AutoExportForm(this, (PWObject)objData);
					break;
			}
			return objPlugInForm;
		}

		/// <summary>
		/// "sentpwobject" opens the form for the object passed in and adds that object to it; every
		/// other command returns false.
		/// </summary>
		bool IPlugBI.Exec(DalleRex.PlugIn.PlugCmd a_objPlugCommand)
		{
			bool blnRetVal = false;
			
			switch (a_objPlugCommand.Cmd)
			{
				case "sentpwobject":
					AutoExportForm form = m_objHost.CreatePlugInForm(this, (int)FormID.AutoExportData, (PWObject)a_objPlugCommand.ArgIn) as AutoExportForm;
					form.AddItem(a_objPlugCommand.ArgIn as PWObject);
					blnRetVal = true;
					break;
				default:
					break;
			}
			return blnRetVal;
		}

		void IPlugBI.ApplyProperties(object sender, PlugInPropertiesEventArgs e)
		{
		}

		/// <summary>
		/// Opens the form with no object; any failure is rethrown as an ExportException carrying a
		/// localized message.
		/// </summary>
		private void mnuAutoExportClick(object sender, EventArgs ea)
		{
			try
			{
				if (sender != null)
				{
					m_objHost.CreatePlugInForm(this, (int)FormID.AutoExportData, null);
				}
			}
			catch (Exception exThrown)
			{
				throw new ExportException(resourceManager.GetString("srErrorInitialisingAutoDialog"), exThrown);
			}
		}

		/// <summary>
		/// Pending items are discarded and never exported.
		/// </summary>
		public void RemoveAllQueuedItemsForExport()
		{
			queueExport.RemoveAllQueuedIems();
		}

		PWStatusBarPanel[] IPlugBI.StatusBarPanels
		{
			get { return null; }
		}

		DalleRex.PlugIn.PWToolBar[] IPlugBI.ToolBars
		{
			get { return null; }
		}

		DalleRex.PlugIn.PWMenuItem[] IPlugBI.MenuItems
		{
			get 
			{
				PWMenuItem item = new PWMenuItem(resourceManager.GetString("srAutoImportMenu"),resourceManager.GetString("srImportExport"),this);
				item.Click += new EventHandler(mnuAutoExportClick);
				return new PWMenuItem[]{item};
			}

		}
		/// <summary>
		/// The item is offered only when the selected format cannot export all; otherwise no
		/// context item is added.
		/// </summary>
		DalleRex.PlugIn.PWContextMenuItem[] IPlugBI.ContextMenuItems(string a_strLoggerFamily, DalleRex.CommonData.PWObject objPWObject)
		{
			if (m_objFileFormatPlugIn !=  null && !m_objFileFormatPlugIn.CanExportAll)
			{
				return new PWContextMenuItem[]{new PWContextMenuItem(resourceManager.GetString("srAutoExportContext"),ObjectType.Department | ObjectType.LoggingStation | ObjectType.Site | ObjectType.DataObject,this)};
			}
			return null;
		}

		DalleRex.PlugIn.PWTabPage[] IPlugBI.PropertyPages
		{
			get { return null; }
		}

		/// <summary>
		/// Handles only data and event objects and always returns null. The object's stored
		/// AutoExportConfig, or a new one named after the parent, holds an end time per logging
		/// function, which keeps exports from repeating data already written.
		/// </summary>
		private PWObject ExportObject(PWObject a_objPWObject, LoggingFunction lfexistingdata, DateTime newStart, DateTime newFinish, object a_objFileFormatPlugIn)
		{
			if (a_objPWObject.DataObjectType == ObjectType.DataObject || a_objPWObject.DataObjectType == ObjectType.EventData)
			{			

				IPlugInFileFormat objFileFormatPlugIn = a_objFileFormatPlugIn as IPlugInFileFormat;
				PWObject objSite = a_objPWObject.Parent;
				ExportInfo objInfo = null;

				//check for existing config.
				AutoExportConfig exportConfig = m_objDatabase.GetConfigData(a_objPWObject, typeof(AutoExportConfig)) as AutoExportConfig;

				// An object without stored config gets a new one keyed by its parent's name.
				if (exportConfig == null)
				{
					exportConfig = new AutoExportConfig(objSite.Name);
				}

				// An empty site name is filled from the parent when the parent is a site.
				if (exportConfig.SiteName == "")
				{
					if (a_objPWObject.DataObjectType == ObjectType.Site)
					{
						exportConfig.SiteName = a_objPWObject.Name;
					}
					else if (a_objPWObject.Parent.DataObjectType == ObjectType.Site)
					{
						exportConfig.SiteName = a_objPWObject.Parent.Name;
					}
				}

				// Entries are looked up by the object's name; ArrayList.Add returns the new index,
				// used to fetch the entry just added.
				AutoExportLoggingFunction exportFunction = exportConfig.GetLoggingFunction(a_objPWObject.Name);
				if (exportFunction == null)
				{
					exportFunction = exportConfig.ExportFunctions[exportConfig.ExportFunctions.Add(new AutoExportLoggingFunction(a_objPWObject.Name))] as AutoExportLoggingFunction;
				}

				objInfo = new ExportInfo();
				// Export starts at the later of newStart and the recorded end: with an end of
				// 10:00, a newStart of 09:30 gives 10:00 and 10:15 gives 10:15.
				objInfo.StartTime = newStart < exportFunction.EndTime ? exportFunction.EndTime : newStart;
				objInfo.FinishTime = newFinish;
				objInfo.currentPWObject = a_objPWObject;

				
				//retrieve the file setting for the relevant export plugin.
				XmlElement xmlData = new ConfigFile().GetXMLElement("Export");
				// Plug-in settings come from the first child of the application's "Export" element
				// named by the FormatID.
				if (xmlData != null)
				{						
					XmlNodeList nodes = xmlData.GetElementsByTagName(objFileFormatPlugIn.FormatID);
					if (nodes.Count > 0)
					{
						objFileFormatPlugIn.GetSettings(nodes[0] as XmlElement);
					}				
				}
					
				// After the export, the recorded end is newFinish rounded down by the utility and
				// then advanced by one data interval, which becomes the start floor for the next
				// export of this function.
				objFileFormatPlugIn.ExportObject(lfexistingdata, null, objInfo);

				//update export information.
				exportFunction.UpdateDateTime(newStart, DateTimeUtilities.RoundDateTimeDown(newFinish, lfexistingdata.DataInterval).Add(lfexistingdata.DataInterval));
				// Kept so the calling StartExport saves this config after the export.
				m_autoExportConfig = exportConfig;
			}
			return null;
		}

		#endregion

		private void objDatabase_OnBuildDatabaseStartEventHandler(Object sender, DataBaseBuildEventArgs e)
		{
		}
		/// <summary>
		/// For tag-list formats a rename updates matching tags and saves; for export-all formats it
		/// writes output at once on the event's thread rather than through the queue.
		/// </summary>
		private void objDatabase_OnRenamePWObjectEventHandler(Object sender, RenamePWObjectEventArgs e)
		{
			lock (this)
			{
				if (m_objFileFormatPlugIn != null)
				{
					if (m_objFileFormatPlugIn.CanExportAll == false)
					{
						// An empty old name changes no tags.
						if (e.OldName != "")
						{
							foreach (AutoExportObject objAutoExportObject in AutoExportObjects)
							{
								// Names match ignoring case, and the type must be the same.
								if (objAutoExportObject.Name.ToUpper() == e.OldName.ToUpper() && objAutoExportObject.ObjectType == e.PWObject.DataObjectType)
								{
									objAutoExportObject.Name = e.PWObject.Name;
								}
							}
							SaveSettings();
						}

					}
					else if (AllowedToProcessObject(e.PWObject, FileAction.Update))
					{
						// An empty old name is sent to the plug-in as a delete, any other as a
						// rename.
						if (e.OldName == "")
						{
							m_objFileFormatPlugIn.FileActionProperty = FileAction.Delete;
						}
						else
						{
							m_objFileFormatPlugIn.FileActionProperty = FileAction.Rename;
						}
						m_objFileFormatPlugIn.ExportObject(e.PWObject, this);
					}
				}
			}
		}

		/// <summary>
		/// The filter and flags are checked before locking. The object is looked up again in the
		/// database, and if found, its delete output is written to Path.
		/// </summary>
		private void objDatabase_OnRemovingPWObjectEventHandler(Object sender, PWObjectEventArgs e)
		{
			if (AllowedToProcessObject(e.PWObject, FileAction.Delete) && m_blnEnabled && m_objFileFormatPlugIn != null && m_objFileFormatPlugIn.CanExportAll)
			{
				lock (this)
				{
					m_objFileFormatPlugIn.FileActionProperty = FileAction.Delete;
					PWObject pwObjectToExport = m_objDatabase.FindObject(e.PWObject.Name, e.PWObject.DataObjectType, e.PWObject.Parent, false);
				
					if (pwObjectToExport != null)
					{
						string outputPath = m_objFileFormatPlugIn.OutputPath;

						// OutputPath is switched to Path only for this export and restored
						// afterwards.
						m_objFileFormatPlugIn.OutputPath = Path;
						if (!Directory.Exists(m_objFileFormatPlugIn.OutputPath))
						{
							Directory.CreateDirectory(m_objFileFormatPlugIn.OutputPath);								
						}

						m_objFileFormatPlugIn.ExportObject(pwObjectToExport, this);
						m_objFileFormatPlugIn.OutputPath = outputPath;
					}
					else
					{
						// Shows a warning without blocking when the lookup fails; settings are
						// saved either way.
						ModelessMessageBox.Show(string.Format("{0}\n{1}",e.PWObject.Name, resourceManager.GetString("srObjectNotFound")), "AutoExport - "+resourceManager.GetString("srWarning"),MessageBoxButtons.OK,MessageBoxIcon.Warning);
					}
					SaveSettings();
				}
			}
		}

		/// <summary>
		/// Only tag-list formats react: every tag with the removed object's name, ignoring case,
		/// and type is dropped.
		/// </summary>
		private void objDatabase_OnRemovePWObjectEventHandler(Object sender, PWObjectEventArgs e)
		{
			lock (this)
			{
				if (m_objFileFormatPlugIn != null)
				{
					if (m_objFileFormatPlugIn.CanExportAll == false)
					{
							// remove tag if being removed from database and not using formats to export off database.
						ArrayList arlRemoveObjects = new ArrayList();
						// Matches are collected first because removing from an ArrayList while
						// enumerating it throws.
						foreach (AutoExportObject objAutoExportObject in AutoExportObjects)
						{
							if (objAutoExportObject.Name.ToUpper() == e.PWObject.Name.ToUpper() && objAutoExportObject.ObjectType == e.PWObject.DataObjectType)
							{
								arlRemoveObjects.Add(objAutoExportObject);
							}
						}

						foreach (AutoExportObject objremoveme in arlRemoveObjects)
						{
							AutoExportObjects.Remove(objremoveme);
						}
						SaveSettings();
					}
				}
			}
		}

		/// <summary>
		/// Runs on the database's thread and only queues work, so output is written later by the
		/// thread or timer.
		/// </summary>
		private void m_objDatabase_OnExportDataPostPWObjectCreationEventHandler(Object sender, UpdatePWObjectEventArgs e)
		{
			if (m_blnEnabled)
			{
				// Updates are filtered as Update, new data as None.
				bool blnObjectFilter = AllowedToProcessObject(e.PWObject,e.Update == true ? FileAction.Update : FileAction.None);

				// Nothing is queued while the database is initialising.
				if (blnObjectFilter == true && DalleRex.DataBaseLibrary.DataBase.Initialising == false) 
				{
					FileAction enFileAction;
					if (e.Update == true)
					{
						// This uses ObjectType's numeric order, so any parent type valued from
						// Object through LoggingStation makes an update a Rename; other updates
						// count as New.
						if (e.PWObject.Parent.DataObjectType >= ObjectType.Object && e.PWObject.Parent.DataObjectType <= ObjectType.LoggingStation)
						{
							enFileAction = FileAction.Rename;
						}
						else
						{
							enFileAction = FileAction.New;
						}
					}
					else
					{
						enFileAction = FileAction.New;
					}

					// The action is queued next to the data and applied to the plug-in only at
					// export time, since the plug-in holds a single action.
					DataBaseLibrary.ExportEventArgs exportArgs = new DataBaseLibrary.ExportEventArgs(e.m_NewData);

					// the action goes with the item, to be set when it is exported
					queueExport.Put(new object[] { enFileAction, exportArgs });
				}
			}
		}

		/// <summary>
		/// Exports each object in turn and advances the progress form when progress is shown.
		/// </summary>
		private void ExportObjects(ArrayList a_arlExportItems, IPlugInFileFormat a_objFileFormatPlugIn)
		{
			foreach (PWObject objPWObject in a_arlExportItems)
			{
				a_objFileFormatPlugIn.ExportObject(objPWObject, this);
				if (m_blnShowProgress)
				{
					m_objProgressForm.Increment();
				}
			}
		}

		/// <summary>
		/// Two stages: an object passes if any tag matches it and its own type is exportable. An
		/// empty tag list gives false.
		/// </summary>
		private bool AllowedToProcessObject(PWObject a_objPWObject, FileAction a_enFileAction)
		{
            bool blnRetval = false;
			bool blnAllowed = false;

			foreach (AutoExportObject autoObject in AutoExportObjects)
			{
				// Site tags compare with the parent's LongName, data tags with the object's own
				// Name.
				if (autoObject.ObjectType == ObjectType.Site)
				{
					if (autoObject.Name == a_objPWObject.Parent.LongName)
					{
						blnAllowed = true;
					}

				}
				else if (autoObject.ObjectType == ObjectType.DataObject)
				{
					if (autoObject.Name == a_objPWObject.Name)
					{
						blnAllowed = true;
					}
				}
				else if (autoObject.ObjectType == ObjectType.Department || autoObject.ObjectType == ObjectType.LoggingStation)
				{
					// Department and logging-station tags match any ancestor of the same type with
					// that LongName; for example, a department tag "North" admits an object whose
					// grandparent is department "North".
					PWObject pwObject = a_objPWObject;
					while (pwObject.Parent != null)
					{
						pwObject = pwObject.Parent;
						if (pwObject.DataObjectType == ObjectType.Department)
						{
							if (pwObject.LongName == autoObject.Name)
							{
								blnAllowed = true;
								break;
							}
						}
						else if (pwObject.DataObjectType == ObjectType.LoggingStation)
						{
							if (pwObject.LongName == autoObject.Name)
							{
								blnAllowed = true;
								break;
							}
						}
					}
				}
			}

			// Data and event objects always pass. Departments, stations and sites pass only for
			// Update or New and only when ContainsLoggingFunctions reports logging functions; all
			// other types fail.
			if (blnAllowed)
			{
				switch (a_objPWObject.DataObjectType)
				{
					case ObjectType.DataObject:
					case ObjectType.EventData:
						blnRetval = true;
						break;
					case ObjectType.Department:
					case ObjectType.LoggingStation:
					case ObjectType.Site:
						// ensure we are dealing with data only
						if (a_enFileAction == FileAction.Update || a_enFileAction == FileAction.New) {
							// this tag could be virtual / derived
							if (DataBase.ContainsLoggingFunctions(a_objPWObject,m_objHost)) 
								blnRetval = true;
						}
						break;
					default:
						break;
				}
			}	
            return blnRetval;
		}

		/// <summary>
		/// Departments and stations yield their site children and recurse into other children; a
		/// site yields itself, a data object its associated site, and any other type nothing.
		/// </summary>
		private ArrayList GetSitesFromPWObject(PWObject a_pwObject)
		{
			ArrayList arlSites = new ArrayList();

			if (a_pwObject.DataObjectType == ObjectType.LoggingStation || a_pwObject.DataObjectType == ObjectType.Department)
			{
				foreach (PWObject objChild in a_pwObject.Children)
				{
					if (objChild.DataObjectType == ObjectType.Site)
					{
						arlSites.Add(objChild);
					}
					else
					{
						arlSites.AddRange(GetSitesFromPWObject(objChild));
					}
				}
			}

			if (a_pwObject.DataObjectType == ObjectType.Site)
			{
				arlSites.Add(a_pwObject);
			}
			if (a_pwObject.DataObjectType == ObjectType.DataObject)
			{
				//returns a site,degault or real site
				arlSites.Add(DataBase.GetAssociatedSite(a_pwObject));
			}

			return arlSites;
		}

		public void StartExport(object data)
		{
			// Element 0 is the FileAction and element 1 the ExportEventArgs, as queued by the
			// post-creation handler.
			object[] aQueued = (object[])data;
			DataBaseLibrary.ExportEventArgs exportArgs = (DataBaseLibrary.ExportEventArgs)aQueued[1];

			PWObject pwSite = m_objDatabase.FindObject(exportArgs.SiteName, ObjectType.Site, m_objDatabase.Manager.Root, true);
			PWObject gsite = null;
			// the site or object may have been renamed or removed since the data was queued
			if (pwSite == null)
			{
				return;
			}
			// An object found under the site name that is not itself a site is replaced by its
			// associated site.
			if (pwSite.DataObjectType != ObjectType.Site)
			{
				gsite = pwSite.GetAssociatedSite();
			}
			else
			{
				gsite = pwSite;
			}

			// The data object is found by its full description under that site; missing objects
			// are skipped silently.
			PWObject pwDataObject = m_objDatabase.Manager.FindObject(exportArgs.FullDesc, DalleRex.CommonData.ObjectType.DataObject, gsite, true);
			if (pwDataObject == null)
			{
				return;
			}
			// Logged data is read outside the lock; only setting the action and exporting run
			// under it.
			LoggingFunction logfunc = m_objDatabase.GetLoggedData(pwDataObject);

			lock (this)
			{
				if (m_objFileFormatPlugIn != null)
				{
					m_objFileFormatPlugIn.FileActionProperty = (FileAction)aQueued[0];
				}
				StartExport(pwDataObject, logfunc, exportArgs.Start, exportArgs.Finish, false);
			}
		}
	
		/// <summary>
		/// Sets the output path and encoding on every call and clears m_autoExportConfig, so only
		/// config produced by this call is saved. IOExceptions are reported through the host; other
		/// exceptions reach the caller.
		/// </summary>
		public void StartExport(PWObject a_objPWObject, LoggingFunction existingloggingFunction, DateTime newStart, DateTime newFinish, bool a_blnRenameUpdate)
		{
			m_blnRenameUpdate = a_blnRenameUpdate;
			if (m_objFileFormatPlugIn != null)
			{
				m_objFileFormatPlugIn.OutputPath = Path;
				m_objFileFormatPlugIn.TextEncoding = TextEncoding;
				m_autoExportConfig = null;
				// export plug-ins that only support exporting all should manually grab the parameters from the config file. 
				// i.e. deal specifically with themselves
				if (m_objFileFormatPlugIn.CanExportAll)
				{
					// Event data is exported over its own full range, and other objects over
					// newStart to newFinish.
					if (a_objPWObject.DataObjectType == ObjectType.EventData)
					{
						EventData eventdata = m_objDatabase.GetEventData(a_objPWObject);
						// Objects without custom values get a default event type and an empty
						// channel so the cast below finds a value.
						if (a_objPWObject.CustomValues.Keys.Count == 0)
						{
							a_objPWObject.CustomValues["EventDataType"] = EventDataBlockTypes.Default;
							a_objPWObject.CustomValues["Channel"] = "";
						}
						LoggingFunction log = eventdata.CreateNonDerivedLoggingFunction((EventDataBlockTypes)a_objPWObject.CustomValues["EventDataType"], DataBase.GetChannelNumberFromDescription(a_objPWObject.Name));
						a_objPWObject.SelectedDataStart = log.DataStart;
						a_objPWObject.SelectedDataEnd = log.DataFinish;

					}
					else
					{
						a_objPWObject.SelectedDataStart = newStart;
						a_objPWObject.SelectedDataEnd = newFinish;
					}

					ArrayList arlPWObjects = new ArrayList();
					arlPWObjects.Add(a_objPWObject);
					try
					{
						if (!Directory.Exists(m_objFileFormatPlugIn.OutputPath))
						{
							Directory.CreateDirectory(m_objFileFormatPlugIn.OutputPath);
						}

						// Delete and Rename go through ExportObjects, which also updates progress;
						// other actions export directly.
						if (m_objFileFormatPlugIn.FileActionProperty == FileAction.Delete || m_objFileFormatPlugIn.FileActionProperty == FileAction.Rename)
						{
							ExportObjects(arlPWObjects, m_objFileFormatPlugIn);
						}
						else
						{
							m_objFileFormatPlugIn.ExportObject(a_objPWObject, this);
						}
					}
					catch (IOException)
					{
						m_objHost.ErrorMessage(resourceManager.GetString("srCanNotOpenAutoExportFolder"));
					}
				}
				else
				{
					// Tag-list formats export only when a tag names the object or one of its
					// ancestors, exactly by name and type; the first matching tag exports once and
					// ends the loop.
					foreach (AutoExportObject objAutoExportObject in AutoExportObjects)
					{
						bool blnFound = false;

						PWObject objTempPWObject = a_objPWObject;

						// The walk stops at an Object-type ancestor, which is never compared, or
						// at the top.
						while (objTempPWObject.DataObjectType != ObjectType.Object)
						{
							if (objTempPWObject.Name == objAutoExportObject.Name && objTempPWObject.DataObjectType == objAutoExportObject.ObjectType)
							{
								blnFound = true;
								break;
							}
							objTempPWObject = objTempPWObject.Parent;
							if (objTempPWObject == null)
							{
								break;
							}
						}

						if (blnFound)
						{
							if (a_objPWObject.DataObjectType == ObjectType.EventData)
							{
								EventData eventdata = m_objDatabase.GetEventData(a_objPWObject);
								if (a_objPWObject.CustomValues.Keys.Count == 0)
								{
									a_objPWObject.CustomValues["EventDataType"] = EventDataBlockTypes.Default;
									a_objPWObject.CustomValues["Channel"] = "";
								}
								LoggingFunction log = eventdata.CreateNonDerivedLoggingFunction((EventDataBlockTypes)a_objPWObject.CustomValues["EventDataType"], DataBase.GetChannelNumberFromDescription(a_objPWObject.Name));
								newStart = log.DataStart;
								newFinish = log.DataFinish;
							}

							try
							{
								if (!Directory.Exists(m_objFileFormatPlugIn.OutputPath))
								{
									Directory.CreateDirectory(m_objFileFormatPlugIn.OutputPath);
								}
								// Existing logged data is passed so ExportObject can round the
								// recorded end to its data interval.
								ExportObject(a_objPWObject, existingloggingFunction, newStart, newFinish, m_objFileFormatPlugIn);
							}
							catch (IOException)
							{
								m_objHost.ErrorMessage(resourceManager.GetString("srCanNotOpenAutoExportFolder"));
							}
							break;
						}
					}
				}

				// Configs whose file name ends in ".virtual.setup.xml" are saved with the
				// two-argument SetConfigData overload.
				if (m_autoExportConfig != null)
				{
					if (m_autoExportConfig.FileName.EndsWith(".virtual.setup.xml"))
					{
						m_objDatabase.SetConfigData(m_autoExportConfig, true);
					}
					else
					{
						m_objDatabase.SetConfigData(m_autoExportConfig);
					}
				}
			} 
			// Tag-list formats save settings after every call, even when no tag matched.
			if (m_objFileFormatPlugIn != null && m_objFileFormatPlugIn.CanExportAll == false)
			{
				SaveSettings();
			}
		}

		/// <summary>
		/// Counts data and event objects only and returns null.
		/// </summary>
		private PWObject CalculateNumberToExport(PWObject a_objPWObject, object a_objObject)
		{
			if (a_objPWObject.DataObjectType == ObjectType.DataObject || a_objPWObject.DataObjectType == ObjectType.EventData)
			{
				m_intNumberOfExports++;
			}
			return null;
		}

		#endregion

		#region Support methods

		/// <summary>
		/// The host answers "getimportexportplugins" with a list of commands; the first with a
		/// non-null ArgOut supplies the list, and if none does the list stays unset.
		/// </summary>
		private void GetExportPlugIns()
		{
			ArrayList arlPIC;
			((IPlugBI)this).Host.ExecuteReturn(new DalleRex.PlugIn.PlugCmd(this, "", "getimportexportplugins", null), out arlPIC);
			foreach (DalleRex.PlugIn.PlugCmd cmd in arlPIC)
			{
				if (cmd.ArgOut != null)
				{
					m_arlExportPlugIns = cmd.ArgOut as ArrayList;
					break;
				}
			}
		}

		/// <summary>
		/// Reads the config at the database location, with current values as defaults. Format is
		/// read after Init has filled the plug-in list, and Enabled before CheckAutoExportThread,
		/// which depends on it.
		/// </summary>
		public void LoadSettings()
		{
            System.Console.WriteLine("auto export LoadSettings");
			ConfigFile configFile = new ConfigFile(m_objDatabase.DataBaseLocation);

			Path = configFile.GetString("AutoExport","path",Path);
			Format = configFile.GetString("AutoExport","format",Format);
            // An encoding name the platform does not know makes GetEncoding throw.
            TextEncoding = System.Text.Encoding.GetEncoding(configFile.GetString("AutoExport", "encoding", System.Text.Encoding.Default.HeaderName));
			AutoExportObjects.Clear();

			XmlNodeList objXmlNodeList = configFile.GetXMLChildNodes("AutoExport");

			if (objXmlNodeList != null)
			{
				// Children without a "type" attribute are skipped; an unknown type name makes
				// Enum.Parse throw.
				foreach (XmlElement objXmlElement in objXmlNodeList)
				{
					XmlAttribute objXmlAttribute = objXmlElement.Attributes["type"];
					if (objXmlAttribute != null)
					{
						ObjectType objObjectType = (ObjectType)Enum.Parse(typeof(ObjectType),objXmlAttribute.Value);
						
						AutoExportObject parent = null;
						objXmlAttribute = objXmlElement.Attributes["parentName"];
						if (objXmlAttribute != null)
						{
							// A parentName becomes a Department tag for logging stations and a
							// Site tag otherwise.
							parent = new AutoExportObject(objXmlAttribute.Value, objObjectType == ObjectType.LoggingStation ? ObjectType.Department : ObjectType.Site);
						}

						objXmlAttribute = objXmlElement.Attributes["description"];
						// A missing description gives an empty tag name.
						AutoExportObjects.Add(new AutoExportObject(objXmlAttribute != null ? objXmlAttribute.Value : "", objObjectType, parent));
					}
				}
			}
			
			Enabled = configFile.GetBoolean("AutoExport", "enabled", Enabled);

			CheckAutoExportThread();
		}

		/// <summary>
		/// Timer settings come from the first "CustomWINS" element in the application's "Export"
		/// section: UsesExportTimer defaults to false and TimeOfExport to now.
		/// </summary>
		private void CheckAutoExportThread()
		{
			#region Figure out whether or not we need the export timer
			bool blnUsesExportTimer = false;
			DateTime dtTimeOfExport = System.DateTime.Now;

			XmlElement xmlData = new ConfigFile().GetXMLElement("Export");
			
			if (xmlData != null)
			{	
				XmlNodeList objNodeList = xmlData.GetElementsByTagName("CustomWINS");
				if (objNodeList != null)
				{
					// XmlNodeList's indexer gives null past the end, so an absent element falls
					// through to the defaults.
					XmlElement xmlEl = (XmlElement)objNodeList[0];
					if (xmlEl != null)
					{
						XmlAttribute xmlAtt = xmlEl.Attributes["UsesExportTimer"];
						if (xmlAtt != null)
						{
							blnUsesExportTimer = System.Convert.ToBoolean(xmlAtt.Value);
						}
						xmlAtt = xmlEl.Attributes["TimeOfExport"];
						if (xmlAtt != null)
						{
							// A time-only value parses as that time today, which SetNewTime then
							// schedules.
							dtTimeOfExport = System.Convert.ToDateTime(xmlAtt.Value);
						}
					}
				}
			}

			#endregion

			if (m_blnEnabled) // Only start things up if the plugin is actually enabled!
			{
				if (blnUsesExportTimer == false)
				{
					// A live thread is reused; clearing m_Exit keeps its loop going.
					if (threadAutoExport != null && threadAutoExport.IsAlive)
					{
						//enabled then really the thread should be running.. don't think we will ever hit here!
						m_Exit = false;
						return;
					}

					
					// m_ExitTimerThread is set so a timer still armed from earlier drains at most
					// one item.
					m_Exit = false;
					m_ExitTimerThread = true;
					threadAutoExport = new Thread(ExportDataArrived);
					threadAutoExport.Name = "Auto Export";
					threadAutoExport.Start();
				}
				else
				{
					// Timer mode sets m_Exit so a running thread stops; items it takes meanwhile
					// are put back on the queue.
					SetNewTime(dtTimeOfExport);
					m_Exit = true;
					m_ExitTimerThread = false;
				}
			}
			else
			{
				// not enabled, press off.
				m_Exit = true;
				// Disabling flags both loops to stop.
				m_ExitTimerThread = true;
			}
		}

		/// <summary>
		/// The due time is the trigger minus now when it lies ahead, otherwise the trigger plus a
		/// day minus now; the period is a day. For example, a 06:00 trigger checked at 22:00 gives
		/// 06:00 + 24 h − 22:00 = 8 hours.
		/// </summary>
		public void SetNewTime(DateTime exportTriggerTime)
		{

			TimeSpan scTicksPerDay = TimeSpan.FromHours(24d);

			if (m_autoExportTimer == null)
			{
				// A timer created without due time does not fire until Change arms it.
				m_autoExportTimer = new System.Threading.Timer(exportTimerCallback);
			}

			TimeSpan tmrInitial;
			if (DateTime.Now < exportTriggerTime)
			{
				//time today hasnt yet expired.
				tmrInitial = TimeSpan.FromTicks(exportTriggerTime.Ticks - System.DateTime.Now.Ticks);
			}
			else
			{
				//time today has passed. Get the time 24 hours from now instead.
				tmrInitial = TimeSpan.FromTicks(exportTriggerTime.Ticks + scTicksPerDay.Ticks - System.DateTime.Now.Ticks);
			}

			m_autoExportTimer.Change(tmrInitial, scTicksPerDay);
		}

		/// <summary>
		/// Tags are added without a duplicate check and are not saved here.
		/// </summary>
		public void AddItem(PWObject objPWObject)
		{
			AutoExportObject autoExportObjParent = null;
			// && binds tighter than ||: a parent tag is made for stations whose parent is not of
			// type Object, and for every data object.
			if (objPWObject.DataObjectType == ObjectType.LoggingStation && objPWObject.Parent.DataObjectType != ObjectType.Object || objPWObject.DataObjectType == ObjectType.DataObject)
			{
				autoExportObjParent = new AutoExportObject(objPWObject.Parent.Name, objPWObject.Parent.DataObjectType);
			}
			AutoExportObject autoExportObj = new AutoExportObject(objPWObject.Name, objPWObject.DataObjectType, autoExportObjParent);
			AutoExportObjects.Add(autoExportObj);
		}

		#endregion

		/*evaluates the message queue in a seperate thread. This extra thread ensures that the
		 * message queue is flushed in an asynchronous manor to any file output occurring (note: dx6 inserts, file writes, loadsether write).*/
		private void ExportDataArrived()
		{
			do
			{
				/*pop the message from the queue.. note: execution is blocked until a 
				 * new item is available.. this is done by using an event to signal/wait*/
				object autoExportData = queueExport.Get(true);

				// StartExport runs on this thread, so any exception other than the IOExceptions it
				// reports ends the loop.
				if (autoExportData != null && !m_Exit)
				{
					StartExport(autoExportData);
				}
				else if (autoExportData != null)
				{
					// stopped or moved to the timer while waiting: the item stays queued
					queueExport.Put(autoExportData);
				}
				else
				{
					// the queue was disposed by Term; an export still running then may have set m_Exit back
					break;
				}
			} while (m_Exit == false);
		}
	}
}
