// Stand-in for DevExpress.XtraBars: no registry here serves it. The bars are tool strips in the four
// dock controls, sub-items drop-down menus, the dock window a panel; only the members that R43-02
// calls. Properties that only set a look store their value and do nothing more. Changes made from
// worker threads are marshalled to the form's thread.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors.Repository;

namespace DevExpress.XtraBars
{
	public enum BarDockStyle { None, Left, Top, Right, Bottom, Standalone }
	[Flags] public enum BarCanDockStyle { Floating = 1, Left = 2, Top = 4, Right = 8, Bottom = 16, Standalone = 32, All = 63 }
	public enum BarItemVisibility { Always, Never }
	public enum BarButtonStyle { Default, Check }
	public enum BarStaticItemSize { None, Content, Spring }

	public class BarShortcut
	{
		public readonly Keys Key;
		public BarShortcut(Keys key)
		{
			Key = key;
		}
	}

	public class ItemClickEventArgs : EventArgs
	{
		public readonly BarItem Item;
		public ItemClickEventArgs(BarItem item)
		{
			Item = item;
		}
	}

	public delegate void ItemClickEventHandler(object sender, ItemClickEventArgs e);

	public class LinkPersistInfo
	{
		public readonly BarItem Item;
		public readonly bool BeginGroup;
		public LinkPersistInfo(BarItem item) : this(item, false) { }
		public LinkPersistInfo(BarItem item, bool beginGroup)
		{
			Item = item;
			BeginGroup = beginGroup;
		}
		public LinkPersistInfo(BarItem item, bool beginGroup, string caption, int imageIndex, int width, bool visible, bool recent) : this(item, beginGroup) { }
	}

	public class BarOptions
	{
		public bool AllowCustomize, AllowDelete, AllowQuickCustomization, DrawDragBorder, UseWholeRow, DisableClose, DisableCustomization;
	}

	/// <summary>Runs an action on the form's thread.</summary>
	static class Ui
	{
		public static void Run(Control form, MethodInvoker action)
		{
			if (form != null && form.IsHandleCreated && form.InvokeRequired)
			{
				form.BeginInvoke(action);
			}
			else
			{
				action();
			}
		}

		/// <summary>The strip items of a list of links, with separators for groups.</summary>
		public static void Fill(ToolStripItemCollection target, List<LinkPersistInfo> links, bool inMenu)
		{
			foreach (ToolStripItem old in new ArrayList(target))
			{
				old.Dispose();
			}
			target.Clear();
			foreach (LinkPersistInfo link in links)
			{
				ToolStripItem[] items = link.Item.Create(inMenu);
				if (link.BeginGroup && target.Count > 0 && items.Length > 0)
				{
					target.Add(new ToolStripSeparator());
				}
				target.AddRange(items);
			}
		}
	}

	public class BarItem : Component
	{
		internal BarManager Manager;
		internal readonly List<ToolStripItem> views = new List<ToolStripItem>();
		private string caption = "";
		private bool enabled = true;
		private BarItemVisibility visibility = BarItemVisibility.Always;
		public string Hint = "", Name = "";
		public int Id, CategoryIndex, ImageIndex = -1;
		public BarShortcut ItemShortcut;
		public event ItemClickEventHandler ItemClick;

		public string Caption
		{
			get { return caption; }
			set { caption = value; Update(); }
		}
		public bool Enabled
		{
			get { return enabled; }
			set { enabled = value; Update(); }
		}
		public BarItemVisibility Visibility
		{
			get { return visibility; }
			set { visibility = value; Update(); }
		}

		/// <summary>Raises ItemClick, as a click on any of the item's links or its shortcut does; a hidden item answers neither.</summary>
		public virtual void PerformClick()
		{
			if (ItemClick != null && visibility != BarItemVisibility.Never)
			{
				ItemClick(Manager, new ItemClickEventArgs(this));
			}
		}

		internal virtual ToolStripItem[] Create(bool inMenu)
		{
			ToolStripItem v = inMenu ? (ToolStripItem)new ToolStripMenuItem() : new ToolStripButton();
			if (inMenu && ItemShortcut != null)
			{
				((ToolStripMenuItem)v).ShortcutKeys = ItemShortcut.Key;
			}
			if (!inMenu && ImageIndex >= 0)
			{
				v.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
			}
			v.Click += delegate { PerformClick(); };
			return new ToolStripItem[] {Show(v)};
		}

		internal ToolStripItem Show(ToolStripItem v)
		{
			v.ToolTipText = Hint;
			v.ImageIndex = ImageIndex;
			views.RemoveAll(x => x.IsDisposed);
			views.Add(v);
			Look(v);
			return v;
		}

