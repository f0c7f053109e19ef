/*
 * Numbers the alerts the system can raise, from 1 to 12; None is zero, so an unset AlertId reads
 * as no alert.
 */
namespace SelneNiaCore.Alerting
{
    public enum AlertId
    {
        None = 0,
        PolicyStarted = 1,
        PolicyDelayedDueToResChk = 2,
        PolicyContinueAfterDelay = 3,
        PolicyCompleted = 4,
        PolicyTimeExpired = 5,
        PolicyTimeExpiredDueToResChk = 6,
        PolicyFailed = 7,
        PolicyDidNotRunInXDays = 8,
        PolicyCancelledDueToResChk = 9,
        PolicyEnabled = 10,
        PolicyDisabled = 11,
        AutoDiscoverFailed = 12
        
    }

}
