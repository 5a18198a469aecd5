/*
 * Registers a generic export plugin with the host, which sets Host before calling into it. The
 * plugin provides a main menu item and a context menu item for files, ranges and projects. The
 * "sentpwobject" command and the menu item both ask the host to open the export dialog. CreateForm
 * builds that dialog for form ID 0.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using System.Resources;
using DalleRex.CommonData;
using DalleRex.PlugIn;

namespace DalleRex.Export
{
	/// <summary>
	/// Summary description for Export.
	/// </summary>
	public class ExportInterface : IPlugBI
	{
		private IHostBI m_objHost = null;		
		private static ResourceManager resourceManager = new ResourceManager("Export.Language", Assembly.GetExecutingAssembly());
		#region IPlugBI Members
		/// <summary>
		/// ExportData is the only form ID that CreateForm handles.
		/// </summary>
		private enum FormID {ExportData = 0}

		public ExportInterface()
		{}
		string IPlugBI.PlugID
		{
			get 
			{
				return "Export";
			}
		}

		string IPlugBI.Name
		{
			get 
			{
				return "Exporter (Generic)";
			}
		}

		string IPlugBI.Version
		{
			get 
			{
				return "1.0.0.0";
			}
		}
		
		IHostBI IPlugBI.Host
		{
			get 
			{
				return m_objHost;
			}
			set 
			{
				m_objHost = value;
			}
		}

		/// <summary>
		/// Returns false for every action name.
		/// </summary>
		bool IPlugBI.Support(string a_strAction)
		{
			return false;
		}
		void IPlugBI.Init()
		{

		}

		void IPlugBI.Term()
		{
		}

		/// <summary>
		/// Any ID other than ExportData returns null. The ExportDataForm constructor reads
		/// SourcePlugIn.Host, so Host must be set before this is called.
		/// </summary>
		IPlugInForm IPlugBI.CreateForm(int iPlugInFormID, object objData)
		{
			IPlugInForm objEntry = null; 
			if (iPlugInFormID == (int)FormID.ExportData)
			{
				objEntry = new ExportDataForm(this, (PWObject)objData);
			}
			return objEntry;

		}

		bool IPlugBI.Exec(PlugCmd a_objPlugCommand)
		{	
			bool blnProcessed = false;
			switch (a_objPlugCommand.Cmd) 
			{
				case "sentpwobject":
					// The object sent with the command is passed to the host as form data and then
					// also added to the grid directly.
					IPlugInForm formExport = m_objHost.CreatePlugInForm(this, (int)FormID.ExportData, (PWObject)a_objPlugCommand.ArgIn, PlugInFormFlags.None);
					(formExport as ExportDataForm).AddItem((PWObject)a_objPlugCommand.ArgIn);
					blnProcessed = true;
					break;
			}//switch - command
			// Only "sentpwobject" is reported as handled; any other command returns false.
			return blnProcessed;
		}
		
		void IPlugBI.ApplyProperties(object sender, PlugInPropertiesEventArgs e)
		{

		}

		PWStatusBarPanel[] IPlugBI.StatusBarPanels
		{
			get
			{
				return null;
			}
		}

		PWToolBar[] IPlugBI.ToolBars
		{
			get
			{
				return null;
			}
		}

		PWMenuItem[] IPlugBI.MenuItems
		{
			get 
			{				
				PWMenuItem mnuExport = new PWMenuItem(resourceManager.GetString("srExportData"), resourceManager.GetString("srImportExport"), this);
				mnuExport.Click += new EventHandler(this.mnuExport_Click);
				return new PWMenuItem[1] {mnuExport}; 
			}
		}

		PWContextMenuItem[] IPlugBI.ContextMenuItems(string a_strLoggerFamily, PWObject objPWObject)
		{
			return new PWContextMenuItem[1] 
				{new PWContextMenuItem(resourceManager.GetString("srExportData"), ObjectType.File | ObjectType.Range | ObjectType.Project, this)}; 
		}

		PWTabPage[] IPlugBI.PropertyPages
		{
			get
			{
				return null;
			}
		}

		private void mnuExport_Click(object sender, EventArgs e)
		{
			try
			{
				if (sender != null)
				{
					// Opens the dialog with no object, so the grid starts empty.
					m_objHost.CreatePlugInForm(this, (int)FormID.ExportData, null, PlugInFormFlags.None);
				}
			}
			catch(Exception ex)
			{
				// Any failure is rethrown as ExportException with a localized message, keeping the
				// original exception as its inner exception.
				throw new ExportException(resourceManager.GetString("srErrorInitialisingDialog"), ex);
			}
		}

		#endregion
	}
}