		protected void Update()
		{
			Ui.Run(Manager == null ? null : Manager.Form, delegate
			{
				views.RemoveAll(x => x.IsDisposed);
				foreach (ToolStripItem v in views)
				{
					Look(v);
				}
			});
		}

		protected virtual void Look(ToolStripItem v)
		{
			v.Text = caption;
			v.Enabled = enabled;
			v.Visible = visibility != BarItemVisibility.Never;
		}
	}

	public class BarButtonItem : BarItem
	{
		private bool down;
		public BarButtonStyle ButtonStyle;
		public bool Down
		{
			get { return down; }
			set { down = value; Update(); }
		}

		public override void PerformClick()
		{
			if (ButtonStyle == BarButtonStyle.Check && Visibility != BarItemVisibility.Never)
			{
				Down = !Down;
			}
			base.PerformClick();
		}

		protected override void Look(ToolStripItem v)
		{
			base.Look(v);
			if (v is ToolStripMenuItem)
			{
				((ToolStripMenuItem)v).Checked = down;
			}
			else if (v is ToolStripButton)
			{
				((ToolStripButton)v).Checked = down;
			}
		}
	}

	public class BarSubItem : BarItem
	{
		public readonly List<LinkPersistInfo> LinksPersistInfo = new List<LinkPersistInfo>();

		internal override ToolStripItem[] Create(bool inMenu)
		{
			ToolStripMenuItem v = new ToolStripMenuItem();
			v.DropDown.ImageList = Manager.Images;
			Ui.Fill(v.DropDownItems, LinksPersistInfo, true);
			v.DropDownOpening += delegate { Ui.Fill(v.DropDownItems, LinksPersistInfo, true); };
			return new ToolStripItem[] {Show(v)};
		}
	}

	/// <summary>Its strings, each an entry of the menu; a click sets ItemIndex and raises ItemClick.</summary>
	public class BarListItem : BarItem
	{
		public readonly List<string> Strings = new List<string>();
		public int ItemIndex = -1;

		internal override ToolStripItem[] Create(bool inMenu)
		{
			List<ToolStripItem> res = new List<ToolStripItem>();
			for (int i = 0; i < Strings.Count; i++)
			{
				int index = i;
				ToolStripMenuItem v = new ToolStripMenuItem((i + 1).ToString() + " " + Strings[i]);
				v.Click += delegate { ItemIndex = index; PerformClick(); };
				res.Add(v);
			}
			return res.ToArray();
		}
	}

	/// <summary>A checked entry for each bar of the manager but the one holding the menus.</summary>
	public class BarToolbarsListItem : BarItem
	{
		internal override ToolStripItem[] Create(bool inMenu)
		{
			List<ToolStripItem> res = new List<ToolStripItem>();
			foreach (Bar bar in Manager.Bars)
			{
				if (bar.LinksPersistInfo.Exists(l => l.Item is BarSubItem))
				{
					continue;
				}
				Bar b = bar;
				ToolStripMenuItem v = new ToolStripMenuItem(bar.Text);
				v.Checked = bar.Visible;
				v.Click += delegate { b.Visible = !b.Visible; };
				res.Add(v);
			}
			return res.ToArray();
		}
	}

	public class BarStaticItem : BarItem
	{
		public BarStaticItemSize AutoSize;
		public StringAlignment TextAlignment;
		public int Width;

		internal override ToolStripItem[] Create(bool inMenu)
		{
			return new ToolStripItem[] {Show(new ToolStripLabel())};
		}
	}

	/// <summary>An editor on a bar: the progress bar of its RepositoryItemProgressBar.</summary>
	public class BarEditItem : BarItem
	{
		private object value;
		public bool CanOpenEdit;
		public RepositoryItem Edit;
		public int Width;
		public object EditValue
		{
			get { return value; }
			set { this.value = value; Update(); }
		}

		/// <summary>
		/// This stub always builds a progress bar, and Look casts Edit to
		/// RepositoryItemProgressBar, so any other repository item throws there; DevExpress instead
		/// shows the editor that the repository item in Edit describes.
		/// </summary>
		internal override ToolStripItem[] Create(bool inMenu)
		{
			ToolStripProgressBar v = new ToolStripProgressBar();
			v.Width = Width;
			return new ToolStripItem[] {Show(v)};
		}

		/// <summary>
		/// Unlike base.Look, this ignores Caption, Enabled and Visibility, so in this stub an edit
		/// item set to BarItemVisibility.Never is still shown, while DevExpress hides it.
		/// </summary>
		protected override void Look(ToolStripItem v)
		{
			ToolStripProgressBar bar = (ToolStripProgressBar)v;
			bar.ToolTipText = Hint;
			bar.Maximum = Math.Max(1, ((RepositoryItemProgressBar)Edit).Maximum);
			bar.Value = Math.Min(bar.Maximum, Math.Max(0, value is int ? (int)value : 0));
		}
	}

