/*
 * A layout engine that places a container's children left to right in rows and starts a new row
 * when the next child would pass the container's width. Its only setting is a margin kept per
 * container, which serves both as the gap between children and as extra row height.
 */
namespace SelneNia.UI.Controls.LayoutEngine
{
	using System;
	using System.ComponentModel;
	using System.Windows.Forms;

    [ProvideProperty("Margin", typeof(Control))]
    public sealed class Flow : LayoutEngine
    {
        private class SimpleFlowLayoutProperties : ContainerProperties
        {
            private int margin;

            internal int Margin
            {
                get { return margin; }
                set { margin = value; }
            }
        }

        public Flow() { }
        public Flow(IContainer container) : base(container) { }

        #region Layout Container attributes
        [Category("Layout Container")]
        [DefaultValue(0)]
        public int GetMargin(Control control)
        {
            return ((SimpleFlowLayoutProperties)GetContainerProperties(control)).Margin;
        }

        /// <summary>
        /// Storing a new margin forces a layout, which repositions the children only if Enabled is
        /// also set on that container.
        /// </summary>
        public void SetMargin(Control control, int value)
        {
            ((SimpleFlowLayoutProperties)GetContainerProperties(control)).Margin = value;
            control.PerformLayout();
        }
        #endregion

        protected override void OnLayout(object sender, LayoutEventArgs e)
        {
            Control container =(Control) sender;
            SimpleFlowLayoutProperties containerProperties = (SimpleFlowLayoutProperties)GetContainerProperties(container);
            int left, top, rowHeight;

            left = container.Padding.Left;
            top = container.Padding.Top;
            rowHeight = 0;

            foreach (Control control in container.Controls)
            {
                // A new row starts only after the current one holds a child, so a child wider than
                // the container still gets a row of its own; no right padding is subtracted from
                // Width.
                if (left + control.Width > container.Width && rowHeight > 0)
                {
                    top += rowHeight;
                    left = container.Padding.Left;
                    rowHeight = 0;
                }

                // Example: with padding 5, margin 5 and children 285 by 63 in a 600-wide
                // container, the first child goes at left 5 and the second at 295, because 295+285
                // is not over 600. The third child starts a new row at top 5+68=73.
                rowHeight = Math.Max(control.Height + containerProperties.Margin, rowHeight);
                control.Left = left;
                control.Top = top;
                left += control.Width + containerProperties.Margin;
            }
        }

        protected override ContainerProperties CreateContainerProperties(Control control)
        {
            // GetMargin and OnLayout cast to SimpleFlowLayoutProperties, which holds because every
            // entry is created here.
            return new SimpleFlowLayoutProperties();
        }
    }
}
