namespace SelneNia.UI.Controls
{
    /// <summary>Check state of a node of SdtiTreeList.</summary>
    public enum CheckedState { Unchecked, Checked, Indeterminate }

    /// <summary>State-image index of a TriStateTree node (0 = no check box).</summary>
    public enum CheckBoxState { None = 0, Unchecked = 1, Checked = 2, Indeterminate = 3 }
}
