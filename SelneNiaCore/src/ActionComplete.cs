namespace SelneNiaCore
{
    /// <summary>
    /// Defines delegates used for asynchronous calls.
    /// </summary>
    public delegate void ActionComplete(Action action, bool result);
}
