/*
 * Window helpers shared by the console's forms and controls: the control styles every form and control starts with,
 * freezing a window's layout and painting during a bulk update, a number box's typed number, and the mouse-hover
 * request of the tiles.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace SelneNia.Core.Util
{
    public static class Windowing
    {
        public const ControlStyles DefaultFormStyle = ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw;
        public const ControlStyles DefaultControlStyle = DefaultFormStyle | ControlStyles.UserPaint;

        /// <summary>Stops layout of the window until ThawWindow; nothing happens for a handle that is no control.</summary>
        public static void FreezeWindow(IntPtr handle)
        {
            Control c = Control.FromHandle(handle);
            if (c != null) c.SuspendLayout();
        }

        public static void ThawWindow(IntPtr handle)
        {
            Control c = Control.FromHandle(handle);
            if (c == null) return;
            c.ResumeLayout(true);
            c.Invalidate(true);
        }

        /// <summary>Makes the typed number the box's Value: Mono does not take a number typed right after one it
        /// parsed (a single keystroke) into Value.</summary>
        public static void TakeTypedNumber(NumericUpDown number)
        {
            decimal typed;
            if (decimal.TryParse(number.Text, out typed)) number.Value = Math.Max(number.Minimum, Math.Min(number.Maximum, typed));
        }
    }

    public static class MouseHover
    {
        public const int TME_HOVER = 0x00000001;

        [StructLayout(LayoutKind.Sequential)]
        public struct TRACKMOUSEEVENT
        {
            public int cbSize;
            public int dwFlags;
            public IntPtr hwndTrack;
            public int dwHoverTime;
        }

        [DllImport("user32.dll", EntryPoint = "TrackMouseEvent")]
        private static extern bool NativeTrackMouseEvent(ref TRACKMOUSEEVENT tme);

        /// <summary>Asks Windows for a hover message; where user32 is missing (Mono) it returns false and the
        /// toolkit's own MouseHover event is all there is.</summary>
        public static bool TrackMouseEvent(ref TRACKMOUSEEVENT tme)
        {
            try { return NativeTrackMouseEvent(ref tme); }
            catch (DllNotFoundException) { return false; }
            catch (EntryPointNotFoundException) { return false; }
        }
    }
}