	public class Bar : Component
	{
		internal BarManager Manager;
		internal ToolStrip strip;
		private bool visible = true;
		private BarDockStyle dockStyle = BarDockStyle.Top;
		public string BarName = "", Text = "";
		public int DockCol, DockRow;
		public BarCanDockStyle CanDockStyle = BarCanDockStyle.All;
		public Size FloatSize;
		public readonly List<LinkPersistInfo> LinksPersistInfo = new List<LinkPersistInfo>();
		public readonly BarOptions OptionsBar = new BarOptions();

		public bool Visible
		{
			get { return visible; }
			set { visible = value; Relayout(); }
		}
		public BarDockStyle DockStyle
		{
			get { return dockStyle; }
			set { dockStyle = value; Relayout(); }
		}

		void Relayout()
		{
			if (Manager != null)
			{
				Ui.Run(Manager.Form, Manager.Layout);
			}
		}
	}

	public class BarDockControl : Panel
	{
	}

	/// <summary>The bars of a form: builds them into the dock controls at EndInit.</summary>
	public class BarManager : Component, ISupportInitialize
	{
		/// <summary>
		/// Neither flag is read in this stub, so no customization window or toolbar popup ever
		/// opens, as DevExpress offers when they are true.
		/// </summary>
		public bool AllowCustomization, AllowShowToolbarsPopup;
		public int MaxItemId;
		public readonly List<Bar> Bars = new List<Bar>();
		public readonly ArrayList Categories = new ArrayList();
		public readonly List<BarDockControl> DockControls = new List<BarDockControl>();
		public readonly List<BarItem> Items = new List<BarItem>();
		public readonly List<RepositoryItem> RepositoryItems = new List<RepositoryItem>();
		internal readonly List<BarDockWindow> DockWindows = new List<BarDockWindow>();
		public Control Form;
		public ImageList Images;
		public DevExpress.Utils.ToolTipController ToolTipController;

		public void BeginInit() { }

		public void EndInit()
		{
			// In this stub the dock controls take Top, Bottom, Left and Right by their order in
			// DockControls, whatever side they were given, and a fifth or later one is left as it
			// is; in DevExpress each BarDockControl keeps its own side.
			DockStyle[] docks = {DockStyle.Top, DockStyle.Bottom, DockStyle.Left, DockStyle.Right};
			for (int i = 0; i < DockControls.Count && i < 4; i++)
			{
				DockControls[i].Dock = docks[i];
			}
			foreach (BarItem item in Items)
			{
				item.Manager = this;
			}
			foreach (Bar bar in Bars)
			{
				bar.Manager = this;
				bool menu = bar.LinksPersistInfo.Exists(l => l.Item is BarSubItem);
				bar.strip = menu ? new MenuStrip() : new ToolStrip();
				bar.strip.ImageList = Images;
				bar.strip.GripStyle = ToolStripGripStyle.Hidden;
				bar.strip.Text = bar.Text;
				Ui.Fill(bar.strip.Items, bar.LinksPersistInfo, false);
			}
			foreach (BarDockWindow w in DockWindows)
			{
				Form.Controls.Add(w);
				Form.Controls.SetChildIndex(w, 1);
			}
			Layout();
		}

		/// <summary>Puts each visible bar into the dock control of its DockStyle, by DockRow.</summary>
		internal void Layout()
		{
			foreach (BarDockControl dc in DockControls)
			{
				dc.SuspendLayout();
				dc.Controls.Clear();
			}
			List<Bar> bars = new List<Bar>(Bars);
			bars.Sort((a, b) => b.DockRow.CompareTo(a.DockRow));
			foreach (Bar bar in bars)
			{
				// A bar docked None or Standalone matches no dock control and is never shown in
				// this stub, which also ignores DockCol, FloatSize, CanDockStyle and OptionsBar;
				// DevExpress shows a bar docked None floating in a window of its own.
				int i = Array.IndexOf(new BarDockStyle[] {BarDockStyle.Top, BarDockStyle.Bottom, BarDockStyle.Left, BarDockStyle.Right}, bar.DockStyle);
				if (bar.strip == null || !bar.Visible || i < 0 || i >= DockControls.Count)
				{
					continue;
				}
				BarDockControl dc = DockControls[i];
				bar.strip.Dock = dc.Dock;
				bar.strip.LayoutStyle = i < 2 ? ToolStripLayoutStyle.HorizontalStackWithOverflow : ToolStripLayoutStyle.VerticalStackWithOverflow;
				dc.Controls.Add(bar.strip);
			}
			foreach (BarDockControl dc in DockControls)
			{
				int size = 0;
				foreach (Control c in dc.Controls)
				{
					size += dc.Dock == DockStyle.Top || dc.Dock == DockStyle.Bottom ? c.PreferredSize.Height : c.PreferredSize.Width;
				}
				if (dc.Dock == DockStyle.Top || dc.Dock == DockStyle.Bottom)
				{
					dc.Height = size;
				}
				else
				{
					dc.Width = size;
				}
				dc.ResumeLayout();
			}
		}
	}

