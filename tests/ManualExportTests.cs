/*
 * Tests the export-data form by driving it through the host: opening it from a context item or the
 * menu, dropping objects on it, exporting, and checking messages, written files and saved
 * configuration. Each test calls Start, optionally with an export configuration fragment built by
 * FormatPath, before opening the form. Some tests call Close and Start again to check that choices
 * made before an export are restored.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using DalleRex.CommonData;
using DalleRex.Export;
using DalleRex.PlugIn;
using Xunit;

namespace Export.Tests
{
	public class ManualExportTests : HostTest
	{
		/// <summary>
		/// Builds the export configuration fragment passed to Start, naming one format and its
		/// output folder.
		/// </summary>
		private string FormatPath(string a_strFormat, string a_strPath)
		{
			return "<Export><" + a_strFormat + " path=\"" + a_strPath + "\" /></Export>";
		}

		/// <summary>
		/// Clicks the export item on the named object's context menu, asserts the click succeeded,
		/// and returns the open form.
		/// </summary>
		private ExportDataForm OpenOn(string a_strObject)
		{
			Assert.True(ClickContext(a_strObject, Resource("srExportData")));
			return OpenForm<ExportDataForm>();
		}

		private static string[] Formats(Form a_frmForm)
		{
			// Reads the format IDs offered in the format combo box, in list order.
			return Get<ComboBox>(a_frmForm, "cmbNative").Items.Cast<IPlugInFileFormat>().Select(f => f.FormatID).ToArray();
		}

		private static void Export(Form a_frmForm, params string[] a_astrMessages)
		{
			// Compares the messages collected by Answering, with each dialog answered OK, against
			// the expected texts in order.
			Assert.Equal(a_astrMessages, Answering(DialogResult.OK, delegate
			{
				// Runs the private export click handler through reflection, with a null sender.
				typeof(ExportDataForm).GetMethod("btnExport_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(a_frmForm, new object[] { null, EventArgs.Empty });
			}));
		}

		[Fact]
		public void ContextItemAndDropAddToTheOneOpenForm()
		{
			Start();
			// The export item is not available on a site's context menu.
			Assert.False(ClickContext("Site 1", Resource("srExportData")));
			ExportDataForm frmExport = OpenOn("Project");
			Assert.Same(frmExport, OpenOn("File 1"));
			// Opening on an object already listed, and dropping an object already listed, add no
			// duplicate entries.
			OpenOn("File 1");
			Drop(frmExport, "Site 1");
			Drop(frmExport, "Project");
			Assert.Equal(new[] { "Project", "File 1", "Site 1" }, Listed(frmExport));
		}

		[Fact]
		public void FormatListFollowsTheListAndLastChoicesAreReselected()
		{
			Start(FormatPath("CustomAll", Out));
			ExportDataForm frmExport = OpenOn("File 1");
			// A file alone offers only CustomWINS. Adding the project also offers CustomAll.
			Assert.Equal(new[] { "CustomWINS" }, Formats(frmExport));
			Drop(frmExport, "Project");
			Assert.Equal(new[] { "CustomWINS", "CustomAll" }, Formats(frmExport));
			Get<ComboBox>(frmExport, "cmbNative").SelectedValue = "CustomAll";
			Get<ComboBox>(frmExport, "cmbEncoding").SelectedItem = Encoding.Unicode;
			Export(frmExport, "3 files exported");

			// Restarting checks that the format, path and encoding from the last export are
			// reselected.
			Close();
			Start();
			frmExport = OpenOn("Project");
			Assert.Equal("CustomAll", Get<ComboBox>(frmExport, "cmbNative").SelectedValue);
			Assert.Equal(Out, Get<TextBox>(frmExport, "txtPath").Text);
			Assert.Equal(Encoding.Unicode, Get<ComboBox>(frmExport, "cmbEncoding").SelectedItem);
		}

		[Fact]
		public void ExportWritesAFilePerFileAndTellsHowMany()
		{
			Start(FormatPath("CustomWINS", Out));
			ExportDataForm frmExport = OpenOn("Project");
			Get<ComboBox>(frmExport, "cmbEncoding").SelectedItem = Encoding.Unicode;
			Export(frmExport, "2 files exported");
			// The progress bar maximum equals the number of files exported.
			Assert.Equal(2, Get<ProgressBar>(frmExport, "prgBar").Maximum);
			Assert.Equal(new[] { "2026-12-01T00:00:00,40", "2026-12-01T00:15:00,41", "2026-12-01T00:30:00,42", "2026-12-01T00:45:00,43" }, Lines("File 1.csv"));
			// With Encoding.Unicode the file starts with the UTF-16 little-endian byte order mark.
			Assert.Equal(new byte[] { 0xFF, 0xFE }, File.ReadAllBytes(Path.Combine(Out, "File 2.csv")).Take(2));

			Close();
			Start();

			Export(OpenOn("File 1"), "1 file exported");
			OpenForm<ExportDataForm>().Close();
			// A file object with no data under the project exports nothing.
			new PWObject("Empty", ObjectType.File, Find("Project"));
			Export(OpenOn("Empty"), "No files were exported, files might have already been exported or file is not of type to export");
		}

		[Fact]
		public void AdvancedSavesTheFormatsSettingsOnOkOnly()
		{
			Start(FormatPath("CustomWINS", Out));
			ExportDataForm frmExport = OpenOn("File 1");
			Answering(DialogResult.OK, () => Click(frmExport, "btnAdvanced"), f => f.Controls["txtSeparator"].Text = ";");
			// Cancel discards the separator edit, so only the value entered with OK is saved.
			Answering(DialogResult.Cancel, () => Click(frmExport, "btnAdvanced"), f => f.Controls["txtSeparator"].Text = "|");
			Assert.Equal(";", ConfigElement(Valmebex.Utilities.ConfigFile.ApplicationFolder, "/Config/Export/CustomWINS").GetAttribute("separator"));
		}

		[Fact]
		public void EmptyListAndEmptyFolderAreReportedAndNothingIsWritten()
		{
			// An empty export path is used to test the empty-location error.
			Start("<Export path=\"\" />");
			ClickMenu(Resource("srExportData"));
			Assert.False(Get<Button>(OpenForm<ExportDataForm>(), "btnAdvanced").Enabled);
			Export(OpenForm<ExportDataForm>(), Resource("srNoRangesSelected"));
			Drop(OpenForm<ExportDataForm>(), "Site 1");
			Assert.False(Get<Button>(OpenForm<ExportDataForm>(), "btnAdvanced").Enabled);
			Export(OpenOn("Project"), Resource("srError") + ": " + Resource("srLocationsEmpty"));
			// A failed export leaves the output folder uncreated.
			Assert.False(Directory.Exists(Out));
		}
	}
}
