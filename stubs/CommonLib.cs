// Stand-in for the host program's common controls library (namespace DalleRex.CommonLib), with
// only the members that the plug-ins in src/ call. The real library ships with the host.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace DalleRex.CommonLib
{
	/// <summary>
	/// A message window that does not wait to be closed.
	/// </summary>
	public class ModelessMessageBox : Form
	{
		public static ModelessMessageBox Show(string a_strText, string a_strCaption, MessageBoxButtons a_eButtons, MessageBoxIcon a_eIcon)
		{
			ModelessMessageBox objMessageBox = new ModelessMessageBox();
			objMessageBox.Text = a_strCaption;
			objMessageBox.ClientSize = new Size(320, 110);
			Label lblText = new Label();
			lblText.Text = a_strText;
			lblText.SetBounds(12, 12, 296, 56);
			Button btnOk = new Button();
			btnOk.Text = "OK";
			btnOk.SetBounds(232, 76, 76, 26);
			btnOk.Click += delegate { objMessageBox.Close(); };
			objMessageBox.Controls.Add(lblText);
			objMessageBox.Controls.Add(btnOk);
			objMessageBox.Show();
			return objMessageBox;
		}
	}

	public class ProgressForm : Form
	{
		private ProgressBar m_prgBar = new ProgressBar();

		public ProgressForm()
		{
			m_prgBar.Dock = DockStyle.Fill;
			Controls.Add(m_prgBar);
		}

		public void Increment()
		{
			m_prgBar.Increment(1);
		}
	}

	/// <summary>
	/// Wraps a progress bar; Abort asks a running task to stop.
	/// </summary>
	public class PWProgressBar
	{
		public readonly ProgressBar ProgressBar;
		public bool Abort = false;

		public PWProgressBar(ProgressBar a_prgBar)
		{
			ProgressBar = a_prgBar;
		}
	}
}
