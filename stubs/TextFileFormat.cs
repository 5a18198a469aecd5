// Part of the stand-in host program (not the real host, which is the maker's): the file format
// the host offers to the export plug-ins. It writes one text file per object with readings,
// <OutputPath>/<object name>.csv, a line "time<separator>value" per reading.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using DalleRex.CommonData;
using DalleRex.DataBaseLibrary;
using DalleRex.PlugIn;
using Valmebex.Utilities;

namespace Host
{
	public class TextFileFormat : IPlugInFileFormat
	{
		private string m_strFormatID;
		private string m_strDisplayName;
		private bool m_blnCanExportAll;
		private ObjectType m_eSupportedObjectTypes;
		private DataBase m_objDataBase;

		public string Separator = ",";
		public bool UsesExportTimer = false;
		public string TimeOfExport = "";

		public TextFileFormat(string a_strFormatID, string a_strDisplayName, bool a_blnCanExportAll, ObjectType a_eSupportedObjectTypes, DataBase a_objDataBase)
		{
			m_strFormatID = a_strFormatID;
			m_strDisplayName = a_strDisplayName;
			m_blnCanExportAll = a_blnCanExportAll;
			m_eSupportedObjectTypes = a_eSupportedObjectTypes;
			m_objDataBase = a_objDataBase;
			OutputPath = "";
			TextEncoding = Encoding.Default;
		}

		public string FormatID { get { return m_strFormatID; } }
		public string DisplayName { get { return m_strDisplayName; } }
		public string OutputPath { get; set; }
		public Encoding TextEncoding { get; set; }
		public FileAction FileActionProperty { get; set; }
		public ObjectType SupportedObjectTypes { get { return m_eSupportedObjectTypes; } }
		public bool CanExportAll { get { return m_blnCanExportAll; } }
		public bool EnableAdvancedExportOptions { get { return true; } }
		public bool UseTimer { get { return UsesExportTimer; } }
		public string ExportTime { get { return TimeOfExport; } }

		public bool CanExport(PWObject a_objPWObject)
		{
			return m_objDataBase.ContainsLoggingFunctions(a_objPWObject);
		}

		private string FileName(PWObject a_objPWObject)
		{
			return Path.Combine(OutputPath, a_objPWObject.Name + ".csv");
		}

		private void Write(PWObject a_objPWObject, LoggingFunction a_objLoggingFunction, DateTime a_dtStart, DateTime a_dtFinish, bool a_blnAppend)
		{
			StringBuilder sbLines = new StringBuilder();
			lock (a_objLoggingFunction)
			{
				foreach (KeyValuePair<DateTime, double> objReading in a_objLoggingFunction.Readings)
				{
					if (objReading.Key >= a_dtStart && objReading.Key <= a_dtFinish)
					{
						sbLines.AppendLine(objReading.Key.ToString("s") + Separator + objReading.Value.ToString(CultureInfo.InvariantCulture));
					}
				}
			}
			if (a_blnAppend)
			{
				File.AppendAllText(FileName(a_objPWObject), sbLines.ToString(), TextEncoding);
			}
			else
			{
				File.WriteAllText(FileName(a_objPWObject), sbLines.ToString(), TextEncoding);
			}
		}

		/// <summary>
		/// Writes the file of every object with readings in the object's tree (only the selected
		/// span when one is set, all of it for FileAction.Rename; appended for FileAction.New), or
		/// deletes it for FileAction.Delete.
		/// Returns the number of files written.
		/// </summary>
		public int ExportObject(PWObject a_objPWObject, IPlugBI a_objPlugIn)
		{
			if (CanExportAll && a_objPlugIn != null && a_objPlugIn.PlugID == "AutoExport")
			{
				// a whole-database format takes the automatic export's folder and encoding itself
				ConfigFile objConfigFile = new ConfigFile(m_objDataBase.DataBaseLocation);
				OutputPath = objConfigFile.GetString("AutoExport", "path", OutputPath);
				TextEncoding = Encoding.GetEncoding(objConfigFile.GetString("AutoExport", "encoding", TextEncoding.HeaderName));
				Directory.CreateDirectory(OutputPath);
			}
			int intFiles = 0;
			a_objPWObject.RecurseObjects(delegate(PWObject objPWObject, object objData)
			{
				LoggingFunction objLoggingFunction = m_objDataBase.GetLoggedData(objPWObject);
				if (objLoggingFunction != null && FileActionProperty == FileAction.Delete)
				{
					File.Delete(FileName(objPWObject));
				}
				else if (objLoggingFunction != null)
				{
					bool blnSelected = FileActionProperty != FileAction.Rename && (objPWObject.SelectedDataStart != DateTime.MinValue || objPWObject.SelectedDataEnd != DateTime.MinValue);
					Write(objPWObject, objLoggingFunction, blnSelected ? objPWObject.SelectedDataStart : DateTime.MinValue,
						blnSelected ? objPWObject.SelectedDataEnd : DateTime.MaxValue, FileActionProperty == FileAction.New);
					intFiles++;
				}
				return null;
			}, null);
			return intFiles;
		}

