// Stand-in for the host program's sample grid control (namespace SamRange): a list of the
// database objects picked for a task, which takes objects dragged onto it from the host's tree.
// Only the members that the plug-ins in src/ call. The real control ships with the host.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using DalleRex.CommonData;
using DalleRex.PlugIn;

namespace SamRange
{
	public class SampleGridControlListCountChangeEventArgs : EventArgs
	{
		public readonly int Count;

		public SampleGridControlListCountChangeEventArgs(int a_intCount)
		{
			Count = a_intCount;
		}
	}

	public delegate void SampleGridControlListCountChangeEventHandler(object sender, SampleGridControlListCountChangeEventArgs e);

	public class SampleGridControl : UserControl
	{
		public IHostBI m_objHost = null;
		public string CaptionText = "";
		public bool DateColumns = true;
		public bool Repaint = true;
		public readonly ArrayList Items = new ArrayList();
		private ListView m_lvwItems = new ListView();

		public event SampleGridControlListCountChangeEventHandler ListCountChanged;

		public SampleGridControl()
		{
			m_lvwItems.Dock = DockStyle.Fill;
			m_lvwItems.View = View.Details;
			m_lvwItems.DragEnter += delegate(object sender, DragEventArgs e) { OnDragEnter(e); };
			m_lvwItems.DragDrop += delegate(object sender, DragEventArgs e) { OnDragDrop(e); };
			Controls.Add(m_lvwItems);
		}

		public override bool AllowDrop
		{
			get { return base.AllowDrop; }
			set { base.AllowDrop = m_lvwItems.AllowDrop = value; }
		}

		/// <summary>
		/// Adds the object unless it is listed already.
		/// </summary>
		public void AddItem(PWObject a_objPWObject)
		{
			if (!Items.Contains(a_objPWObject))
			{
				Items.Add(a_objPWObject);
				ListChanged();
			}
		}

		public void AddItem(PWObject a_objPWObject, bool a_blnWholeDatabase)
		{
			AddItem(a_objPWObject);
		}

		public void Clear()
		{
			Items.Clear();
			ListChanged();
		}

		/// <summary>
		/// Sorts the items by the start, then the end of their selected data.
		/// </summary>
		public void StartEndSort()
		{
			Items.Sort(Comparer<object>.Create((a, b) =>
			{
				int intOrder = ((PWObject)a).SelectedDataStart.CompareTo(((PWObject)b).SelectedDataStart);
				return intOrder != 0 ? intOrder : ((PWObject)a).SelectedDataEnd.CompareTo(((PWObject)b).SelectedDataEnd);
			}));
			Fill();
		}

		private void ListChanged()
		{
			Fill();
			if (ListCountChanged != null)
			{
				ListCountChanged(this, new SampleGridControlListCountChangeEventArgs(Items.Count));
			}
		}

		private void Fill()
		{
			if (Repaint)
			{
				m_lvwItems.Clear();
				m_lvwItems.Columns.Add("Name", 160);
				m_lvwItems.Columns.Add("Type", 90);
				if (DateColumns)
				{
					m_lvwItems.Columns.Add("Start", 90);
					m_lvwItems.Columns.Add("End", 90);
				}
				foreach (PWObject objPWObject in Items)
				{
					m_lvwItems.Items.Add(new ListViewItem(DateColumns
						? new string[] { objPWObject.Name, objPWObject.DataObjectType.ToString(), objPWObject.SelectedDataStart.ToString(), objPWObject.SelectedDataEnd.ToString() }
						: new string[] { objPWObject.Name, objPWObject.DataObjectType.ToString() }));
				}
			}
		}

		protected override void OnDragEnter(DragEventArgs e)
		{
			e.Effect = e.Data.GetDataPresent(typeof(PWObject)) ? DragDropEffects.Copy : DragDropEffects.None;
			base.OnDragEnter(e);
		}

		protected override void OnDragDrop(DragEventArgs e)
		{
			PWObject objPWObject = e.Data.GetData(typeof(PWObject)) as PWObject;
			if (objPWObject != null)
			{
				AddItem(objPWObject);
			}
			base.OnDragDrop(e);
		}
	}
}
