/*
 * Lets the user pick the objects, export folder, file format and text encoding for auto export,
 * and stores them in the AutoExportInterface that the source plug-in is cast to. The constructor
 * must call InitControls before LoadAutoExportItems, because InitControls sets the interface and
 * the database that the item lookup uses. InitControls fills the format list through
 * GetAvailableFileFormats, which also loads each format's saved settings from the "Export" config
 * section and sets the checkbox state. The OK handler checks the grid items against the chosen
 * format, saves the settings and may run a whole-database export. The Closing handler clears and
 * saves the item list when auto export is off, and m_blnCloseAlreadyDisplayed keeps it from asking
 * a second time after OK has already asked.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Printing;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;
using System.Xml;
using System.Text;

using DalleRex.CommonData;
using DalleRex.DataBaseLibrary;
using DalleRex.PlugIn;
using SamRange;
using Valmebex.Utilities;

namespace DalleRex.Export
{
    /// <summary>
    /// Summary description for AutoExportForm.
    /// </summary>
    public class AutoExportForm : Form, IPlugInForm
    {
        private System.Windows.Forms.CheckBox chkEnabled;
        private System.Windows.Forms.Button btnOk;
        private System.ComponentModel.Container components = null;
        private System.Windows.Forms.GroupBox groupBox1;
        private PWStatusBarPanel m_objProgressStatusBarPanel;
        private System.Windows.Forms.StatusBar m_objStatusBar;
        private SamRange.SampleGridControl samRange;
        private System.Windows.Forms.ComboBox cmbNative;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox txtPath;
        private System.Windows.Forms.Button btnFilename;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Button btnAdvanced;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Label m_lblAlldatabase;

        /// <summary>
        /// Set in InitControls by casting the source plug-in; nearly every handler dereferences it,
        /// so the form relies on the source plug-in being an AutoExportInterface.
        /// </summary>
        private AutoExportInterface m_objAutoExportInterface = null;

        /// <summary>
        /// Taken from the host's app info; used to look up stored items by name and type, and its
        /// RootPWObject is the starting point for ExportAll.
        /// </summary>
        private DataBase m_objDataBase = null;
        private System.Windows.Forms.Label lblEncoding;
        private System.Windows.Forms.ComboBox cmbEncoding;

        // local resource manager so that it is possible to access directly and is unloaded when
        // the class is destroyed
        private static ResourceManager resourceManager = new ResourceManager("Export.Language", Assembly.GetExecutingAssembly());

        /// <summary>
        /// Set by btnOk_Click just before it closes the form after it has already decided about
        /// disabling; AutoExportForm_Closing then skips its own prompt and resets the flag.
        /// </summary>
        private bool m_blnCloseAlreadyDisplayed = false;
        private IPlugBI m_objSourcePlugIn = null;

        #region Constructors & Initializers

        /// <summary>
        /// Constructor
        /// </summary>
        public AutoExportForm(IPlugBI objSourcePlugIn)
            : this(objSourcePlugIn, null)
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public AutoExportForm(IPlugBI objSourcePlugIn, PWObject objPWObject)
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
            // InitControls must run first: it sets m_objAutoExportInterface and m_objDataBase,
            // which LoadAutoExportItems reads.
            InitControls(objSourcePlugIn, objPWObject);
            LoadAutoExportItems();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // components is only non-null if the designer created it; the child controls are
                // disposed by base.Dispose.
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }
        #endregion

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(AutoExportForm));
            this.chkEnabled = new System.Windows.Forms.CheckBox();
            this.btnOk = new System.Windows.Forms.Button();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.m_lblAlldatabase = new System.Windows.Forms.Label();
            this.samRange = new SamRange.SampleGridControl();
            this.cmbNative = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.txtPath = new System.Windows.Forms.TextBox();
            this.btnFilename = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.btnAdvanced = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.lblEncoding = new System.Windows.Forms.Label();
            this.cmbEncoding = new System.Windows.Forms.ComboBox();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // chkEnabled
            // 
            resources.ApplyResources(this.chkEnabled, "chkEnabled");
            this.chkEnabled.Name = "chkEnabled";
            this.chkEnabled.CheckedChanged += new System.EventHandler(this.chkEnabled_CheckedChanged);
            // 
            // btnOk
            // 
            resources.ApplyResources(this.btnOk, "btnOk");
            this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOk.Name = "btnOk";
            this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
            // 
            // groupBox1
            // 
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Controls.Add(this.m_lblAlldatabase);
            this.groupBox1.Controls.Add(this.samRange);
            this.groupBox1.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // m_lblAlldatabase
            // 
            resources.ApplyResources(this.m_lblAlldatabase, "m_lblAlldatabase");
            this.m_lblAlldatabase.BackColor = System.Drawing.SystemColors.AppWorkspace;
            this.m_lblAlldatabase.ForeColor = System.Drawing.SystemColors.ControlLightLight;
            this.m_lblAlldatabase.Name = "m_lblAlldatabase";
            // 
            // samRange
            // 
            this.samRange.AllowDrop = true;
            resources.ApplyResources(this.samRange, "samRange");
            this.samRange.CaptionText = "";
            this.samRange.DateColumns = false;
            this.samRange.Name = "samRange";
            this.samRange.Repaint = true;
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
            this.label1.ForeColor = System.Drawing.SystemColors.WindowText;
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
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.ForeColor = System.Drawing.SystemColors.WindowText;
            this.label2.Name = "label2";
            // 
            // btnAdvanced
            // 
            resources.ApplyResources(this.btnAdvanced, "btnAdvanced");
            this.btnAdvanced.Name = "btnAdvanced";
            this.btnAdvanced.Click += new System.EventHandler(this.btnAdvanced_Click);
            // 
            // btnCancel
            // 
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // lblEncoding
            // 
            resources.ApplyResources(this.lblEncoding, "lblEncoding");
            this.lblEncoding.ForeColor = System.Drawing.SystemColors.WindowText;
            this.lblEncoding.Name = "lblEncoding";
            // 
            // cmbEncoding
            // 
            resources.ApplyResources(this.cmbEncoding, "cmbEncoding");
            this.cmbEncoding.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbEncoding.Name = "cmbEncoding";
            // 
            // AutoExportForm
            // 
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.cmbEncoding);
            this.Controls.Add(this.lblEncoding);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.cmbNative);
            this.Controls.Add(this.btnAdvanced);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.txtPath);
            this.Controls.Add(this.btnFilename);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.chkEnabled);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            this.MaximizeBox = false;
            this.Name = "AutoExportForm";
            this.Closing += new System.ComponentModel.CancelEventHandler(this.AutoExportForm_Closing);
            this.Closed += new System.EventHandler(this.AutoExportForm_Closed);
            this.groupBox1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

		}
		#endregion

        IPlugBI IPlugInForm.SourcePlugIn
        {
            get { return this.m_objSourcePlugIn; }
        }

        bool IPlugInForm.CloseAfterCreate
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// A temporary StatusBar is created only so its font can be used to measure the panel text,
        /// and it is disposed right after. The width is the measured text width plus 4 pixels, cut
        /// to an int: a text measuring 120.6 px gives a 124 px panel.
        /// </summary>
        PWStatusBarPanel[] IPlugInForm.StatusBarPanels
        {
            get
            {
                m_objProgressStatusBarPanel = new PWStatusBarPanel();
                m_objStatusBar = new StatusBar();

                m_objProgressStatusBarPanel.Text = resourceManager.GetString("srDragDropAutoExport");

                using (Graphics objGraphics = m_objStatusBar.CreateGraphics())
                {
                    m_objProgressStatusBarPanel.Width = (int)(objGraphics.MeasureString(m_objProgressStatusBarPanel.Text, m_objStatusBar.Font).Width + 4);
                }
                m_objStatusBar.Dispose();

                return new PWStatusBarPanel[] { m_objProgressStatusBarPanel };
            }
        }

        PWToolBar[] IPlugInForm.ToolBars
        {
            get
            {
                return null;
            }
        }

        PWTabPage[] IPlugInForm.PropertyPages
        {
            get
            {
                return null;
            }
        }

        #region IPlugInForm Members

        void IPlugInForm.ApplyProperties(object sender, PlugInPropertiesEventArgs e)
        {
        }

        #endregion

        #region Form Control Events
        private void btnOk_Click(object sender, System.EventArgs e)
        {
            bool l_blnAllItemsValid = true;
            Cursor l_objOldCursor = Cursor.Current;
            Cursor.Current = Cursors.WaitCursor;
            // Format and encoding are written to the interface before any validation, so they
            // change even when the path check below rejects the input.
            IPlugInFileFormat l_objFileFormat = cmbNative.SelectedItem as IPlugInFileFormat;
            m_objAutoExportInterface.Format = l_objFileFormat.FormatID;
            m_objAutoExportInterface.TextEncoding = (Encoding)cmbEncoding.SelectedItem;
            try
            {
                // Both the path and the format must be set; otherwise the user is told no path was
                // given and the path box gets focus.
                if ((txtPath.Text != "") && (cmbNative.Text != ""))
                {
                    // with no items selected only a format that can export the whole database is valid
                    if (samRange.Items.Count == 0)
                        l_blnAllItemsValid = this.m_objAutoExportInterface.m_objFileFormatPlugIn.CanExportAll;
                    // if there are items selected, then check if they are all valid
                    foreach (PWObject objItem in samRange.Items)
                    {
                        // One item the chosen format cannot export is enough to show the error and
                        // leave the handler, without saving anything or closing the form.
                        if (!this.m_objAutoExportInterface.m_objFileFormatPlugIn.CanExport(objItem))
                        {
                            MessageBox.Show(resourceManager.GetString("srSerckError"));
                            return;
                        }
                    }
                    // now check if all the items are valid (if complete database not OK)
                    if (l_blnAllItemsValid)
                    {
                        // The stored list is cleared and rebuilt from the grid, so the saved set
                        // matches the grid exactly, and removed or unresolved items are dropped.
                        m_objAutoExportInterface.AutoExportObjects.Clear();
                        // add all the selected items
                        foreach (PWObject objItem in samRange.Items)
                        {
                            m_objAutoExportInterface.AddItem(objItem);
                        }
                        // set the path, export format and auto export disable / enable
                        m_objAutoExportInterface.Path = txtPath.Text;
                        m_objAutoExportInterface.Format = (cmbNative.SelectedItem as IPlugInFileFormat).FormatID;
                        m_objAutoExportInterface.Enabled = chkEnabled.Checked;
                        // Persists path, format, enabled state and the rebuilt item list in one
                        // call.
                        m_objAutoExportInterface.SaveSettings();
                    }
                    if (l_blnAllItemsValid)
                    {
                        // if all the database is to be exported
                        if (this.m_objAutoExportInterface.m_objFileFormatPlugIn.CanExportAll)
                        {
                            // For whole-database formats an immediate full export is offered only
                            // when auto export is enabled. The form closes whether or not the user
                            // agrees.
                            if (chkEnabled.Checked)
                            {
                                if (MessageBox.Show(resourceManager.GetString("srOkToContinue"), resourceManager.GetString("srAutoExport"), MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
                                {
                                    m_objAutoExportInterface.m_objFileFormatPlugIn.FileActionProperty = FileAction.BatchExport;
                                    // The action is set to BatchExport before the export so the
                                    // format plug-in knows this run is a batch export, not a
                                    // single-file one.
                                    m_objAutoExportInterface.m_objFileFormatPlugIn.ExportAll(m_objDataBase.RootPWObject, m_objAutoExportInterface);
                                }
                                this.Close();
                            }
                            else
                                this.Close();
                        }
                        else
                        {
                            // Item-based formats export nothing here; the user is only told
                            // whether auto export is now on or off.
                            string l_strSettingString = (chkEnabled.Checked ? "srAutoExportOn" : "srAutoExportOff");
                            MessageBox.Show(resourceManager.GetString(l_strSettingString), resourceManager.GetString("srAutoExport"));
                            this.Close();
                        }
                    }
                    else if (chkEnabled.Checked)
                    {
                        // Reached when nothing can be exported but auto export is ticked. Yes
                        // unticks the box, which fires chkEnabled_CheckedChanged and clears the
                        // queued items, and then closes without a second prompt. No leaves the
                        // form open with focus on the checkbox.
                        if (MessageBox.Show(resourceManager.GetString("srAutoExportDisabled"), resourceManager.GetString("srAutoExport"), MessageBoxButtons.YesNo) == DialogResult.Yes)
                        {
                            chkEnabled.Checked = false;
                            m_blnCloseAlreadyDisplayed = true;
                            this.Close();
                        }
                        else
                            chkEnabled.Focus();
                    }
                    else
                    {
                        // Nothing to export and auto export already off: close without the disable
                        // prompt in AutoExportForm_Closing.
                        m_blnCloseAlreadyDisplayed = true;
                        this.Close();
                    }
                }
                else
                {
                    MessageBox.Show(resourceManager.GetString("srNoPathSpecified"));
                    txtPath.Focus();
                }
            }
            catch (Exception l_objException)
            {
                // Any exception from validation, saving or the export is shown in a message box
                // and the form stays open.
                ShowError(l_objException);
            }
            Cursor.Current = l_objOldCursor;
        }

        /// <summary>
        /// Acts only when the checkbox is unticked. The disable prompt appears only if the
        /// interface was still enabled and OK has not already handled it. After OK has saved with
        /// the box unticked, Enabled is already false, so no prompt appears.
        /// </summary>
        private void AutoExportForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Cursor l_objOldCursor = Cursor.Current;
            Cursor.Current = Cursors.WaitCursor;
            DialogResult l_eReturn = DialogResult.Yes;
            if (!chkEnabled.Checked)
            {
                if (!m_blnCloseAlreadyDisplayed)
                {
                    if (m_objAutoExportInterface.Enabled)
                        l_eReturn = MessageBox.Show(resourceManager.GetString("srAutoExportDisabled"), resourceManager.GetString("srAutoExport"), MessageBoxButtons.YesNo);
                }
                else
                    m_blnCloseAlreadyDisplayed = false;
                if (l_eReturn == DialogResult.Yes)
                {
                    // On Yes, or when no prompt was needed, the item list is emptied and saved as
                    // disabled. On No the close is cancelled.
                    m_objAutoExportInterface.AutoExportObjects.Clear();
                    m_objAutoExportInterface.Enabled = chkEnabled.Checked;
                    m_objAutoExportInterface.SaveSettings();
                }
                else
                    e.Cancel = true;
            }
            Cursor.Current = l_objOldCursor;
        }

        private void chkEnabled_CheckedChanged(object sender, System.EventArgs e)
        {
            CheckAutoExportOn(chkEnabled.Checked);
        }

        /// <summary>
        /// The folder dialog opens at the "path" value under "AutoExport" in the config file and
        /// falls back to the dialog's default. The path box is read-only, so this dialog is the
        /// only way to change the path. A chosen folder goes both into the box and back into the
        /// config.
        /// </summary>
        private void btnFilename_Click(object sender, System.EventArgs e)
        {
            try
            {
                FolderBrowserDialog l_objFolderBrowserDialog = new FolderBrowserDialog();
                ConfigFile l_objFile = new ConfigFile();
                l_objFolderBrowserDialog.SelectedPath = l_objFile.GetString("AutoExport", "path", l_objFolderBrowserDialog.SelectedPath);
                if (l_objFolderBrowserDialog.ShowDialog() == DialogResult.OK)
                {
                    txtPath.Text = l_objFolderBrowserDialog.SelectedPath;
                    l_objFile.SetString("AutoExport", "path", l_objFolderBrowserDialog.SelectedPath);
                }
            }
            catch (Exception l_objException)
            {
                ShowError(l_objException);
            }
        }

        private void cmbNative_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            // SelectedIndexChanged can fire while the combo has no selection, for example while
            // its DataSource is being bound, hence the null check.
            if (cmbNative.SelectedItem != null)
            {
                IPlugInFileFormat l_objFileFormat = cmbNative.SelectedItem as IPlugInFileFormat;
                // set the advanced button appropriately
                btnAdvanced.Enabled = l_objFileFormat.EnableAdvancedExportOptions;
                // set the entire database label visable
                m_lblAlldatabase.Visible = l_objFileFormat.CanExportAll;
            }
        }

        private void AutoExportForm_Closed(object sender, System.EventArgs e)
        {
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void btnAdvanced_Click(object sender, System.EventArgs e)
        {
            // The format plug-in shows its own options dialog, and its settings are stored only
            // when that dialog returns OK.
            if ((cmbNative.SelectedItem as IPlugInFileFormat).ShowAdvancedExportOptions(this, true) == DialogResult.OK)
            {
                SaveSelectedExportSettings();
            }
        }

        #endregion

        #region Private Procedures

        /// <summary>
        /// Stored items are loaded into the grid only for formats that cannot export the whole
        /// database; whole-database formats ignore the list. Each item's parent is looked up first
        /// with no parent of its own, and the item is then looked up under that parent.
        /// </summary>
        private void LoadAutoExportItems()
        {
            if (m_objAutoExportInterface.m_objFileFormatPlugIn != null)
            {
                if (!m_objAutoExportInterface.m_objFileFormatPlugIn.CanExportAll)
                    foreach (AutoExportObject l_objItem in m_objAutoExportInterface.AutoExportObjects)
                    {
                        PWObject l_objParentPWObj = null;
                        if (l_objItem.Parent != null)
                            l_objParentPWObj = m_objDataBase.FindObject(l_objItem.Parent.Name, l_objItem.Parent.ObjectType, null, false);
                        PWObject l_objPWObj = m_objDataBase.FindObject(l_objItem.Name, l_objItem.ObjectType, l_objParentPWObj, false);
                        // An item that no longer exists in the database gets a warning and is left
                        // out of the grid, so the next OK save drops it from the stored list.
                        if (l_objPWObj != null)
                            samRange.AddItem(l_objPWObj, m_objAutoExportInterface.m_objFileFormatPlugIn.CanExportAll);
                        else
                            MessageBox.Show(this, String.Format("{0}\n{1}", l_objItem.Name, resourceManager.GetString("srObjectNotFound")), "AutoExport - " + resourceManager.GetString("srWarning"), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    }
            }
        }

        private void InitControls(IPlugBI objSourcePlugIn, PWObject objPWObject)
        {
            m_objSourcePlugIn = objSourcePlugIn;
            m_objAutoExportInterface = m_objSourcePlugIn as AutoExportInterface;
            samRange.DateColumns = false;

            this.samRange.m_objHost = m_objSourcePlugIn.Host;
            m_objDataBase = m_objSourcePlugIn.Host.GetAppInfo().Database as DataBase;

            // An object passed to the constructor is added to the grid before the stored items are
            // loaded.
            if (objPWObject != null)
                AddItem(objPWObject);
            // init the path text box and combo box enabled state
            cmbNative.Enabled = txtPath.Enabled = btnFilename.Enabled = m_objAutoExportInterface.Enabled;
            txtPath.Text = m_objAutoExportInterface.Path;

            // GetAvailableFileFormats also sets chkEnabled from the stored Enabled value, so the
            // checkbox-based enabled states below depend on this call coming first.
            PlugIn.IPlugInFileFormat[] l_arrFormats = GetAvailableFileFormats();
            // populate the native export format (this may change)
            cmbNative.ValueMember = "FormatID";
            cmbNative.DisplayMember = "DisplayName";
            // Because ValueMember is FormatID, the stored format can be reselected by its ID. With
            // no stored format the first entry is used.
            cmbNative.DataSource = l_arrFormats;
            if (m_objAutoExportInterface.m_objFileFormatPlugIn != null)
                cmbNative.SelectedValue = m_objAutoExportInterface.m_objFileFormatPlugIn.FormatID;
            else
                cmbNative.SelectedIndex = 0;

            // initialise the combo box enabled states from the chkEnabled checkbox
            cmbNative.Enabled = chkEnabled.Checked;
            cmbEncoding.Enabled = chkEnabled.Checked;

            // Fill encoding format combobox
            Encoding[] arrTextEncodingList = new Encoding[]{
                                                      Encoding.Default,
                                                      Encoding.ASCII,
                                                      Encoding.UTF7,
                                                      Encoding.UTF8,
                                                      Encoding.Unicode,
                                                      Encoding.UTF32
                                                  };
            cmbEncoding.DisplayMember = "EncodingName";
            cmbEncoding.DataSource = arrTextEncodingList;
            // Selects the stored encoding among the six listed encodings.
            cmbEncoding.SelectedItem = m_objAutoExportInterface.TextEncoding;
        }

        private void SaveSelectedExportSettings()
        {
            IPlugInFileFormat l_objFileFormat = cmbNative.SelectedItem as IPlugInFileFormat;
            ConfigFile l_objIni = new ConfigFile();
            // Finds or creates the "Export" section, then the child element named after the
            // format's FormatID. GetElementsByTagName searches all descendants, and the first
            // match is used.
            XmlElement objExport = l_objIni.GetXMLElement("Export");
            if (objExport == null)
                objExport = l_objIni.CreateElement("Export");
            // add the settings to the config item
            XmlNodeList l_objNodeList = objExport.GetElementsByTagName(l_objFileFormat.FormatID);
            XmlElement l_objFileFormatSetting = l_objNodeList.Count > 0 ? l_objNodeList[0] as XmlElement : null;
            if (l_objFileFormatSetting == null)
                l_objFileFormatSetting = objExport.AppendChild(l_objIni.CreateElement(l_objFileFormat.FormatID)) as XmlElement;
            l_objFileFormat.SaveSettings(l_objFileFormatSetting);
            // A timed format with a non-empty ExportTime string passes that time, converted to a
            // DateTime, to the interface as its new export time.
            if (l_objFileFormat.UseTimer && (l_objFileFormat.ExportTime.Length > 0))
                m_objAutoExportInterface.SetNewTime(Convert.ToDateTime(l_objFileFormat.ExportTime));
            // The section is written back to the config only if the format actually stored
            // attributes or content.
            if (l_objFileFormatSetting.HasAttributes || !l_objFileFormatSetting.IsEmpty)
                l_objIni.SetXMLElement(objExport);
        }

        /// <summary>
        /// Unticking both disables the path, format and encoding controls and removes every item
        /// already queued for export.
        /// </summary>
        private void CheckAutoExportOn(bool a_chkEnabled)
        {
            cmbNative.Enabled = a_chkEnabled;
            btnFilename.Enabled = a_chkEnabled;
            txtPath.Enabled = a_chkEnabled;
            cmbEncoding.Enabled = a_chkEnabled;
            if (!a_chkEnabled)
                m_objAutoExportInterface.RemoveAllQueuedItemsForExport();
        }

        /// <summary>
        /// Bitwise flag test: the object is returned only if all bits of the requested type are set
        /// in its DataObjectType. If the requested type has two flags and the object has only one,
        /// the result is null.
        /// </summary>
        private PWObject HasData(PWObject a_objPWObject, object a_eObjectType)
        {
            ObjectType l_eObjectType = (ObjectType)a_eObjectType;
            if ((a_objPWObject.DataObjectType & l_eObjectType) != l_eObjectType)
                return null;
            return a_objPWObject;
        }

        public IPlugInFileFormat[] GetAvailableFileFormats()
        {
            //	load the file formats from the AutoExport class, don't store the array - loads the
            //	file format plug in
            ArrayList arlExportPlugIns = m_objAutoExportInterface.m_arlExportPlugIns;
            int l_nIndex = 0;
            // The array holds the export plug-ins in list order; the array is rebuilt on every
            // call and not kept by the form.
            IPlugInFileFormat[] arrFileFormats = new IPlugInFileFormat[arlExportPlugIns.Count];
            // copy the items into the array
            foreach (IPlugInFileFormat objPlugIn in arlExportPlugIns)
            {
                arrFileFormats[l_nIndex++] = objPlugIn;
            }
            // all the auto export items are in the config file under the Export Section.
            // each item should have the same name as the UniqueID for the IExport object.
            // use this to get the settings
            ConfigFile l_objIni = new ConfigFile();
            XmlElement objExport = l_objIni.GetXMLElement("Export");
            if (objExport == null)
                objExport = l_objIni.CreateElement("Export");
            // get each export plugin's settings and populate the IPlugInFileFormat
            foreach (IPlugInFileFormat l_objFormat in arrFileFormats)
            {
                XmlNodeList l_objNodeList = objExport.GetElementsByTagName(l_objFormat.FormatID);
                // A format with a saved section reads its settings from it. A format without one
                // only gets the interface's path as its output path.
                if (l_objNodeList.Count > 0)
                {
                    l_objFormat.GetSettings(l_objNodeList[0] as XmlElement);
                }
                else
                {
                    l_objFormat.OutputPath = m_objAutoExportInterface.Path;
                }
            }
            // set the control states and the chkEnabled checkbox
            CheckAutoExportOn(m_objAutoExportInterface.Enabled);
            chkEnabled.Checked = m_objAutoExportInterface.Enabled;

            return arrFileFormats;
        }

        /// <summary>
        /// Checks only the "SERCK" format. The site is the object itself if it is a Site, or its
        /// associated site if its type value is above Site. The site name needs at least 5
        /// characters: the first two must parse to 1–99 and the next three to 1–255. "07123" passes
        /// (7 and 123), "00123" and "07300" fail, and "AB123" fails because the parse throws and is
        /// caught. A failing object is returned and its site name is shown with the error.
        /// </summary>
        private PWObject CheckExportObject(PWObject a_objPWObject, object a_objDummy, bool bPWObjectStart)
        {
            PWObject l_objReturn = null;		// set if the object is to fail the validation stage
            if ((cmbNative.SelectedItem != null) && ((cmbNative.SelectedItem as IPlugInFileFormat).FormatID == "SERCK"))
            {
                PWObject l_objSite = null;
                // get the site object
                if (a_objPWObject.DataObjectType == ObjectType.Site)
                    l_objSite = a_objPWObject;
                else if (a_objPWObject.DataObjectType > ObjectType.Site)
                    l_objSite = DataBase.GetAssociatedSite(a_objPWObject);
                if (l_objSite != null)
                {
                    DataBase.GetAssociatedSite(a_objPWObject);
                    bool l_blnValid = false;
                    // check the site name to check it is in the prescribed format
                    if (l_objSite.Name.Length >= 5)
                    {
                        try
                        {
                            int l_nDefault = Int32.Parse(l_objSite.Name.Substring(0, 2));
                            int l_nSiteNumber = Int32.Parse(l_objSite.Name.Substring(2, 3));
                            l_blnValid = (l_nDefault >= 1) && (l_nDefault <= 99) && (l_nSiteNumber >= 1) && (l_nSiteNumber <= 255);
                        }
                        catch
                        {
                        }
                    }
                    if (!l_blnValid)
                    {
                        l_objReturn = a_objPWObject;
                        MessageBox.Show(l_objSite.Name + " " + resourceManager.GetString("srSerckError"));
                    }
                }
            }
            return l_objReturn;
        }

        /// <summary>
        /// Function to add items to the AutoExport Form.
        /// </summary>
        /// <param name="objPWObject">Object to add to the autoexportlist.</param>
        public void AddItem(PWObject objPWObject)
        {
            // Null objects are ignored, so the constructor's optional object can be passed
            // straight through.
            if (objPWObject != null)
            {
                samRange.AddItem(objPWObject);
            }
        }


        /// <summary>
        /// Generic exception handler that
        /// displays any exceptions in a message box
        /// </summary>
        /// <param name="e"></param>
        private void ShowError(Exception e)
        {
            // The message reads as the localized error word, a colon and the exception message,
            // with the same word as the caption.
            MessageBox.Show(
                String.Format("{0}: {1}",
                    resourceManager.GetString("srError"),
                    e.Message),
                    resourceManager.GetString("srError"),
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error,
                    MessageBoxDefaultButton.Button1);
        }
        #endregion
    }
}
