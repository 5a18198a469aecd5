// The stand-in host program (not the real host, which is the maker's): it builds a small
// database, loads the IPlugBI classes of a plug-in assembly, shows a window with their menu
// items, a tree of the database and a status bar, and serves the plug-ins as their IHostBI.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using DalleRex.CommonData;
using DalleRex.DataBaseLibrary;
using DalleRex.PlugIn;

namespace Host
{
	public class HostForm : Form, IHostBI
	{
		public readonly DataBase DataBase;
		public readonly ArrayList FileFormats = new ArrayList();
		public readonly List<IPlugBI> PlugIns = new List<IPlugBI>();
		private Dictionary<string, Form> m_objOpenForms = new Dictionary<string, Form>();
		private TreeView m_tvwDatabase = new TreeView();
		private StatusBar m_objStatusBar = new StatusBar();
		private Random m_objRandom = new Random();

		[STAThread]
		public static void Main(string[] args)
		{
			string strDataBase = args.Length > 0 ? args[0] : "database";
			string strPlugIns = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Export.dll");
			Application.EnableVisualStyles();
			HostForm frmHost = new HostForm(strDataBase);
			frmHost.LoadPlugIns(strPlugIns);
			foreach (IPlugBI objPlugIn in frmHost.PlugIns)
			{
				Console.WriteLine("{0}\t{1}\t{2}", objPlugIn.PlugID, objPlugIn.Name, objPlugIn.Version);
			}
			frmHost.DataBase.Build();
			Application.Run(frmHost);
		}

		public HostForm(string a_strDataBaseFolder)
		{
			DataBase = new DataBase(a_strDataBaseFolder);
			BuildSampleDatabase();
			FileFormats.Add(new TextFileFormat("CustomWINS", "Text files, per object", false, ObjectType.File, DataBase));
			FileFormats.Add(new TextFileFormat("CustomAll", "Text files, whole database", true, ObjectType.Project, DataBase));

			Text = "Data logging (stand-in host)";
			ClientSize = new System.Drawing.Size(420, 480);
			m_tvwDatabase.Dock = DockStyle.Fill;
			m_tvwDatabase.LabelEdit = true;
			m_tvwDatabase.HideSelection = false;
			m_tvwDatabase.ItemDrag += delegate(object sender, ItemDragEventArgs e) { DoDragDrop(((TreeNode)e.Item).Tag, DragDropEffects.Copy); };
			m_tvwDatabase.AfterLabelEdit += delegate(object sender, NodeLabelEditEventArgs e)
			{
				if (!string.IsNullOrEmpty(e.Label))
				{
					DataBase.Rename((PWObject)e.Node.Tag, e.Label);
				}
			};
			m_tvwDatabase.NodeMouseClick += delegate(object sender, TreeNodeMouseClickEventArgs e)
			{
				m_tvwDatabase.SelectedNode = e.Node;
				if (e.Button == MouseButtons.Right)
				{
					ContextMenuFor((PWObject)e.Node.Tag).Show(m_tvwDatabase, e.Location);
				}
			};
			AddNodes(m_tvwDatabase.Nodes, DataBase.RootPWObject);
			m_tvwDatabase.ExpandAll();
			m_objStatusBar.ShowPanels = true;
			Controls.Add(m_tvwDatabase);
			Controls.Add(m_objStatusBar);

			Menu = new MainMenu();
			MenuItem mnuDatabase = Menu.MenuItems.Add("Database");
			mnuDatabase.MenuItems.Add("Log a reading", delegate { LogReading(SelectedObject); });
			mnuDatabase.MenuItems.Add("Rename", delegate { if (m_tvwDatabase.SelectedNode != null) m_tvwDatabase.SelectedNode.BeginEdit(); });
			mnuDatabase.MenuItems.Add("Delete", delegate { Remove(SelectedObject); });
			mnuDatabase.MenuItems.Add("Exit", delegate { Close(); });
		}

		/// <summary>
		/// A Department with a LoggingStation, two Sites with DataObjects and an EventData, and a
		/// Project with two Files, each with readings.
		/// </summary>
		private void BuildSampleDatabase()
		{
			PWObject objDepartment = new PWObject("North", ObjectType.Department, DataBase.RootPWObject);
			PWObject objStation = new PWObject("Station A", ObjectType.LoggingStation, objDepartment);
			PWObject objSite1 = new PWObject("Site 1", ObjectType.Site, objStation);
			PWObject objSite2 = new PWObject("Site 2", ObjectType.Site, objDepartment);
			PWObject objProject = new PWObject("Project", ObjectType.Project, DataBase.RootPWObject);
			PWObject[] aobjData = {
				new PWObject("Flow", ObjectType.DataObject, objSite1),
				new PWObject("Level", ObjectType.DataObject, objSite1),
				new PWObject("Alarm 1", ObjectType.EventData, objSite1),
				new PWObject("Rain", ObjectType.DataObject, objSite2),
				new PWObject("File 1", ObjectType.File, objProject),
				new PWObject("File 2", ObjectType.File, objProject) };
			DateTime dtStart = new DateTime(2026, 12, 1);
			for (int i = 0; i < aobjData.Length; i++)
			{
				for (int j = 0; j < 4; j++)
				{
					DataBase.LogReading(aobjData[i], dtStart.AddMinutes(15 * j), 10 * i + j);
				}
			}
		}

		private void AddNodes(TreeNodeCollection a_objNodes, PWObject a_objPWObject)
		{
			foreach (PWObject objChild in a_objPWObject.Children)
			{
				TreeNode objNode = a_objNodes.Add(objChild.Name);
				objNode.Tag = objChild;
				AddNodes(objNode.Nodes, objChild);
			}
		}