		/// <summary>
		/// Appends the readings from StartTime to FinishTime to the file of the info's object.
		/// </summary>
		public void ExportObject(LoggingFunction a_objLoggingFunction, object a_objData, ExportInfo a_objInfo)
		{
			Write(a_objInfo.currentPWObject, a_objLoggingFunction, a_objInfo.StartTime, a_objInfo.FinishTime, true);
		}

		public void ExportAll(PWObject a_objRoot, object a_objPlugIn)
		{
			ExportObject(a_objRoot, a_objPlugIn as IPlugBI);
		}

		public void GetSettings(XmlElement a_xmlSettings)
		{
			if (a_xmlSettings.HasAttribute("separator"))
			{
				Separator = a_xmlSettings.GetAttribute("separator");
			}
			if (a_xmlSettings.HasAttribute("UsesExportTimer"))
			{
				UsesExportTimer = Convert.ToBoolean(a_xmlSettings.GetAttribute("UsesExportTimer"));
			}
			if (a_xmlSettings.HasAttribute("TimeOfExport"))
			{
				TimeOfExport = a_xmlSettings.GetAttribute("TimeOfExport");
			}
		}

		public void SaveSettings(XmlElement a_xmlSettings)
		{
			a_xmlSettings.SetAttribute("separator", Separator);
			a_xmlSettings.SetAttribute("UsesExportTimer", UsesExportTimer.ToString());
			// an empty time is left out: the automatic exporter reads any TimeOfExport it finds as a time
			if (TimeOfExport.Length > 0)
			{
				a_xmlSettings.SetAttribute("TimeOfExport", TimeOfExport);
			}
			else
			{
				a_xmlSettings.RemoveAttribute("TimeOfExport");
			}
		}

		/// <summary>
		/// A dialog for the separator and, for automatic export, the daily time of export.
		/// </summary>
		public DialogResult ShowAdvancedExportOptions(IWin32Window a_objOwner, bool a_blnAutoExport)
		{
			using (Form frmOptions = new Form())
			{
				frmOptions.Name = "AdvancedExportOptions";
				frmOptions.Text = DisplayName + " options";
				frmOptions.ClientSize = new System.Drawing.Size(300, 110);
				frmOptions.FormBorderStyle = FormBorderStyle.FixedDialog;
				Label lblSeparator = new Label();
				lblSeparator.Text = "Separator:";
				lblSeparator.SetBounds(8, 10, 110, 20);
				TextBox txtSeparator = new TextBox();
				txtSeparator.Name = "txtSeparator";
				txtSeparator.Text = Separator;
				txtSeparator.SetBounds(124, 8, 60, 20);
				CheckBox chkTimer = new CheckBox();
				chkTimer.Name = "chkTimer";
				chkTimer.Text = "Export daily at:";
				chkTimer.Checked = UsesExportTimer;
				chkTimer.Enabled = a_blnAutoExport;
				chkTimer.SetBounds(8, 40, 114, 20);
				TextBox txtTime = new TextBox();
				txtTime.Name = "txtTime";
				txtTime.Text = TimeOfExport;
				txtTime.Enabled = a_blnAutoExport;
				txtTime.SetBounds(124, 40, 100, 20);
				Button btnOk = new Button();
				btnOk.Text = "OK";
				btnOk.DialogResult = DialogResult.OK;
				btnOk.SetBounds(132, 76, 76, 26);
				Button btnCancel = new Button();
				btnCancel.Text = "Cancel";
				btnCancel.DialogResult = DialogResult.Cancel;
				btnCancel.SetBounds(216, 76, 76, 26);
				frmOptions.Controls.AddRange(new Control[] { lblSeparator, txtSeparator, chkTimer, txtTime, btnOk, btnCancel });
				frmOptions.AcceptButton = btnOk;
				frmOptions.CancelButton = btnCancel;
				DialogResult eResult = frmOptions.ShowDialog(a_objOwner);
				if (eResult == DialogResult.OK)
				{
					Separator = txtSeparator.Text;
					UsesExportTimer = chkTimer.Checked;
					TimeOfExport = txtTime.Text;
				}
				return eResult;
			}
		}
	}
}
