/*
 * The state of one resource check test row in ResourceCheckTestDlg.
 */
namespace SelneNia.UI.Utility
{
    public enum ResourceTestStep
    {
        Success,
        Failure,
        InProgress,
        Pending
    }
}
