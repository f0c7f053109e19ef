/*
 * Base of the policy wizard's plain pages. Each page lays its controls out in code with the helpers
 * below; every control starts from the policy's value and writes its changes straight back into
 * the same policy object, as the summary and alerts pages do, then raises PageChanged so the
 * wizard updates its buttons.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Melretro.SQLsafe.Application.ManagementConsole.Wizards.WizardPages;
using SelneNia.Core.Util;
using SelneNiaCore;
using Action = System.Action;

namespace SelneNia.UI.Controls.PolicyWizard
{
    /// <summary>
    /// The helpers set each control's start value before attaching its handler, so building a page
    /// writes nothing into the policy.
    /// </summary>
    internal class PolicyWizardPage : WizardPageSQLsafe
    {
        /// <summary>
        /// The same Policy instance is passed to every page, so a change made on one page is seen
        /// by the others and by the wizard.
        /// </summary>
        protected readonly Policy _policy;

        protected PolicyWizardPage(Policy policy, string title, string subtitle)
        {
            _policy = policy;
            Title = title;
            Subtitle = subtitle;
            BackColor = Color.White;
        }

        /// <summary>
        /// Place sets position and width, adds the control to its parent and returns it typed as T,
        /// so callers can keep adjusting it, as with .Width = 100.
        /// </summary>
        protected static T Place<T>(Control parent, T control, int x, int y, int width) where T : Control
        {
            control.Location = new Point(x, y);
            control.Width = width;
            parent.Controls.Add(control);
            return control;
        }

        protected static Label AddLabel(Control parent, string text, int x, int y, int width)
        {
            return Place(parent, new Label { Text = text, TextAlign = ContentAlignment.MiddleLeft, Height = 21 }, x, y, width);
        }

        protected static GroupBox AddGroup(Control parent, string text, int x, int y, int width, int height)
        {
            return Place(parent, new GroupBox { Text = text, Height = height }, x, y, width);
        }

        protected CheckBox AddCheck(Control parent, string text, int x, int y, int width, bool value, Action<bool> changed)
        {
            CheckBox check = Place(parent, new CheckBox { Text = text, Checked = value }, x, y, width);
            // changed runs before OnPageChanged, so the wizard already sees the updated policy
            // when it refreshes its buttons.
            check.CheckedChanged += delegate { changed(check.Checked); OnPageChanged(); };
            return check;
        }

        protected RadioButton AddRadio(Control parent, string text, int x, int y, int width, bool value, Action selected)
        {
            RadioButton radio = Place(parent, new RadioButton { Text = text, Checked = value }, x, y, width);
            // CheckedChanged fires both on the radio losing its check and on the one gaining it.
            // Only the gaining one calls selected.
            radio.CheckedChanged += delegate { if (radio.Checked) { selected(); OnPageChanged(); } };
            return radio;
        }

        protected NumericUpDown AddNumber(Control parent, int x, int y, decimal value, decimal max, Action<decimal> changed)
        {
            // Maximum is assigned before Value, and Value is clamped to 0..max, because
            // NumericUpDown throws when Value is outside Minimum..Maximum. For example, -5 shows
            // 0, and 150 with max 100 shows 100.
            NumericUpDown number = Place(parent, new NumericUpDown { Maximum = max, Value = Math.Max(0, Math.Min(max, value)) }, x, y, 70);
            number.ValueChanged += delegate { changed(number.Value); OnPageChanged(); };
            // A typed number is pushed into Value here, clamped, which raises ValueChanged when it
            // differs.
            number.Validating += delegate { Windowing.TakeTypedNumber(number); };
            return number;
        }

        protected ComboBox AddCombo(Control parent, int x, int y, int width, object[] items, int selected, Action<int> changed)
        {
            ComboBox combo = Place(parent, new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList }, x, y, width);
            combo.Items.AddRange(items);
            // The selected index is clamped, so 7 with three items selects 2 and -1 selects 0.
            combo.SelectedIndex = Math.Max(0, Math.Min(items.Length - 1, selected));
            combo.SelectedIndexChanged += delegate { changed(combo.SelectedIndex); OnPageChanged(); };
            return combo;
        }

        /// <summary>A date/time picker in local time over a UTC policy value (MinValue shows now).</summary>
        protected DateTimePicker AddTime(Control parent, int x, int y, bool timeOnly, DateTime utc, Action<DateTime> changed)
        {
            // With timeOnly set, the picker shows HH:mm with a spin control at width 70; otherwise
            // it shows date and time at width 140.
            DateTimePicker picker = Place(parent, new DateTimePicker { Format = DateTimePickerFormat.Custom, CustomFormat = timeOnly ? "HH:mm" : "yyyy-MM-dd HH:mm", ShowUpDown = timeOnly }, x, y, timeOnly ? 70 : 140);
            // MinValue stands for no stored time. The picker then shows now, but the policy is not
            // written until the user changes the value.
            picker.Value = utc == DateTime.MinValue ? DateTime.Now : utc.ToLocalTime();
            // The picker edits local time, so the value is converted back to UTC before it is
            // handed to changed.
            picker.ValueChanged += delegate { changed(picker.Value.ToUniversalTime()); OnPageChanged(); };
            return picker;
        }
    }
}