		private PWObject SelectedObject
		{
			get { return m_tvwDatabase.SelectedNode != null ? (PWObject)m_tvwDatabase.SelectedNode.Tag : null; }
		}

		/// <summary>
		/// Logs a reading one interval after the last one of an object with readings.
		/// </summary>
		public void LogReading(PWObject a_objPWObject)
		{
			LoggingFunction objLoggingFunction = a_objPWObject != null ? DataBase.GetLoggedData(a_objPWObject) : null;
			if (objLoggingFunction != null)
			{
				DataBase.LogReading(a_objPWObject, objLoggingFunction.DataFinish.Add(objLoggingFunction.DataInterval), Math.Round(m_objRandom.NextDouble() * 100, 2));
			}
		}

		public void Remove(PWObject a_objPWObject)
		{
			if (a_objPWObject != null && a_objPWObject.Parent != null)
			{
				DataBase.Remove(a_objPWObject);
				m_tvwDatabase.SelectedNode.Remove();
			}
		}

		/// <summary>
		/// The plug-ins' context items that fit the object's type; each sends it to its plug-in.
		/// </summary>
		public ContextMenu ContextMenuFor(PWObject a_objPWObject)
		{
			ContextMenu mnuContext = new ContextMenu();
			foreach (IPlugBI objPlugIn in PlugIns)
			{
				PWContextMenuItem[] aobjItems = objPlugIn.ContextMenuItems("", a_objPWObject);
				foreach (PWContextMenuItem objItem in aobjItems ?? new PWContextMenuItem[0])
				{
					if ((objItem.ObjectTypes & a_objPWObject.DataObjectType) != 0)
					{
						PWContextMenuItem objSent = objItem;
						mnuContext.MenuItems.Add(objItem.Text, delegate
						{
							objSent.PlugIn.Exec(new PlugCmd(this, objSent.PlugIn.PlugID, "sentpwobject", a_objPWObject));
						});
					}
				}
			}
			return mnuContext;
		}

		/// <summary>
		/// Loads every IPlugBI class of the assembly, hands it this host, starts it and puts its
		/// menu items under the menus they name.
		/// </summary>
		public void LoadPlugIns(string a_strAssembly)
		{
			foreach (Type objType in Assembly.LoadFrom(a_strAssembly).GetTypes())
			{
				if (typeof(IPlugBI).IsAssignableFrom(objType) && !objType.IsAbstract)
				{
					IPlugBI objPlugIn = (IPlugBI)Activator.CreateInstance(objType);
					objPlugIn.Host = this;
					objPlugIn.Init();
					PlugIns.Add(objPlugIn);
					foreach (PWMenuItem objItem in objPlugIn.MenuItems ?? new PWMenuItem[0])
					{
						MenuItem mnuParent = null;
						foreach (MenuItem mnuTop in Menu.MenuItems)
						{
							mnuParent = mnuTop.Text == objItem.MenuName ? mnuTop : mnuParent;
						}
						(mnuParent ?? Menu.MenuItems.Add(objItem.MenuName)).MenuItems.Add(objItem);
					}
				}
			}
		}

		protected override void OnFormClosed(FormClosedEventArgs e)
		{
			foreach (IPlugBI objPlugIn in PlugIns)
			{
				objPlugIn.Term();
			}
			base.OnFormClosed(e);
		}

		#region IHostBI

		public AppInfo GetAppInfo()
		{
			AppInfo objAppInfo = new AppInfo();
			objAppInfo.Database = DataBase;
			return objAppInfo;
		}

		public IPlugInForm CreatePlugInForm(IPlugBI objPlugIn, int iPlugInFormID, object objData)
		{
			return CreatePlugInForm(objPlugIn, iPlugInFormID, objData, PlugInFormFlags.None);
		}

		/// <summary>
		/// The plug-in's open form of that id, else a new one, shown with its status bar panels.
		/// </summary>
		public IPlugInForm CreatePlugInForm(IPlugBI objPlugIn, int iPlugInFormID, object objData, PlugInFormFlags eFlags)
		{
			string strKey = objPlugIn.PlugID + "/" + iPlugInFormID;
			Form frmPlugIn;
			if (!m_objOpenForms.TryGetValue(strKey, out frmPlugIn))
			{
				frmPlugIn = (Form)objPlugIn.CreateForm(iPlugInFormID, objData);
				StatusBarPanel[] aobjPanels = ((IPlugInForm)frmPlugIn).StatusBarPanels ?? new PWStatusBarPanel[0];
				m_objStatusBar.Panels.AddRange(aobjPanels);
				m_objOpenForms[strKey] = frmPlugIn;
				frmPlugIn.FormClosed += delegate
				{
					m_objOpenForms.Remove(strKey);
					foreach (StatusBarPanel objPanel in aobjPanels)
					{
						m_objStatusBar.Panels.Remove(objPanel);
					}
				};
				frmPlugIn.Show();
			}
			frmPlugIn.Activate();
			return (IPlugInForm)frmPlugIn;
		}

		/// <summary>
		/// Answers "getimportexportplugins" with the host's file formats.
		/// </summary>
		public void ExecuteReturn(PlugCmd a_objPlugCommand, out ArrayList a_arlReturn)
		{
			a_arlReturn = new ArrayList();
			if (a_objPlugCommand.Cmd == "getimportexportplugins")
			{
				PlugCmd objAnswer = new PlugCmd(this, a_objPlugCommand.Target, a_objPlugCommand.Cmd, null);
				objAnswer.ArgOut = FileFormats;
				a_arlReturn.Add(objAnswer);
			}
		}

		public void ErrorMessage(string a_strMessage)
		{
			MessageBox.Show(a_strMessage, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
		}

		#endregion
	}
}