	/// <summary>A panel docked in the form, with its caption above its controls; its inner edge drags to resize it.</summary>
	public class BarDockWindow : Panel, ISupportInitialize
	{
		private const int edge = 4;
		private bool dragging;
		private BarManager manager;
		private BarDockStyle dockStyle = BarDockStyle.Bottom;
		private Size dockedSize = new Size(200, 100);
		private bool dockVisible = true;
		private readonly Label caption = new Label();
		public int DockCol, DockRow, TabImageIndex;
		public Color DockedBorderColor;
		public Point FloatLocation;
		public string TabCaption = "";
		public event EventHandler DockWindowVisibleChanged;

		public BarDockWindow()
		{
			caption.Dock = System.Windows.Forms.DockStyle.Top;
			caption.Height = 18;
			caption.BackColor = SystemColors.ControlDark;
			caption.ForeColor = SystemColors.ControlLightLight;
			Controls.Add(caption);
			Dock = System.Windows.Forms.DockStyle.Bottom;
		}

		public string DockCaption
		{
			get { return caption.Text; }
			set { caption.Text = value; }
		}
		public BarManager Manager
		{
			get { return manager; }
			set { manager = value; manager.DockWindows.Add(this); }
		}
		public BarDockStyle DockStyle
		{
			get { return dockStyle; }
			set { dockStyle = value; Place(); }
		}
		public Size DockedSize
		{
			get { return dockedSize; }
			set { dockedSize = value; Place(); }
		}
		public bool DockWindowVisible
		{
			get { return dockVisible; }
			set
			{
				bool changed = dockVisible != value;
				dockVisible = value;
				Visible = value;
				if (changed && DockWindowVisibleChanged != null)
				{
					DockWindowVisibleChanged(this, EventArgs.Empty);
				}
			}
		}

		void Place()
		{
			switch (dockStyle)
			{
			case BarDockStyle.Top:
				Dock = System.Windows.Forms.DockStyle.Top;
				break;
			case BarDockStyle.Left:
				Dock = System.Windows.Forms.DockStyle.Left;
				break;
			case BarDockStyle.Right:
				Dock = System.Windows.Forms.DockStyle.Right;
				break;
			default:
				Dock = System.Windows.Forms.DockStyle.Bottom;
				break;
			}
			Padding = new Padding(Dock == System.Windows.Forms.DockStyle.Right ? edge : 0, Dock == System.Windows.Forms.DockStyle.Bottom ? edge : 0,
				Dock == System.Windows.Forms.DockStyle.Left ? edge : 0, Dock == System.Windows.Forms.DockStyle.Top ? edge : 0);
			if (Side)
			{
				Width = dockedSize.Width;
			}
			else
			{
				Height = dockedSize.Height;
			}
		}

		bool Side
		{
			get { return Dock == System.Windows.Forms.DockStyle.Left || Dock == System.Windows.Forms.DockStyle.Right; }
		}

		/// <summary>How far a point of the panel lies from its outer edge, toward the inner one.</summary>
		int Depth(Point p)
		{
			switch (Dock)
			{
			case System.Windows.Forms.DockStyle.Top:
				return p.Y;
			case System.Windows.Forms.DockStyle.Left:
				return p.X;
			case System.Windows.Forms.DockStyle.Right:
				return Width - p.X;
			default:
				return Height - p.Y;
			}
		}

		bool AtEdge(Point p)
		{
			return Depth(p) > (Side ? Width : Height) - edge;
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			dragging = e.Button == MouseButtons.Left && AtEdge(e.Location);
			base.OnMouseDown(e);
		}

		/// <summary>While the inner edge is dragged, DockedSize follows it, as far as the form reaches.</summary>
		protected override void OnMouseMove(MouseEventArgs e)
		{
			Cursor = dragging || AtEdge(e.Location) ? (Side ? Cursors.VSplit : Cursors.HSplit) : Cursors.Default;
			if (dragging && Parent.ClientRectangle.Contains(e.X + Left, e.Y + Top))
			{
				int depth = Math.Max(caption.Height + edge, Depth(e.Location));
				DockedSize = Side ? new Size(depth, dockedSize.Height) : new Size(dockedSize.Width, depth);
			}
			base.OnMouseMove(e);
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			dragging = false;
			base.OnMouseUp(e);
		}

		public void BeginInit() { }
		public void EndInit()
		{
			caption.SendToBack();
		}
	}
}
