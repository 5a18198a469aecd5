/*
 * Drives the automatic export's settings form the way a user would. It opens the form through the
 * menu or the context item, drops objects on its grid and clicks its buttons while Answering
 * closes the message boxes and collects their texts. Each test then checks the saved AutoExport
 * section of the database's Config.xml, the plug-in's state, its thread or its timer. Config files
 * are read back from disk, so the assertions see only what was actually saved.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using DalleRex.Export;
using SamRange;
using DalleRex.CommonData;
using Xunit;

namespace Export.Tests
{
	public class AutoExportSettingsTests : HostTest
	{
		private AutoExportForm OpenAuto()
		{
			ClickMenu(Resource("srAutoImportMenu"));
			return OpenForm<AutoExportForm>();
		}

		/// <summary>
		/// Loads the file anew on each call, so it reflects the latest save rather than any
		/// in-memory copy.
		/// </summary>
		private XmlElement SavedSection()
		{
			return ConfigElement(DataBaseFolder, "/Config/AutoExport");
		}

		/// <summary>
		/// False both when no thread was ever created and when one has ended.
		/// </summary>
		private bool ThreadRuns
		{
			get { Thread objThread = Get<Thread>(Auto, "threadAutoExport"); return objThread != null && objThread.IsAlive; }
		}

		[Fact]
		public void FormShowsTheSavedSettingsAndWarnsOfMissingItems()
		{
			Start(null, AutoExport("CustomWINS", true, Site1 + "<AutoExportObject type=\"DataObject\" description=\"Flow\" parentName=\"Site 1\" />"
				+ "<AutoExportObject type=\"DataObject\" description=\"Gone\" parentName=\"Site 1\" />"));
			AutoExportForm frmAuto = null;
			// The saved item Gone is not in the database. Opening the form must report it by name
			// and leave it off the grid, so only Site 1 and Flow are listed.
			Assert.Equal(new[] { "Gone\n" + Resource("srObjectNotFound") }, Answering(DialogResult.OK, () => frmAuto = OpenAuto()));
			Assert.Equal(Out, Get<TextBox>(frmAuto, "txtPath").Text);
			Assert.Equal("CustomWINS", Get<ComboBox>(frmAuto, "cmbNative").SelectedValue);
			// The saved encoding "utf-8" must come back as Encoding.UTF8.
			Assert.Equal(Encoding.UTF8, Get<ComboBox>(frmAuto, "cmbEncoding").SelectedItem);
			Assert.True(Get<CheckBox>(frmAuto, "chkEnabled").Checked);
			Assert.Equal(new[] { "Site 1", "Flow" }, Listed(frmAuto));
		}

		[Fact]
		public void ContextItemOnlyWithThePerObjectFormatAndDropsWithEither()
		{
			Start(null, AutoExport("CustomWINS", false, Site1));
			// The per-object format offers the context item on Flow but not on Project. Clicking
			// it opens the form with Flow placed ahead of the saved Site 1, and a drop appends
			// Rain.
			Assert.False(ClickContext("Project", Resource("srAutoExportContext")));
			Assert.True(ClickContext("Flow", Resource("srAutoExportContext")));
			Drop(OpenForm<AutoExportForm>(), "Rain");
			Assert.Equal(new[] { "Flow", "Site 1", "Rain" }, Listed(OpenForm<AutoExportForm>()));

			Close();
			Start(null, AutoExport("CustomAll", false, ""));
			// The whole-database format offers no context item, but a drop onto its empty list
			// still works.
			Assert.False(ClickContext("Flow", Resource("srAutoExportContext")));
			AutoExportForm frmAuto = OpenAuto();
			Drop(frmAuto, "Flow");
			Assert.Equal(new[] { "Flow" }, Listed(frmAuto));
		}

		[Fact]
		public void OkSavesTheGridsItemsAndStartsTheExport()
		{
			Start(null, AutoExport("CustomWINS", false, "<AutoExportObject type=\"Site\" description=\"Site 2\" />"));
			Assert.True(ClickContext("Site 1", Resource("srAutoExportContext")));
			AutoExportForm frmAuto = OpenForm<AutoExportForm>();
			// Empties the grid first, so the saved Site 2 must be replaced by Site 1 alone.
			Get<SampleGridControl>(frmAuto, "samRange").Clear();
			Drop(frmAuto, "Site 1");
			Get<CheckBox>(frmAuto, "chkEnabled").Checked = true;
			// OK must report that export is on, close the form, save enabled="True" and start the
			// thread.
			Assert.Equal(new[] { Resource("srAutoExportOn") }, Answering(DialogResult.OK, () => Click(frmAuto, "btnOk")));
			Assert.Null(OpenForm<AutoExportForm>());
			XmlElement xmlSaved = SavedSection();
			Assert.Equal("True", xmlSaved.GetAttribute("enabled"));
			Assert.Equal(new[] { "Site 1" }, xmlSaved.ChildNodes.Cast<XmlElement>().Select(e => e.GetAttribute("description")));
			Assert.True(ThreadRuns);
		}

		[Fact]
		public void OkWithTheWholeDatabaseFormatExportsEverythingOnYes()
		{
			Start(null, AutoExport("CustomAll", false, ""));
			AutoExportForm frmAuto = OpenAuto();
			Get<CheckBox>(frmAuto, "chkEnabled").Checked = true;
			// Answering Yes exports every object with data, one file named after each object.
			Assert.Equal(new[] { Resource("srOkToContinue") }, Answering(DialogResult.Yes, () => Click(frmAuto, "btnOk")));
			Assert.Equal(new[] { "Alarm 1", "File 1", "File 2", "Flow", "Level", "Rain" },
				Directory.GetFiles(Out).Select(Path.GetFileNameWithoutExtension).OrderBy(s => s));
		}

		[Fact]
		public void OkRefusesNoFolderAnUnexportableItemAndAnEmptyList()
		{
			Start(null, "<AutoExport path=\"\" format=\"CustomWINS\" encoding=\"utf-8\" enabled=\"False\" />");
			Assert.True(ClickContext("Site 1", Resource("srAutoExportContext")));
			AutoExportForm frmAuto = OpenForm<AutoExportForm>();
			// An empty path is refused with a message, and the form stays open.
			Assert.Equal(new[] { Resource("srNoPathSpecified") }, Answering(DialogResult.OK, () => Click(frmAuto, "btnOk")));
			Assert.True(frmAuto.Visible);

			Get<TextBox>(frmAuto, "txtPath").Text = Out;
			new PWObject("Empty", ObjectType.DataObject, Find("Site 1"));
			Drop(frmAuto, "Empty");
			// Empty has no readings, so OK is refused. The path in the saved section stays "",
			// which shows nothing was saved.
			Assert.Equal(new[] { Resource("srSerckError") }, Answering(DialogResult.OK, () => Click(frmAuto, "btnOk")));
			Assert.Equal("", SavedSection().GetAttribute("path"));
			frmAuto.Close();

			frmAuto = OpenAuto();
			Get<TextBox>(frmAuto, "txtPath").Text = Out;
			Get<CheckBox>(frmAuto, "chkEnabled").Checked = true;
			// The reopened form lists nothing because Empty was never saved. OK on an empty list
			// warns that export will be disabled, and Yes closes the form with Enabled off.
			Assert.Equal(new[] { Resource("srAutoExportDisabled") }, Answering(DialogResult.Yes, () => Click(frmAuto, "btnOk")));
			Assert.Null(OpenForm<AutoExportForm>());
			Assert.False(Auto.Enabled);
		}

		[Fact]
		public void CancelWithExportOffEmptiesTheListAndUncheckingEmptiesTheQueue()
		{
			// The timer is twelve hours ahead, so the logged reading stays queued until the check
			// box is cleared.
			Start(TimerAt(DateTime.Now.AddHours(12)), AutoExport("CustomWINS", true, Site1));
			Host.DataBase.LogReading(Find("Flow"), new DateTime(2026, 12, 2), 1);
			AutoExportForm frmAuto = OpenAuto();
			Get<CheckBox>(frmAuto, "chkEnabled").Checked = false;
			// Clearing the check box must empty the queue, so a Get that does not wait finds
			// nothing.
			Assert.Null(Get<ThreadMessageQueue<object>>(Auto, "queueExport").Get(false));
			// Cancel with export off asks before disabling. Yes must empty both the list and the
			// saved section.
			Assert.Equal(new[] { Resource("srAutoExportDisabled") }, Answering(DialogResult.Yes, () => Click(frmAuto, "btnCancel")));
			Assert.Empty(Auto.AutoExportObjects);
			Assert.Empty(SavedSection().ChildNodes);
			Assert.Equal("False", SavedSection().GetAttribute("enabled"));
		}

		[Fact]
		public void AdvancedSavesTheFormatsSettingsAndADailyTimeStartsTheTimer()
		{
			Start(null, AutoExport("CustomWINS", true, Site1));
			AutoExportForm frmAuto = OpenAuto();
			string strTime = DateTime.Now.AddHours(1).ToString("T");
			// The format's options dialog is filled through Answering's callback. Its time goes to
			// the application's Config.xml under Export/CustomWINS, and a timer is then expected
			// to exist.
			Answering(DialogResult.OK, () => Click(frmAuto, "btnAdvanced"), f => { ((CheckBox)f.Controls["chkTimer"]).Checked = true; f.Controls["txtTime"].Text = strTime; });
			Assert.Equal(strTime, ConfigElement(Valmebex.Utilities.ConfigFile.ApplicationFolder, "/Config/Export/CustomWINS").GetAttribute("TimeOfExport"));
			Assert.NotNull(Get<System.Threading.Timer>(Auto, "m_autoExportTimer"));
		}

		[Fact]
		public void BuildRestoresTheSettingsAndStartsTheThreadOrTheTimer()
		{
			Start(null, AutoExport("CustomWINS", true, Site1));
			Assert.Equal(Out, Auto.Path);
			Assert.Equal("CustomWINS", Auto.Format);
			Assert.Equal("Site 1", ((AutoExportObject)Auto.AutoExportObjects[0]).Name);
			Assert.True(ThreadRuns);
			Assert.Null(Get<System.Threading.Timer>(Auto, "m_autoExportTimer"));

			Close();
			// With no database config passed, the file from the first Start is kept. The daily
			// time must start a timer in place of the thread.
			Start(TimerAt(DateTime.Now.AddHours(12)));
			Assert.False(ThreadRuns);
			Assert.NotNull(Get<System.Threading.Timer>(Auto, "m_autoExportTimer"));
		}
	}
}
