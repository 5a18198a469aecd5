/*
 * Checks that the automatic export follows the database while it changes. Readings logged after
 * start must reach the files in Out. Renames and removals must update the saved list and the
 * files, the daily timer must hold writing back, and closing must stop the worker. Each test gives
 * Start the app config (the timer) and the database's AutoExport section, then logs readings
 * through the database. It polls with WaitFor, because the files are written after the call that
 * logs returns. Close followed by Start acts as a restart on the same folders.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using DalleRex.CommonData;
using DalleRex.Export;
using Xunit;

namespace Export.Tests
{
	public class AutoExportFollowsDataBaseTests : HostTest
	{
		/// <summary>
		/// T.ToString("s") gives "2026-12-01T01:00:00", so a reading of 5 at T shows up in a file
		/// as "2026-12-01T01:00:00,5".
		/// </summary>
		private static readonly DateTime T = new DateTime(2026, 12, 1, 1, 0, 0);

		/// <summary>
		/// Find returns the first object of that name met while recursing from the root, so the
		/// names used here must be unique in the test database.
		/// </summary>
		private void Log(string a_strObject, DateTime a_dtTime, double a_dblValue)
		{
			Host.DataBase.LogReading(Find(a_strObject), a_dtTime, a_dblValue);
		}

		[Fact]
		public void ReadingsOfAllowedObjectsAreExportedOnceAlsoAfterARestart()
		{
			// Only Station A under North and Rain under Site 2 are listed. Snow is created after
			// the build under Site 2 and is not listed, so it must get no file. Flow is never
			// listed by name, yet it is expected to be exported.
			Start(null, AutoExport("CustomWINS", true, "<AutoExportObject type=\"LoggingStation\" description=\"Station A\" parentName=\"North\" />"
				+ "<AutoExportObject type=\"DataObject\" description=\"Rain\" parentName=\"Site 2\" />"));
			new PWObject("Snow", ObjectType.DataObject, Find("Site 2"));
			Log("Snow", T, 1);
			Log("Flow", T, 5);
			Log("Rain", T, 6);
			// Rain is the last reading logged, so its file appearing is the cue to check the
			// earlier ones.
			Assert.True(WaitFor(() => Lines("Rain.csv").Length == 1));
			Assert.Equal(new[] { "2026-12-01T01:00:00,5" }, Lines("Flow.csv"));
			Assert.False(File.Exists(Path.Combine(Out, "Snow.csv")));
			// The export is expected to record what it follows in a per-site setup file in the
			// database folder.
			Assert.Contains("description=\"Flow\"", File.ReadAllText(Path.Combine(DataBaseFolder, "Site 1.AutoExport.setup.xml")));

			Close();
			Start();
			// A second reading at T, which was exported before the restart, must not add a line.
			// Only the one at T+15 is expected, giving two lines with the old value 5 kept.
			Log("Flow", T, 7);
			Log("Flow", T.AddMinutes(15), 8);
			Assert.True(WaitFor(() => Lines("Flow.csv").Length == 2));
			Assert.Equal(new[] { "2026-12-01T01:00:00,5", "2026-12-01T01:15:00,8" }, Lines("Flow.csv"));
		}

		[Fact]
		public void EventDataIsExportedThroughItsLoggingFunction()
		{
			Start(null, AutoExport("CustomWINS", true, Site1));
			Log("Alarm 1", T, 9);
			// The first export of Alarm 1 is expected to write five lines, and the later reading
			// to add exactly one.
			Assert.True(WaitFor(() => Lines("Alarm 1.csv").Length == 5));
			Assert.Equal(EventDataBlockTypes.Default, Find("Alarm 1").CustomValues["EventDataType"]);
			Log("Alarm 1", T.AddMinutes(15), 10);
			Assert.True(WaitFor(() => Lines("Alarm 1.csv").Length == 6));
			Assert.Equal("2026-12-01T01:15:00,10", Lines("Alarm 1.csv").Last());
		}

		[Fact]
		public void WholeDatabaseFormatExportsNewReadingsOfDroppedObjects()
		{
			Start(null, AutoExport("CustomAll", true, ""));
			// Opens the form through the menu. Answering No to its question keeps a full export
			// from running, which is why Out must not exist yet.
			ClickMenu(Resource("srAutoImportMenu"));
			Drop(OpenForm<AutoExportForm>(), "Site 1");
			Answering(DialogResult.No, () => Click(OpenForm<AutoExportForm>(), "btnOk"));
			Assert.False(Directory.Exists(Out));
			Log("Flow", T, 5);
			Assert.True(WaitFor(() => Lines("Flow.csv").Length == 1));
			Assert.Equal("2026-12-01T01:00:00,5", Lines("Flow.csv")[0]);
		}

		[Fact]
		public void RenamesAreFollowed()
		{
			// Export is disabled here, yet the rename must still update the in-memory item and the
			// database's Config.xml.
			Start(null, AutoExport("CustomWINS", false, Site1));
			Host.DataBase.Rename(Find("Site 1"), "Site One");
			Assert.Equal("Site One", ((AutoExportObject)Auto.AutoExportObjects[0]).Name);
			Assert.Contains("description=\"Site One\"", File.ReadAllText(Path.Combine(DataBaseFolder, "Config.xml")));

			Close();
			Start(null, AutoExport("CustomAll", true, Site1));
			Log("Flow", T, 5);
			Assert.True(WaitFor(() => Lines("Flow.csv").Length == 1));
			Host.DataBase.Rename(Find("Flow"), "Flow 2");
			// After the rename, the new file is expected to hold five lines, more than the one
			// reading logged in this test.
			Assert.Equal(5, Lines("Flow 2.csv").Length);
		}

		[Fact]
		public void RemovalsAreFollowed()
		{
			Start(null, AutoExport("CustomWINS", false, Site1 + "<AutoExportObject type=\"DataObject\" description=\"Rain\" parentName=\"Site 2\" />"));
			Host.DataBase.Remove(Find("Rain"));
			Assert.Equal(new[] { "Site 1" }, Auto.AutoExportObjects.Cast<AutoExportObject>().Select(o => o.Name));
			Assert.DoesNotContain("Rain", File.ReadAllText(Path.Combine(DataBaseFolder, "Config.xml")));

			Close();
			Start(null, AutoExport("CustomAll", true, Site1));
			Log("Flow", T, 5);
			Assert.True(WaitFor(() => Lines("Flow.csv").Length == 1));
			Host.DataBase.Remove(Find("Flow"));
			Assert.False(File.Exists(Path.Combine(Out, "Flow.csv")));

			Close();
			// With format None, nothing is asserted. The removal and the reading after it only
			// must not throw.
			Start(null, AutoExport("None", true, Site1));
			Host.DataBase.Remove(Find("Level"));
			Log("Flow", T, 5);
		}

		[Fact]
		public void TimerWritesTheQueuedReadingsAtTheTimeOfExport()
		{
			// The timer is set three seconds ahead. After 500 ms the readings must still be queued
			// with no folder made, then be written once the time passes.
			Start(TimerAt(DateTime.Now.AddSeconds(3)), AutoExport("CustomWINS", true, Site1));
			Log("Flow", T, 5);
			Log("Level", T, 6);
			Thread.Sleep(500);
			Assert.False(Directory.Exists(Out));
			Assert.True(WaitFor(() => Lines("Level.csv").Length == 1));
			Assert.Equal(new[] { "2026-12-01T01:00:00,5" }, Lines("Flow.csv"));
		}

		[Fact]
		public void ReadingsQueuedForTheTimerKeepTheirActionAndOutliveARemoval()
		{
			// Level is removed while its reading still waits for the timer. The queue must carry
			// on and still write Flow.
			Start(TimerAt(DateTime.Now.AddSeconds(3)), AutoExport("CustomAll", true, Site1));
			Log("Level", T, 6);
			Log("Flow", T, 5);
			Host.DataBase.Remove(Find("Level"));
			Assert.True(WaitFor(() => Lines("Flow.csv").Length == 1));
		}

		[Fact]
		public void TermStopsTheThreadTheTimerAndTheHandlers()
		{
			Start(null, AutoExport("CustomWINS", true, Site1));
			Thread objThread = Get<Thread>(Auto, "threadAutoExport");
			AutoExportInterface objAuto = Auto;
			// An hour ahead, so a timer exists for Term to dispose.
			objAuto.SetNewTime(DateTime.Now.AddHours(1));
			// Holding the plug-in's monitor keeps Close running while the worker has already taken
			// the reading off the queue, which the empty queue count shows.
			lock (objAuto)
			{
				// the host closes while the worker holds a reading it has yet to export
				Log("Flow", T, 5);
				Assert.True(WaitFor(() => Get<Queue<object>>(Get<object>(objAuto, "queueExport"), "m_objQueue").Count == 0));
				Close();
			}
			// Once the lock is released, the worker thread must end within five seconds and both
			// database handlers must be detached.
			Assert.True(objThread.Join(5000));
			Assert.Null(Get<Delegate>(Host.DataBase, "OnExportDataPostPWObjectCreationEventHandler"));
			Assert.Null(Get<Delegate>(Host.DataBase, "OnRenamePWObjectEventHandler"));
			// Change on a disposed System.Threading.Timer throws ObjectDisposedException, so this
			// proves Term disposed the timer.
			Assert.Throws<ObjectDisposedException>(() => Get<System.Threading.Timer>(objAuto, "m_autoExportTimer").Change(0, 0));
		}
	}
}
