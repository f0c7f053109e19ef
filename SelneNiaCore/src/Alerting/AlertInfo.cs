/*
 * Defines alert categories and an interface that gives, for each AlertId, the alert's text,
 * recipients, policy and index details, and delivery switches.
 */
using System.Collections.Generic;

namespace SelneNiaCore.Alerting
{
    public enum AlertValueType
    {
        None,
        Numeric
    }

    public enum AlertType
    {
        Info,
        Caution,
        Error
    }

    public enum AlertScope
    {
        Overall,
        Policy
    }

    /// <summary>
    /// Every member takes only an AlertId, so the caller picks the alert and the implementation
    /// supplies all of its details.
    /// </summary>
    public interface IAlertInfo
    {
        string AlertText(AlertId id);
        string AlertPolicyValue(AlertId id);
        IEnumerable<string> AlertRecipientList(AlertId id);
        int AlertPolicyId(AlertId id);
        string AlertPolicyName(AlertId id);
        int AlertIndexId(AlertId id);
        int AlertIndexActionType(AlertId id);
        bool AlertSendEmail(AlertId id);
        bool AlertAddToEventLog(AlertId id);

    }
}
