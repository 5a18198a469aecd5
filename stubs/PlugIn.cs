// Stand-in for the host program's plug-in library (namespace DalleRex.PlugIn): only the members
// that the plug-ins in src/ and the stand-in host call. The real library ships with the host.
using System;
using System.Collections;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using DalleRex.CommonData;

namespace DalleRex.PlugIn
{
	public interface IPlugBI
	{
		IHostBI Host { get; set; }
		bool Support(string strAction);
		string PlugID { get; }
		string Name { get; }
		string Version { get; }
		void Init();
		void Term();
		IPlugInForm CreateForm(int iPlugInFormID, object objData);
		bool Exec(PlugCmd a_objPlugCommand);
		void ApplyProperties(object sender, PlugInPropertiesEventArgs e);
		PWStatusBarPanel[] StatusBarPanels { get; }
		PWToolBar[] ToolBars { get; }
		PWMenuItem[] MenuItems { get; }
		PWContextMenuItem[] ContextMenuItems(string a_strLoggerFamily, PWObject objPWObject);
		PWTabPage[] PropertyPages { get; }
	}

	public interface IHostBI
	{
		AppInfo GetAppInfo();
		IPlugInForm CreatePlugInForm(IPlugBI objPlugIn, int iPlugInFormID, object objData);
		IPlugInForm CreatePlugInForm(IPlugBI objPlugIn, int iPlugInFormID, object objData, PlugInFormFlags eFlags);
		void ExecuteReturn(PlugCmd a_objPlugCommand, out ArrayList a_arlReturn);
		void ErrorMessage(string a_strMessage);
	}

	public interface IPlugInForm
	{
		IPlugBI SourcePlugIn { get; }
		bool CloseAfterCreate { get; }
		PWStatusBarPanel[] StatusBarPanels { get; }
		PWToolBar[] ToolBars { get; }
		PWTabPage[] PropertyPages { get; }
		void ApplyProperties(object sender, PlugInPropertiesEventArgs e);
	}

	/// <summary>
	/// A file format the host offers for export.
	/// </summary>
	public interface IPlugInFileFormat
	{
		string FormatID { get; }
		string DisplayName { get; }
		string OutputPath { get; set; }
		Encoding TextEncoding { get; set; }
		FileAction FileActionProperty { get; set; }
		ObjectType SupportedObjectTypes { get; }
		bool CanExportAll { get; }
		bool EnableAdvancedExportOptions { get; }
		bool UseTimer { get; }
		string ExportTime { get; }
		bool CanExport(PWObject a_objPWObject);
		int ExportObject(PWObject a_objPWObject, IPlugBI a_objPlugIn);
		void ExportObject(LoggingFunction a_objLoggingFunction, object a_objData, ExportInfo a_objInfo);
		void ExportAll(PWObject a_objRoot, object a_objPlugIn);
		void GetSettings(XmlElement a_xmlSettings);
		void SaveSettings(XmlElement a_xmlSettings);
		DialogResult ShowAdvancedExportOptions(IWin32Window a_objOwner, bool a_blnAutoExport);
	}

	public class AppInfo
	{
		public object Database = null;
	}

	public class PlugCmd
	{
		public object Source;
		public string Target;
		public string Cmd;
		public object ArgIn;
		public object ArgOut = null;

		public PlugCmd(object a_objSource, string a_strTarget, string a_strCmd, object a_objArgIn)
		{
			Source = a_objSource;
			Target = a_strTarget;
			Cmd = a_strCmd;
			ArgIn = a_objArgIn;
		}
	}

	/// <summary>
	/// A menu item for the host's menu named MenuName.
	/// </summary>
	public class PWMenuItem : MenuItem
	{
		public readonly string MenuName;
		public readonly IPlugBI PlugIn;

		public PWMenuItem(string a_strText, string a_strMenuName, IPlugBI a_objPlugIn) : base(a_strText)
		{
			MenuName = a_strMenuName;
			PlugIn = a_objPlugIn;
		}
	}

	/// <summary>
	/// A context menu item for the objects whose type is one of ObjectTypes.
	/// </summary>
	public class PWContextMenuItem
	{
		public readonly string Text;
		public readonly ObjectType ObjectTypes;
		public readonly IPlugBI PlugIn;

		public PWContextMenuItem(string a_strText, ObjectType a_eObjectTypes, IPlugBI a_objPlugIn)
		{
			Text = a_strText;
			ObjectTypes = a_eObjectTypes;
			PlugIn = a_objPlugIn;
		}
	}

	public class PWStatusBarPanel : StatusBarPanel { }
	public class PWToolBar : ToolBar { }
	public class PWTabPage : TabPage { }
	public class PlugInPropertiesEventArgs : EventArgs { }
	public enum PlugInFormFlags { None }
	public enum FileAction { None, New, Update, Delete, Rename, BatchExport }

	public class ExportInfo
	{
		public DateTime StartTime;
		public DateTime FinishTime;
		public PWObject currentPWObject;
	}
}
