// Stand-in for DevExpress.Utils, DevExpress.XtraEditors and their Controls and Repository
// namespaces: no registry here serves them. Only the members that R43-02 calls, on Windows Forms;
// a property that only sets a look stores its value and does nothing more.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace DevExpress.Utils
{
	public enum HorzAlignment { Default, Near, Center, Far }
	public enum VertAlignment { Default, Top, Center, Bottom }
	public enum StyleOptions { StyleEnabled = 1 }

	public class ViewStyle
	{
		public ViewStyle(string name) { }
		/// <summary>
		/// This stub ignores every argument, so no font, colour, alignment or image reaches a
		/// control, unlike DevExpress, whose view style carries these settings to the controls that
		/// use it.
		/// </summary>
		public ViewStyle(string name, string parent, Font font, string bindName, StyleOptions options, bool b1, bool b2, bool b3,
			HorzAlignment horz, VertAlignment vert, Image image, Color back, Color fore) { }
	}

	/// <summary>Shows the hints of the controls that name it.</summary>
	public class ToolTipController : Component
	{
		internal readonly ToolTip tip = new ToolTip();
		public bool Rounded;
		public ViewStyle Style;
	}
}

namespace DevExpress.XtraEditors.Controls
{
	public enum BorderStyles { Default, Simple }
	public enum ProgressViewStyle { Broken, Solid }

	public class ImageListBoxItem
	{
		public object Value;
		public int ImageIndex;
		public ImageListBoxItem(object value, int imageIndex)
		{
			Value = value;
			ImageIndex = imageIndex;
		}
		public override string ToString()
		{
			return Value == null ? "" : Value.ToString();
		}
	}
}

namespace DevExpress.XtraEditors.Repository
{
	public class RepositoryItem : Component, ISupportInitialize
	{
		public string Name;
		public bool AllowFocused, ReadOnly;
		public DevExpress.XtraEditors.Controls.BorderStyles BorderStyle;
		public DevExpress.Utils.ViewStyle Style;
		public void BeginInit() { }
		public void EndInit() { }
	}

	public class RepositoryItemTextEdit : RepositoryItem
	{
		public bool AutoHeight;
	}

	public class RepositoryItemProgressBar : RepositoryItem
	{
		public int Maximum = 100;
		public int Step;
		public bool ShowTitle;
		public DevExpress.XtraEditors.Controls.ProgressViewStyle ProgressViewStyle;
	}
}

namespace DevExpress.XtraEditors
{
	using DevExpress.XtraEditors.Controls;

	public class StyleController : Component, ISupportInitialize
	{
		public void BeginInit() { }
		public void EndInit() { }
	}

	/// <summary>A list of texts, each with an image of the ImageList; Items may be changed from any thread.</summary>
	public class ImageListBoxControl : ListBox, ISupportInitialize
	{
		public class ItemCollection
		{
			private readonly ImageListBoxControl owner;
			internal ItemCollection(ImageListBoxControl owner)
			{
				this.owner = owner;
			}
			public int Count
			{
				get { return owner.BaseItems.Count; }
			}
			public ImageListBoxItem this[int index]
			{
				get { return (ImageListBoxItem)owner.BaseItems[index]; }
			}
			public void Insert(int index, ImageListBoxItem item)
			{
				if (owner.InvokeRequired)
				{
					owner.Invoke(new MethodInvoker(delegate { Insert(index, item); }));
					return;
				}
				owner.BaseItems.Insert(index, item);
			}
		}

		private readonly ItemCollection items;
		public ImageList ImageList;
		public DevExpress.Utils.HorzAlignment GlyphAlignment;
		public StyleController StyleController;
		public string ToolTip = "";
		public DevExpress.Utils.ToolTipController ToolTipController;

		public ImageListBoxControl()
		{
			items = new ItemCollection(this);
			DrawMode = DrawMode.OwnerDrawVariable;
		}

		internal ListBox.ObjectCollection BaseItems
		{
			get { return base.Items; }
		}

		public new ItemCollection Items
		{
			get { return items; }
		}

		public void BeginInit() { }

		/// <summary>
		/// In this stub the hint is only the ToolTip text set before EndInit, and a later change to
		/// ToolTip is never shown, unlike DevExpress, which reads the property each time the hint
		/// appears.
		/// </summary>
		public void EndInit()
		{
			if (ToolTipController != null)
			{
				ToolTipController.tip.SetToolTip(this, ToolTip);
			}
		}

		/// <summary>An item is as high as its lines.</summary>
		protected override void OnMeasureItem(MeasureItemEventArgs e)
		{
			e.ItemHeight = ItemHeight + (items[e.Index].ToString().Split('\n').Length - 1) * Font.Height;
		}

		protected override void OnDrawItem(DrawItemEventArgs e)
		{
			e.DrawBackground();
			if (e.Index < 0)
			{
				return;
			}
			ImageListBoxItem item = items[e.Index];
			int x = e.Bounds.Left + 2;
			if (ImageList != null && item.ImageIndex >= 0 && item.ImageIndex < ImageList.Images.Count)
			{
				ImageList.Draw(e.Graphics, x, e.Bounds.Top + (e.Bounds.Height - ImageList.ImageSize.Height) / 2, item.ImageIndex);
				x += ImageList.ImageSize.Width + 4;
			}
			TextRenderer.DrawText(e.Graphics, item.ToString(), e.Font, new Rectangle(x, e.Bounds.Top, e.Bounds.Right - x, e.Bounds.Height),
				e.ForeColor, TextFormatFlags.VerticalCenter | TextFormatFlags.Left | TextFormatFlags.EndEllipsis);
		}
	}
}
