/*
 * Checks that the plug-ins' forms are built properly, that settings survive a save and reload, and
 * that the host loads both plug-ins. AssertLaidOut walks a form's controls recursively and checks
 * each one's bounds and text. The settings test writes through the live plug-in and reads back
 * through a second instance, which it sets up by hand in the host's order: Host, then Init.
 */
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using DalleRex.CommonData;
using DalleRex.Export;
using DalleRex.PlugIn;
using Xunit;

namespace Export.Tests
{
	public class BuildTests : HostTest
	{
		/// <summary>
		/// Each control must lie within its parent's client area and overlap no sibling. Labels,
		/// buttons and group boxes must have text. It does not descend into user controls such as
		/// the grid, whose inner list fills it.
		/// </summary>
		private static void AssertLaidOut(Control a_objParent)
		{
			Control[] aobjControls = a_objParent.Controls.Cast<Control>().ToArray();
			foreach (Control objControl in aobjControls)
			{
				Assert.True(a_objParent.ClientRectangle.Contains(objControl.Bounds), objControl.Name + " lies outside " + a_objParent.Name);
				Assert.DoesNotContain(aobjControls, o => o != objControl && o.Bounds.IntersectsWith(objControl.Bounds));
				if (objControl is Label || objControl is ButtonBase || objControl is GroupBox)
				{
					Assert.False(string.IsNullOrEmpty(objControl.Text), objControl.Name + " has no text");
				}
				if (!(objControl is UserControl))
				{
					AssertLaidOut(objControl);
				}
			}
		}

		[Fact]
		public void EachFormOpensWithItsControlsLaidOutAndTexts()
		{
			Start();
			ClickMenu(Resource("srExportData"));
			ClickMenu(Resource("srAutoImportMenu"));
			// LoadingObjectsForm is opened by no menu, so it is created and shown directly.
			Form[] afrmForms = { OpenForm<ExportDataForm>(), OpenForm<AutoExportForm>(), new LoadingObjectsForm() };
			afrmForms[2].Show();
			foreach (Form frmForm in afrmForms)
			{
				Assert.False(string.IsNullOrEmpty(frmForm.Text));
				Assert.True(frmForm.Controls.Count > 0);
				AssertLaidOut(frmForm);
			}
			Assert.Equal("Loading objects, please wait...", afrmForms[2].Controls[0].Text);
			Assert.Equal("Export", Get<Button>(afrmForms[0], "btnExport").Text);
			afrmForms[2].Close();
		}

		[Fact]
		public void SavedSettingsAreReadBackByANewInterface()
		{
			Start();
			AutoExportInterface objSaved = PlugIn<AutoExportInterface>();
			objSaved.Path = Out;
			objSaved.Format = "CustomAll";
			objSaved.TextEncoding = Encoding.Unicode;
			objSaved.Enabled = true;
			objSaved.AddItem(Find("North"));
			objSaved.AddItem(Find("Station A"));
			objSaved.AddItem(Find("Flow"));
			objSaved.SaveSettings();

			// A fresh instance reads only what SaveSettings wrote. Term stops it again before the
			// assertions.
			IPlugBI objPlugIn = new AutoExportInterface();
			objPlugIn.Host = Host;
			objPlugIn.Init();
			AutoExportInterface objRead = (AutoExportInterface)objPlugIn;
			objRead.LoadSettings();
			objPlugIn.Term();

			Assert.Equal(Out, objRead.Path);
			Assert.Equal("CustomAll", objRead.Format);
			Assert.Equal(Encoding.Unicode, objRead.TextEncoding);
			Assert.True(objRead.Enabled);
			// North has no parent, shown as "-". Each item keeps its type and its parent's name.
			Assert.Equal(new[] { "North Department -", "Station A LoggingStation North", "Flow DataObject Site 1" },
				objRead.AutoExportObjects.Cast<AutoExportObject>().Select(o => o.Name + " " + o.ObjectType + " " + (o.Parent != null ? o.Parent.Name : "-")));
			// The last item's parent, Site 1, must come back with its own type, Site.
			Assert.Equal(ObjectType.Site, objRead.AutoExportObjects.Cast<AutoExportObject>().Last().Parent.ObjectType);
		}
	}

	/// <summary>
	/// Loads the plug-in assembly and checks both plug-ins register, and that each menu item opens
	/// its form.
	/// </summary>
	public class StartTests : HostTest
	{
		[Fact]
		public void HostLoadsBothPlugInsAndTheirMenuItemsOpenTheirForms()
		{
			Start();
			Assert.Equal(new[] { "AutoExport", "Export" }, Host.PlugIns.Select(p => p.PlugID).OrderBy(s => s));
			ClickMenu(Resource("srExportData"));
			Assert.NotNull(OpenForm<ExportDataForm>());
			ClickMenu(Resource("srAutoImportMenu"));
			Assert.NotNull(OpenForm<AutoExportForm>());
		}
	}
}
