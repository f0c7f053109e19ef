/*
 * Draws a vertical stack of text tabs and tracks which one the pointer is over and which is
 * selected. Each paint first lays out rectangles for the visible items, then draws the right
 * border, the separators, and each tab's highlight and text. Mouse handlers hit-test the
 * rectangles stored by the last paint. A click goes through SelectedIndex, which raises
 * SelectedIndexChanged before storing the index, so a handler can cancel the change.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.ObjectModel;
using System.Drawing.Drawing2D;

namespace Melretro.SQLsafe.Application.ManagementConsole
{
    public class SelectionTabControl : UserControl
    {
        #region Event Support

        /// <summary>
        /// An event for tracking a selected index change.
        /// </summary>
        public event EventHandler<SelectedIndexChangedEventArgs> SelectedIndexChanged;

        #endregion

        #region Members and Properties

        private class ItemList : Collection<SelectionItem>
        {
            private readonly SelectionTabControl _owner;

            public ItemList(SelectionTabControl owner)
            {
                _owner = owner;
            }

            protected override void ClearItems()
            {
                foreach (var item in this)
                    item.Changed -= item_Changed;

                base.ClearItems();
                _owner.Invalidate();
            }

            protected override void InsertItem(int index, SelectionItem item)
            {
                base.InsertItem(index, item);
                item.Changed += item_Changed;
                _owner.Invalidate();
            }

            protected override void RemoveItem(int index)
            {
                base[index].Changed -= item_Changed;
                base.RemoveItem(index);
                _owner.Invalidate();
            }

            protected override void SetItem(int index, SelectionItem item)
            {
                base[index].Changed -= item_Changed;
                base.SetItem(index, item);
                item.Changed += item_Changed;
                _owner.Invalidate();
            }

            private void item_Changed(object sender, EventArgs e)
            {
                _owner.Invalidate();

            }
        }

        /// <summary>
        /// Index into Items of the selected tab, or -1 for none; with -1, DrawBorder places its gap
        /// at the first tab instead.
        /// </summary>
        private int selectedIndex = -1;
        /// <summary>
        /// Gets or sets the selected item.
        /// </summary>
        /// <value>The selected index.</value>
        public int SelectedIndex
        {
            get
            {
                return selectedIndex;
            }
            set
            {
                // Assigning the current value raises no event; a cancelled change leaves both the
                // field and the display untouched.
                if (selectedIndex != value)
                {
                    if (!OnSelectedIndexChanged(value))
                        return;
                    selectedIndex = value;
                    Invalidate();
                }
            }
        }

        private int hoverIndex = -1;

        private readonly ItemList items;
        public IList<SelectionItem> Items
        {
            get
            {
                return items;
            }
        }

        /// <summary>
        /// The setter only invalidates; the rectangles are recomputed on the next paint.
        /// </summary>
        private int itemHeight = 25;
        /// <summary>
        /// Gets or sets the height of the item.
        /// </summary>
        /// <value>The height of the item.</value>
        public int ItemHeight
        {
            get
            {
                return itemHeight;
            }
            set
            {
                itemHeight = value;
                Invalidate();
            }
        }

        /// <summary>
        /// With the defaults, each visible tab starts 35 pixels below the previous one.
        /// </summary>
        private int itemSpacing = 10;
        /// <summary>
        /// Gets or sets the item spacing.
        /// </summary>
        /// <value>The item spacing.</value>
        public int ItemSpacing
        {
            get
            {
                return itemSpacing;
            }
            set
            {
                itemSpacing = value;
                Invalidate();
            }
        }

        private Color hoverColor = Color.DimGray;
        private Color selectedColor = Color.White;
        private Color borderColor = Color.Black;
        #endregion

        #region Component Designer generated code
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="SelectionTabControl"/> class.
        /// </summary>
        public SelectionTabControl()
        {
            items = new ItemList(this);
            InitializeComponent();
            // Double-buffered user painting avoids flicker on frequent repaints; ResizeRedraw is
            // needed because the layout depends on the client width and height.
            SetStyle(ControlStyles.UserPaint, true);
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
            SetStyle(ControlStyles.ResizeRedraw, true);
            SetStyle(ControlStyles.SupportsTransparentBackColor, true);

            Padding = new Padding(10, 15, 10, 0);
            Disposed += SelectionTabControl_Disposed;

        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            // The empty check also protects DrawBorder, which reads items[0] when nothing is
            // selected.
            if (!Visible || items.Count == 0)
                return;

            // DrawBorder must run first because it recomputes the rectangles that the later steps
            // read.
            DrawBorder(e.Graphics);
            DrawSeparators(e.Graphics);
            DrawItemNames(e.Graphics);
        }

        /// <summary>
        /// Only visible items are stacked, so hidden ones leave no hole: with Padding.Top 15,
        /// height 25 and spacing 10, the third visible tab gets Top 15 + 2 * 35 = 85.
        /// </summary>
        private void UpdateItemRectangles()
        {
            var visIndex = -1;
            for (int i = 0; i < items.Count; i++)
            {
                if (!items[i].Visible)
                    continue;
                visIndex++;
                items[i].Rectangle = new Rectangle(Padding.Left, visIndex * (itemHeight + itemSpacing) + Padding.Top, ClientRectangle.Width, itemHeight);
            }
        }

        /// <summary>
        /// Returns true when nobody listens, and false if any handler set Cancel. Handlers run
        /// before the field changes, so SelectedIndex still reports the old value inside them.
        /// </summary>
        private bool OnSelectedIndexChanged(int index)
        {
            if (SelectedIndexChanged != null)
            {
                var e = new SelectedIndexChangedEventArgs(index);
                SelectedIndexChanged(this, e);
                return !e.Cancel;
            }
            return true;
        }

        /// <summary>
        /// The right edge is drawn as two segments with a gap level with the selected tab, so the
        /// tab opens toward its right. With the defaults and tab 1 selected, the lines run from y 1
        /// to 50 and from y 75 to the bottom.
        /// </summary>
        private void DrawBorder(Graphics g)
        {
            UpdateItemRectangles();

            int startx, endx, starty, endy;
            startx = ClientRectangle.Width - 1;
            endx = startx;
            starty = 1; // top is one pixel down so it doesn't conflict with selected outline
            endy = selectedIndex >= 0 ? items[selectedIndex].Rectangle.Top : items[0].Rectangle.Top;
            g.DrawLine(SystemPens.ControlDark,
                startx, starty,
                endx, endy);
            starty = selectedIndex >= 0 ? items[selectedIndex].Rectangle.Bottom : items[0].Rectangle.Bottom;
            endy = ClientRectangle.Height - 1;
            g.DrawLine(SystemPens.ControlDark,
                startx, starty,
                endx, endy);
        }

        private void DrawSeparators(Graphics g)
        {
            // Each separator sits midway in the gap below a tab: with a spacing of 10 and a tab
            // bottom at 40, the line is drawn at y 45.
            var halfOfSpacing = itemSpacing / 2;
            // No line follows the last item, and the lines directly above and below the selected
            // tab are skipped.
            for (int i = 0; i < items.Count - 1; i++)
            {
                if (i == selectedIndex - 1 || i == selectedIndex || !items[i].Visible)
                    continue;

                g.DrawLine(Pens.LightGray,
                    Padding.Left,
                    items[i].Rectangle.Bottom + halfOfSpacing,
                    ClientRectangle.Width - Padding.Left,
                    items[i].Rectangle.Bottom + halfOfSpacing);
            }
        }

        private void DrawItemNames(Graphics g)
        {
            for (int i = 0; i < items.Count; i++)
            {
                if (!items[i].Visible)
                    continue;

                // highlight the tab of the selection
                if (i == selectedIndex)
                {
                    // The selected tab gets a white gradient fill and an outline of its top,
                    // bottom and left edges with 3-pixel rounded corners; the right side stays
                    // open to meet the border gap.
                    var r = items[i].Rectangle;
                    const int roundedness = 3;
                    int left = r.Left, right = r.Width;
                    int y = r.Top;
                    int x = r.Top;

                    using (var gradientBrush = new LinearGradientBrush(r, Color.FromArgb(128, Color.White), Color.White, LinearGradientMode.Horizontal))
                    {
                        g.FillRectangle(gradientBrush, r);
                    }

                    g.DrawLine(SystemPens.ControlDark, left + roundedness, y, right, x);

                    y = r.Bottom;
                    x = r.Bottom;

                    g.DrawLine(SystemPens.ControlDark, left + roundedness, y, right, x);

                    y = r.Top;
                    right = r.Left;

                    // The left edge is shortened by the corner size at both ends, and two quarter
                    // arcs join it to the top and bottom edges.
                    g.DrawLine(SystemPens.ControlDark, left, y + roundedness, right, x - roundedness);
                    g.DrawArc(SystemPens.ControlDark, left, y, roundedness + 1, roundedness + 1, -180, 90);
                    g.DrawArc(SystemPens.ControlDark, left, x - roundedness - 1, roundedness + 1, roundedness + 1, -270, 90);
                }

                // Hover is not drawn on the selected tab; the fill stops at ClientRectangle.Width
                // - 1, where the border line is.
                if (i == hoverIndex && i != selectedIndex)
                {
                    using (var brush = new SolidBrush(Color.FromArgb(128, Color.GhostWhite)))
                    {
                        var fillRect = items[i].Rectangle;
                        fillRect.Width = ClientRectangle.Width - fillRect.Left - 1;
                        g.FillRectangle(brush, fillRect);
                    }
                }

                // Created on the first paint, reused for every later paint, and freed by the
                // Disposed handler.
                if (disabledTextBrush == null)
                    disabledTextBrush = new SolidBrush(Color.FromArgb(128, Color.Blue));

                using (StringFormat fmt = new StringFormat())
                {
                    fmt.Alignment = StringAlignment.Near;
                    fmt.LineAlignment = StringAlignment.Center;

                    // Text is inset 5 pixels and centred vertically; the selected tab uses a bold
                    // copy of the font, disposed after each draw.
                    var r = items[i].Rectangle;
                    r.X += 5;
                    using (var font = new Font(Font, i == selectedIndex ? FontStyle.Bold : FontStyle.Regular))
                    {
                        Brush brush = items[i].Enabled
                                          ? (i == selectedIndex ? Brushes.DarkBlue : Brushes.DarkBlue)
                                          : disabledTextBrush;
                        g.DrawString(items[i].Text, font, brush, r, fmt);
                    }
                }
            }
        }

        /// <summary>
        /// The hit test uses only pointer Y and picks the first enabled item whose span includes
        /// it, counting both edges. Gaps and disabled tabs give -1. The control repaints only when
        /// the hovered index changes.
        /// </summary>
        private void SQLsafeSelectionStack_MouseMove(object sender, MouseEventArgs e)
        {
            var before = hoverIndex;
            hoverIndex = -1;
            for (int i = 0; i < items.Count; i++)
            {
                if (e.Y < items[i].Rectangle.Top || e.Y > items[i].Rectangle.Bottom || !items[i].Enabled)
                    continue;

                hoverIndex = i;
                break;
            }

            if (before != hoverIndex)
                Invalidate();

        }

        private void SQLsafeSelectionStack_MouseLeave(object sender, EventArgs e)
        {
            hoverIndex = -1;
            Invalidate();
        }

        /// <summary>
        /// Uses the same Y-only hit test; a release over a gap or a disabled tab changes nothing.
        /// </summary>
        private void SQLsafeSelectionStack_MouseUp(object sender, MouseEventArgs e)
        {
            for (int i = 0; i < items.Count; i++)
            {
                if (e.Y < items[i].Rectangle.Top || e.Y > items[i].Rectangle.Bottom || !items[i].Enabled)
                    continue;

                SelectedIndex = i;
                break;
            }
        }

        private void SelectionTabControl_Disposed(object sender, EventArgs e)
        {
            if (disabledTextBrush != null)
            {
                disabledTextBrush.Dispose();
                disabledTextBrush = null;
            }
        }

        /// <summary>
        /// Out-of-range indexes are ignored; otherwise the item's Marked flag is set and the
        /// control is repainted.
        /// </summary>
        public void MarkItem(int whichItem, bool mark)
        {
            if (whichItem < 0 || whichItem >= items.Count)
                return;

            items[whichItem].Marked = mark;

            Invalidate();
        }

        /// <summary>
        /// The disabled-text brush is freed separately, by the Disposed handler hooked in the
        /// constructor.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // SQLsafeSelectionStack
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "SQLsafeSelectionStack";
            this.Size = new System.Drawing.Size(250, 314);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.SQLsafeSelectionStack_MouseMove);
            this.MouseLeave += new System.EventHandler(this.SQLsafeSelectionStack_MouseLeave);
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.SQLsafeSelectionStack_MouseUp);
            this.ResumeLayout(false);

        }
        #endregion

        private Brush disabledTextBrush = null;
    }
}
