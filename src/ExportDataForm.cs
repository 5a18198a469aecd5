/*
 * Shows a dialog where objects added to a sample grid are exported through one of the host's
 * registered file-format plugins. The constructor reads the last export path and format from the
 * config file, asks the host for the plugin list and adds any object it was given. Each change in
 * the grid's item count calls InitControls, which keeps only formats that support some listed
 * object and loads their saved settings. The format combo is refilled each time. On export, files
 * are counted to size the progress bar and each listed object goes to the selected plugin.
 * SaveSelectedExportSettings then writes path, format and encoding back to the config file.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Text;
using System.IO;
using System.Xml;
using System.Resources;
using System.Reflection;
using SamRange;
using Valmebex.Utilities;
using DalleRex.CommonData;
using DalleRex.CommonLib;
using DalleRex.PlugIn;

namespace DalleRex.Export
{
	public class ExportDataForm : System.Windows.Forms.Form, IPlugInForm
	{
		/// <summary>
		/// Filled once by GetExportPlugIns; stays empty if no host command returns an ArgOut.
		/// </summary>
		private ArrayList m_arExportPlugIns = new ArrayList();

		private System.Windows.Forms.Button btnExport;
		private System.Windows.Forms.GroupBox groupBox1;
		private PWProgressBar mobjProg;
		private System.Windows.Forms.ProgressBar prgBar;
		private System.Windows.Forms.Button btnAbort;

		/// <summary>
		/// Section name and attribute keys in the config file; the constructor and InitControls
		/// read them, and SaveSelectedExportSettings writes them.
		/// </summary>
		private const string strRegistryExport		= "Export";
		private const string strConfigPath = "path";
		private const string strConfigFormat = "format";
		private const string strConfigTextEncoding = "TextEncoding";

		private System.ComponentModel.Container components = null;
		private SamRange.SampleGridControl samRange;
		private System.Windows.Forms.Label label2;
		internal System.Windows.Forms.ComboBox cmbNative;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox txtPath;
		private System.Windows.Forms.Button btnFilename;
		private System.Windows.Forms.Button btnAdvanced;
		private System.Windows.Forms.ComboBox cmbEncoding;
		private System.Windows.Forms.Label lblEncoding;
		/// <summary>
		/// Replaced by the stored path in the constructor; InitControls gives this path to any
		/// format that has no element of its own in the config file.
		/// </summary>
		private string m_strDefaultExportPath = @"C:\DalleRex\Export";
		/// <summary>
		/// Replaced with a new panel each time the StatusBarPanels property is read.
		/// </summary>
		private PWStatusBarPanel m_objProgressStatusBarPanel = null;
		private IPlugBI m_objSourcePlugIn = null;
		/// <summary>
		/// Running count written by NumberOfFilesToExport and reset at the start of every export.
		/// </summary>
		private int m_intNumberOfFiles = 0;
		/// <summary>
		/// Static, so all instances share one manager for the localized strings used in messages
		/// and status text.
		/// </summary>
		private static ResourceManager resourceManager = new ResourceManager("Export.Language", Assembly.GetExecutingAssembly());

		public ExportDataForm(IPlugBI objSourcePlugIn) 
			: this(objSourcePlugIn, null)
		{}

		public ExportDataForm(IPlugBI objSourcePlugIn, PWObject objPWObject)
		{
			//
			// Required for Windows Form Designer support
			//
			m_objSourcePlugIn = objSourcePlugIn;
			
			InitializeComponent();
			// Stays disabled until samRange_ListCountChanged sees at least one item in the grid.
			btnExport.Enabled = false;

			mobjProg = new PWProgressBar(prgBar);
			ConfigFile objConfigFile = new ConfigFile();
			m_strDefaultExportPath = objConfigFile.GetString(strRegistryExport, strConfigPath, m_strDefaultExportPath);
			string strFormat = objConfigFile.GetString(strRegistryExport, strConfigFormat, "");

			// The grid gets the host before any item is added.
			samRange.m_objHost = objSourcePlugIn.Host;

			// Fills m_arExportPlugIns, which InitControls reads to build the format list.
			GetExportPlugIns();
			AddItem(objPWObject);

			// select format last used
			if (strFormat != "")
			{
				// Matched against FormatID, which InitControls sets as the combo's ValueMember.
				cmbNative.SelectedValue = strFormat;
			}
		}
	
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ExportDataForm));
			this.btnExport = new System.Windows.Forms.Button();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.samRange = new SamRange.SampleGridControl();
			this.prgBar = new System.Windows.Forms.ProgressBar();
			this.btnAbort = new System.Windows.Forms.Button();
			this.label2 = new System.Windows.Forms.Label();
			this.cmbNative = new System.Windows.Forms.ComboBox();
			this.label1 = new System.Windows.Forms.Label();
			this.txtPath = new System.Windows.Forms.TextBox();
			this.btnFilename = new System.Windows.Forms.Button();
			this.btnAdvanced = new System.Windows.Forms.Button();
			this.cmbEncoding = new System.Windows.Forms.ComboBox();
			this.lblEncoding = new System.Windows.Forms.Label();
			this.groupBox1.SuspendLayout();
			this.SuspendLayout();
			// 
			// btnExport
			// 
			resources.ApplyResources(this.btnExport, "btnExport");
			this.btnExport.Name = "btnExport";
			this.btnExport.Click += new System.EventHandler(this.btnExport_Click);
			// 
			// groupBox1
			// 
			resources.ApplyResources(this.groupBox1, "groupBox1");
			this.groupBox1.Controls.Add(this.samRange);
			this.groupBox1.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.TabStop = false;
			// 
			// samRange
			// 
			this.samRange.AllowDrop = true;
			resources.ApplyResources(this.samRange, "samRange");
			this.samRange.CaptionText = "";
			this.samRange.DateColumns = true;
			this.samRange.Name = "samRange";
			this.samRange.Repaint = true;
			this.samRange.ListCountChanged += new SamRange.SampleGridControlListCountChangeEventHandler(this.samRange_ListCountChanged);
			// 
			// prgBar
			// 
			resources.ApplyResources(this.prgBar, "prgBar");
			this.prgBar.Name = "prgBar";
			// 
			// btnAbort
			// 
			resources.ApplyResources(this.btnAbort, "btnAbort");
			this.btnAbort.Name = "btnAbort";
			this.btnAbort.Click += new System.EventHandler(this.btnAbort_Click);
			// 
			// label2
			// 
			resources.ApplyResources(this.label2, "label2");
			this.label2.Name = "label2";
			// 
			// cmbNative
			// 
			resources.ApplyResources(this.cmbNative, "cmbNative");
			this.cmbNative.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbNative.Name = "cmbNative";
			this.cmbNative.SelectedIndexChanged += new System.EventHandler(this.cmbNative_SelectedIndexChanged);
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.ForeColor = System.Drawing.SystemColors.ControlDark;
			this.label1.Name = "label1";
			// 
			// txtPath
			// 
			resources.ApplyResources(this.txtPath, "txtPath");
			this.txtPath.Name = "txtPath";
			this.txtPath.ReadOnly = true;
			// 
			// btnFilename
			// 
			resources.ApplyResources(this.btnFilename, "btnFilename");
			this.btnFilename.Name = "btnFilename";
			this.btnFilename.Click += new System.EventHandler(this.btnFilename_Click);
			// 
			// btnAdvanced
			// 
			resources.ApplyResources(this.btnAdvanced, "btnAdvanced");
			this.btnAdvanced.Name = "btnAdvanced";
			this.btnAdvanced.Click += new System.EventHandler(this.btnAdvanced_Click);
			// 
			// cmbEncoding
			// 
			resources.ApplyResources(this.cmbEncoding, "cmbEncoding");
			this.cmbEncoding.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbEncoding.Name = "cmbEncoding";
			// 
			// lblEncoding
			// 
			resources.ApplyResources(this.lblEncoding, "lblEncoding");
			this.lblEncoding.ForeColor = System.Drawing.SystemColors.WindowText;
			this.lblEncoding.Name = "lblEncoding";
			// 
			// ExportDataForm
			// 
			resources.ApplyResources(this, "$this");
			this.Controls.Add(this.cmbEncoding);
			this.Controls.Add(this.lblEncoding);
			this.Controls.Add(this.btnAdvanced);
			this.Controls.Add(this.txtPath);
			this.Controls.Add(this.btnFilename);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.cmbNative);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.btnAbort);
			this.Controls.Add(this.prgBar);
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.btnExport);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
			this.MaximizeBox = false;
			this.Name = "ExportDataForm";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.frmExportData_Closing);
			this.groupBox1.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion

		#region implements IPlugInForm
		IPlugBI IPlugInForm.SourcePlugIn
		{
			get { return m_objSourcePlugIn; }
		}

		bool IPlugInForm.CloseAfterCreate
		{
			// The host keeps the form open after it is created.
			get { return false; }
		}

		PWStatusBarPanel[] IPlugInForm.StatusBarPanels
		{
			get 
			{
				m_objProgressStatusBarPanel = new PWStatusBarPanel();
				// A temporary StatusBar supplies a Graphics and the font to measure the text with,
				// and it is disposed right after.
				StatusBar objStatusBar = new StatusBar();
				m_objProgressStatusBarPanel.Text = resourceManager.GetString("srDragDropExport");
				using (Graphics objGraphics = objStatusBar.CreateGraphics())
				{
					// The measured width is truncated, then 4 is added as padding; for example
					// 117.6 becomes 117 + 4 = 121.
					m_objProgressStatusBarPanel.Width = (int)(objGraphics.MeasureString(m_objProgressStatusBarPanel.Text, objStatusBar.Font).Width) + 4;
				}
				objStatusBar.Dispose();
				return new PWStatusBarPanel[1] {m_objProgressStatusBarPanel}; 
			}//get - StatusBarPanels
		}//function - IPlugInForm.StatusBarPanels

		PWToolBar[] IPlugInForm.ToolBars
		{
			get { return null; }
		}

		PWTabPage[] IPlugInForm.PropertyPages
		{
			get { return null; }
		}//function - IPlugInForm.PropertyPages

		void IPlugInForm.ApplyProperties(object sender, PlugInPropertiesEventArgs e)
		{
		}
		#endregion

		#region events
		private void btnFilename_Click(object sender, System.EventArgs e)
		{			
			try
			{
				// The path changes only when the dialog returns OK. txtPath is read-only, so this
				// dialog is the only way to set a new path.
				FolderBrowserDialog dlgFolder = new FolderBrowserDialog();
				IPlugInFileFormat objPlugIn = cmbNative.SelectedItem as IPlugInFileFormat;
				if(dlgFolder.ShowDialog() == DialogResult.OK)
				{
					objPlugIn.OutputPath = dlgFolder.SelectedPath;
					txtPath.Text = objPlugIn.OutputPath;
				}
			}
			catch(Exception ex)
			{
				ShowError(ex);
			}
		}

		private void btnExport_Click(object sender, System.EventArgs e)
		{
			// Reset on each click so the file count and progress bar do not carry over from an
			// earlier export.
			m_intNumberOfFiles = 0;
			prgBar.Value = 0;
			Cursor c = Cursor.Current;
			try
			{
				if (samRange.Items.Count > 0)
				{		
					//determine total number of files to export for progress bar maximum
					foreach (PWObject objPWObject in samRange.Items)
					{
						// Every listed object is walked recursively; two objects holding 3 and 2
						// files give a Maximum of 5.
						objPWObject.RecurseObjects(new PWObject.RecurseObjectsHandler(NumberOfFilesToExport), null);
					}
					prgBar.Maximum = m_intNumberOfFiles;
					Cursor.Current = Cursors.WaitCursor;
					btnExport.Enabled = false;								
					samRange.StartEndSort();
					IPlugInFileFormat objPlugIn = cmbNative.SelectedItem as IPlugInFileFormat;
					// An empty path throws ExportException, which the catch below shows to the
					// user.
					if (objPlugIn.OutputPath.Length > 0)
					{
						if (!Directory.Exists(objPlugIn.OutputPath))
						{
							Directory.CreateDirectory(objPlugIn.OutputPath);
						}
						// The encoding picked in the dropdown goes to the plugin before any object
						// is exported.
						objPlugIn.TextEncoding = (Encoding)cmbEncoding.SelectedItem;
						// Settings are saved before the export, so they are kept even if an export
						// later throws.
						SaveSelectedExportSettings();
						int iTotalCountExported = 0;
						foreach (PWObject objPWObject in samRange.Items)
						{
							// ExportObject returns how many files it exported for this object, and
							// the counts are added up.
							iTotalCountExported += objPlugIn.ExportObject(objPWObject, ((IPlugInForm)this).SourcePlugIn);							
							// ProgressBar throws if Value goes above Maximum. With Maximum 3 and
							// results of 2 and then 2, the total of 4 is skipped and the bar stays
							// at 2.
							if (iTotalCountExported <= prgBar.Maximum)
							{
								prgBar.Value = iTotalCountExported;
							}
						}
						if (iTotalCountExported == 0)
						{
							MessageBox.Show("No files were exported, files might have already been exported or file is not of type to export");
						}
						else
						{
							// Uses the singular string for exactly one file and the formatted
							// plural string for any other count.
							MessageBox.Show(iTotalCountExported != 1 ? string.Format(resourceManager.GetString("srFilesExported"), iTotalCountExported) : resourceManager.GetString("sr1FileExported"));
						}
						prgBar.Value = 0;
					}
					else
					{
						throw new ExportException(resourceManager.GetString("srLocationsEmpty"));
					}
				}
				else
				{
					MessageBox.Show(resourceManager.GetString("srNoRangesSelected"));
				}
			}
			catch (Exception ex)
			{
				ShowError(ex);
			}
			finally
			{
				Cursor.Current = c;
				// The finally block restores the cursor and re-enables Export even after an error
				// or an empty list.
				btnExport.Enabled = true;
			}		
		}

		private PWObject NumberOfFilesToExport(PWObject a_objPWObject, object a_objdata)
		{
			// Only objects whose DataObjectType equals File add to the count.
			if (a_objPWObject.DataObjectType == ObjectType.File)
			{
				m_intNumberOfFiles++;
			}
			return null;
		}

		private void frmExportData_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			samRange.Clear();
			txtPath.Text = "";
		}

		private void btnAdvanced_Click(object sender, System.EventArgs e)
		{
			// Opens the selected plugin's own options dialog and saves settings only when it
			// returns OK.
			DialogResult drsExport = (cmbNative.SelectedItem as IPlugInFileFormat).ShowAdvancedExportOptions(this, false);
			if (drsExport == DialogResult.OK)
			{
				SaveSelectedExportSettings();
			}
		}

		private void btnAbort_Click(object sender, System.EventArgs e)
		{
			// Sets the abort flag on the wrapper around prgBar and disables the button.
			mobjProg.Abort = true;
			btnAbort.Enabled = false;
		}

		private void cmbNative_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// Checks for null because rebinding the combo to an empty format list leaves no
			// selection.
			if (cmbNative.SelectedItem != null)
			{
				btnAdvanced.Enabled = (cmbNative.SelectedItem as IPlugInFileFormat).EnableAdvancedExportOptions;
				txtPath.Text = (cmbNative.SelectedItem as IPlugInFileFormat).OutputPath;
			}
		}

		private void samRange_ListCountChanged(object sender, SampleGridControlListCountChangeEventArgs e)
		{
			// Runs first because it rebinds cmbNative, so the checks below see the refreshed
			// format list.
			InitControls();
			SampleGridControl objSamRange = (SampleGridControl)sender;
			btnExport.Enabled = objSamRange.Items.Count > 0;
			// Runs after InitControls; a listed object and a selected format with advanced
			// options are both needed.
			btnAdvanced.Enabled = objSamRange.Items.Count > 0 && cmbNative.SelectedItem != null && (cmbNative.SelectedItem as IPlugInFileFormat).EnableAdvancedExportOptions;
		}


		#endregion events

		#region internal stuff
		/// <summary>
		/// Get registered export plugins.
		/// </summary>
		private void GetExportPlugIns()
		{
			ArrayList arPlugInCommands = null;
			((IPlugInForm)this).SourcePlugIn.Host.ExecuteReturn(
				new PlugCmd(((IPlugInForm)this).SourcePlugIn, "", "getimportexportplugins", null),
				out arPlugInCommands);
			// The first returned command with a non-null ArgOut supplies the plugin list. If none
			// has one, the list stays empty.
			for (int i = 0; i < arPlugInCommands.Count; i++)
			{
				PlugCmd objPlugCmd = (PlugCmd)arPlugInCommands[i];
				if (objPlugCmd.ArgOut != null)
				{
					m_arExportPlugIns = objPlugCmd.ArgOut as ArrayList;
					break;
				}
			}
		}
		
		private PWObject HasData(PWObject a_objPWObject, object a_eObjectType)
		{
			ObjectType eObjectType = (ObjectType)a_eObjectType;
			// Every requested bit must be set on the object. A request for File|Range against an
			// object of type File gives File, which differs, so the method returns null.
			if ((a_objPWObject.DataObjectType & eObjectType) != eObjectType)
			{
				return null;
			}
			return a_objPWObject;
		}

		/// <summary>
		/// Determine which algoritms support derivable import format names from the descended
		/// PWObjects in the current range. 
		/// </summary>
		public void InitControls()
		{
			Cursor objCursor = Cursor.Current;
			Cursor.Current = Cursors.WaitCursor;
			// Sized for the case where every plugin matches, then trimmed to iSize below.
			IPlugInFileFormat[] aPlugInMatches = new IPlugInFileFormat[m_arExportPlugIns.Count];
			int iSize = 0;
			for (int i = 0; i < aPlugInMatches.Length; i++)
			{
				IPlugInFileFormat objPlugInMatch = m_arExportPlugIns[i] as IPlugInFileFormat;
				foreach (PWObject objPWObject in samRange.Items)
				{																
					// Passes the plugin's SupportedObjectTypes to HasData. The break adds each
					// plugin at most once, on its first matching item.
					if (objPWObject.RecurseObjects(new PWObject.RecurseObjectsHandler(HasData), objPlugInMatch.SupportedObjectTypes) != null)
					{
						aPlugInMatches[iSize++] = objPlugInMatch; 
						break;
					}
				}				
			}
			IPlugInFileFormat[] aPlugInFormats = new IPlugInFileFormat[iSize];
			// Trims the array; if 2 of 4 plugins match, aPlugInFormats holds those 2 in their
			// original order.
			Array.Copy(aPlugInMatches, 0, aPlugInFormats, 0, aPlugInFormats.Length);

			// get output path and advanced settings
			ConfigFile objConfigFile = new ConfigFile();
			XmlElement xmlExport = objConfigFile.GetXMLElement(strRegistryExport);
			if (xmlExport == null)
			{
				// A new element has no child elements, so every format below falls back to the
				// default path.
				xmlExport = objConfigFile.CreateElement(strRegistryExport);
			}
			foreach (IPlugInFileFormat objPlugInFormat in aPlugInFormats)
			{
				// Each format's settings are kept in an element named after its FormatID, and the
				// first match is used.
				XmlNodeList objNodeList = xmlExport.GetElementsByTagName(objPlugInFormat.FormatID);
				if (objNodeList.Count > 0)
				{
					XmlAttribute xmlAttributePath = ((XmlElement)(objNodeList[0])).Attributes[strConfigPath];
					if (xmlAttributePath != null)
					{
						objPlugInFormat.OutputPath = xmlAttributePath.Value;
					}
					objPlugInFormat.GetSettings((XmlElement)(objNodeList[0]));
				}
				else
				{
					objPlugInFormat.OutputPath = m_strDefaultExportPath;
				}
			}
			// Populate dropdown

			// cache current selection
			string strExportFormat = cmbNative.SelectedValue as string;

			// create permitted list
			cmbNative.ValueMember = "FormatID";
			cmbNative.DisplayMember = "DisplayName";
			cmbNative.DataSource = aPlugInFormats;

			// restore current selection
			if (strExportFormat != null)
			{
				cmbNative.SelectedValue = strExportFormat;
			}

			// populate text encoding dropdown combo, displays current mode too
			Encoding[] aEncoding = {Encoding.Default, Encoding.ASCII, Encoding.UTF7, Encoding.UTF8, Encoding.Unicode, Encoding.UTF32};
			cmbEncoding.DisplayMember = "EncodingName";
			cmbEncoding.DataSource = aEncoding;
			// Looks up the stored HeaderName; when none is stored, the default encoding's header
			// name is used.
			Encoding objEncoding = Encoding.GetEncoding(objConfigFile.GetString(strRegistryExport, strConfigTextEncoding, Encoding.Default.HeaderName));
			cmbEncoding.SelectedItem = objEncoding;
			Cursor.Current = objCursor;		
		}

		public void AddItem(PWObject objPWObject)
		{
			// A null object, as passed when the dialog is opened from the menu, adds nothing.
			if (objPWObject != null)
			{
				samRange.AddItem(objPWObject);
			}
		}

		private void ShowError(Exception e)
		{
			MessageBox.Show(string.Format("{0}: {1}", resourceManager.GetString("srError"), e.Message), resourceManager.GetString("srError"), 
				MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);				
		}

		private void SaveSelectedExportSettings()
		{
			IPlugInFileFormat objExportPlugIn = cmbNative.SelectedItem as IPlugInFileFormat;
			ConfigFile objConfigFile = new ConfigFile();
			XmlElement xmlExport = objConfigFile.GetXMLElement(strRegistryExport);
			if (xmlExport == null)
			{
				xmlExport = objConfigFile.CreateElement(strRegistryExport);
			}
			XmlNodeList arNodeList = xmlExport.GetElementsByTagName(objExportPlugIn.FormatID);
			// Reuses the existing element for this format, or appends a new one when there is
			// none.
			XmlElement xmlFormatNode = (arNodeList.Count > 0) ? arNodeList[0] as XmlElement : null; 
			if (xmlFormatNode == null)
			{
				xmlFormatNode = xmlExport.AppendChild(objConfigFile.CreateElement(objExportPlugIn.FormatID)) as XmlElement;
			}
			// The path is written every time, even when it is empty.
			xmlFormatNode.SetAttribute(strConfigPath, objExportPlugIn.OutputPath);
			objExportPlugIn.SaveSettings(xmlFormatNode);
			if (xmlFormatNode.HasAttributes || !xmlFormatNode.IsEmpty)
			{
				objConfigFile.SetXMLElement(xmlExport);
			}
			// Format ID and encoding HeaderName are stored as separate values, read back by the
			// constructor and InitControls.
			objConfigFile.SetString(strRegistryExport, strConfigFormat, objExportPlugIn.FormatID);
			objConfigFile.SetString(strRegistryExport, strConfigTextEncoding, (cmbEncoding.SelectedItem as Encoding).HeaderName);
		}
		#endregion internal stuff
	}//class - ExportDataForm

}//namespace - DalleRex.Export
