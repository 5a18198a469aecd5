using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using DalleRex.CommonData;
using DalleRex.Export;
using DalleRex.PlugIn;
using Host;
using Valmebex.Utilities;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Export.Tests
{
	/// <summary>
	/// Each test runs the stand-in host on a database and an application config folder of its own.
	/// </summary>
	public class HostTest : IDisposable
	{
		protected readonly string Folder = Path.Combine(Path.GetTempPath(), "export-test-" + Guid.NewGuid().ToString("N"));
		protected HostForm Host;

		protected const string Site1 = "<AutoExportObject type=\"Site\" description=\"Site 1\" />";

		protected string DataBaseFolder { get { return Path.Combine(Folder, "database"); } }
		protected string Out { get { return Path.Combine(Folder, "out"); } }

		public HostTest()
		{
			ConfigFile.ApplicationFolder = Path.Combine(Folder, "app");
			Directory.CreateDirectory(ConfigFile.ApplicationFolder);
			Directory.CreateDirectory(DataBaseFolder);
		}

		/// <summary>
		/// Writes the given sections into the application's and the database's config files,
		/// then starts the host: window, plug-ins, database build.
		/// </summary>
		protected void Start(string a_strAppConfig = null, string a_strDataBaseConfig = null)
		{
			if (a_strAppConfig != null)
			{
				File.WriteAllText(Path.Combine(ConfigFile.ApplicationFolder, "Config.xml"), "<Config>" + a_strAppConfig + "</Config>");
			}
			if (a_strDataBaseConfig != null)
			{
				File.WriteAllText(Path.Combine(DataBaseFolder, "Config.xml"), "<Config>" + a_strDataBaseConfig + "</Config>");
			}
			Host = new HostForm(DataBaseFolder);
			Host.Show();
			Host.LoadPlugIns(typeof(ExportInterface).Assembly.Location);
			Host.DataBase.Build();
		}

		/// <summary>
		/// Closes the plug-ins' forms and the host, which ends the plug-ins.
		/// </summary>
		protected void Close()
		{
			Answering(DialogResult.Yes, delegate
			{
				foreach (Form frmOpen in Application.OpenForms.Cast<Form>().Where(f => f != Host).ToList())
				{
					frmOpen.Close();
				}
				Host.Close();
			});
		}

		/// <summary>
		/// The AutoExport section of the database's config, export folder Out.
		/// </summary>
		protected string AutoExport(string a_strFormat, bool a_blnEnabled, string a_strItems)
		{
			return string.Format("<AutoExport path=\"{0}\" format=\"{1}\" encoding=\"utf-8\" enabled=\"{2}\">{3}</AutoExport>", Out, a_strFormat, a_blnEnabled, a_strItems);
		}

		/// <summary>
		/// The application's Export section with the daily time of export at that time.
		/// </summary>
		protected static string TimerAt(DateTime a_dtTime)
		{
			return "<Export><CustomWINS UsesExportTimer=\"True\" TimeOfExport=\"" + a_dtTime.ToString("T") + "\" /></Export>";
		}

		protected PWObject Find(string a_strName)
		{
			return Host.DataBase.RootPWObject.RecurseObjects((o, d) => o.Name == a_strName ? o : null, null);
		}

		protected T PlugIn<T>()
		{
			return Host.PlugIns.OfType<T>().Single();
		}

		protected AutoExportInterface Auto
		{
			get { return PlugIn<AutoExportInterface>(); }
		}

		protected void ClickMenu(string a_strText)
		{
			Host.Menu.MenuItems.Cast<MenuItem>().SelectMany(m => m.MenuItems.Cast<MenuItem>()).Single(m => m.Text == a_strText).PerformClick();
		}

		/// <summary>
		/// Clicks the host's context item of that text on the object; false when it is not offered.
		/// </summary>
		protected bool ClickContext(string a_strObject, string a_strText)
		{
			MenuItem mnuItem = Host.ContextMenuFor(Find(a_strObject)).MenuItems.Cast<MenuItem>().SingleOrDefault(m => m.Text == a_strText);
			if (mnuItem != null)
			{
				mnuItem.PerformClick();
			}
			return mnuItem != null;
		}

		/// <summary>
		/// The names of the objects listed in the form's grid.
		/// </summary>
		protected static string[] Listed(Form a_frmForm)
		{
			return Get<SamRange.SampleGridControl>(a_frmForm, "samRange").Items.Cast<PWObject>().Select(o => o.Name).ToArray();
		}

		protected static T OpenForm<T>() where T : Form
		{
			return Application.OpenForms.OfType<T>().SingleOrDefault();
		}

		protected static T Get<T>(object a_objTarget, string a_strField)
		{
			return (T)a_objTarget.GetType().GetField(a_strField, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(a_objTarget);
		}

		/// <summary>
		/// What a drop from the host's tree onto a form's grid does.
		/// </summary>
		protected void Drop(Form a_frmTarget, string a_strObject)
		{
			Control objGrid = Get<Control>(a_frmTarget, "samRange");
			typeof(Control).GetMethod("OnDragDrop", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(objGrid,
				new object[] { new DragEventArgs(new DataObject(Find(a_strObject)), 0, 0, 0, DragDropEffects.Copy, DragDropEffects.Copy) });
		}

		/// <summary>
		/// Runs the action; each message box or format options dialog that opens meanwhile is given
		/// to a_objFill, then closed with a_eAnswer. Returns the message boxes' texts.
		/// </summary>
		protected static List<string> Answering(DialogResult a_eAnswer, Action a_objAction, Action<Form> a_objFill = null)
		{
			List<string> lstTexts = new List<string>();
			System.Windows.Forms.Timer objTimer = new System.Windows.Forms.Timer();
			objTimer.Interval = 50;
			objTimer.Tick += delegate
			{
				foreach (Form frmDialog in Application.OpenForms.Cast<Form>().Where(f => f.Modal && f.Visible && f.DialogResult == DialogResult.None).ToList())
				{
					if (frmDialog.GetType().Name == "MessageBoxForm")
					{
						lstTexts.Add(Get<string>(frmDialog, "msgbox_text"));
					}
					else if (a_objFill != null)
					{
						a_objFill(frmDialog);
					}
					frmDialog.DialogResult = a_eAnswer;
				}
			};
			objTimer.Start();
			try
			{
				a_objAction();
			}
			finally
			{
				objTimer.Dispose();
			}
			return lstTexts;
		}

		protected static void Click(Form a_frmForm, string a_strButton)
		{
			Get<Button>(a_frmForm, a_strButton).PerformClick();
		}

		protected static string Resource(string a_strName)
		{
			return new System.Resources.ResourceManager("Export.Language", typeof(ExportInterface).Assembly).GetString(a_strName);
		}

		/// <summary>
		/// Waits up to ten seconds for the condition.
		/// </summary>
		protected static bool WaitFor(Func<bool> a_objCondition)
		{
			for (int i = 0; i < 200 && !a_objCondition(); i++)
			{
				Application.DoEvents();
				Thread.Sleep(50);
			}
			return a_objCondition();
		}

		/// <summary>
		/// The element at the path in the config file of the folder.
		/// </summary>
		protected static XmlElement ConfigElement(string a_strFolder, string a_strPath)
		{
			XmlDocument xmlConfig = new XmlDocument();
			xmlConfig.Load(Path.Combine(a_strFolder, "Config.xml"));
			return (XmlElement)xmlConfig.SelectSingleNode(a_strPath);
		}

		protected string[] Lines(string a_strFile)
		{
			string strPath = Path.Combine(Out, a_strFile);
			return File.Exists(strPath) ? File.ReadAllLines(strPath) : new string[0];
		}

		public void Dispose()
		{
			if (Host != null)
			{
				Close();
			}
			try { Directory.Delete(Folder, true); } catch (IOException) { }
		}
	}
}
