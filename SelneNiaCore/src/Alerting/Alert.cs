/*
 * Builds an alert record for an AlertId and tries to send an email and write an event-log entry
 * for it. The status text from each attempt is appended to the record's Details, and the record is
 * then inserted through AlertHistoryDal. The two delivery helpers report failure as a status
 * string instead of throwing, and Generate catches anything else, so a failing alert is only
 * logged. GetAlertList separately merges a policy's stored alert settings with default entries
 * built from AlertMap's policy-scoped alerts.
 */
using System;
using System.Collections;
using System.Text;
using BBS.TracerX;
using SelneNiaCore.DAL;
using SelneNiaCore.Utility;

namespace SelneNiaCore.Alerting
{
   /*********************************************************************/
   /// <summary>
   /// Alert utility class used to generate alerts and store them in 
   /// SelneNiaRepository
   /// </summary>
   /*********************************************************************/
   public class Alert
   {
      
      private static Logger logX = Logger.GetLogger( "SelneNiaCore.Alerting" );

      private Alert( )
      {
      }

      /// <summary>
      /// Returns the line later appended to the alert's Details. It is "No Email Sent" when info
      /// opts out for this alert id or when any step throws, and otherwise "Email Sent to "
      /// followed by whatever EmailHelper.SendEmail returns.
      /// </summary>
      private static string GenerateSendEmails( AlertHistoryRecord rec, IAlertInfo info )
      {
         StringBuilder sb = new StringBuilder( 1024 );

         if ( info != null && !info.AlertSendEmail( rec.ID ) )
            return "No Email Sent";

         sb.Append( "Email Sent to " );
         try
         {
            // The subject is the description, plus the policy name when it is set. For example,
            // description "Policy failed" with policy "Nightly" gives "SelneNia Alert: Policy
            // failed (Policy: Nightly)".
            string subject = "SelneNia Alert: " + rec.Description;
            string detailStr = String.Empty;
            if ( !String.IsNullOrEmpty( rec.PolicyName ) )
               subject += " (Policy: " + rec.PolicyName + ")";

            if ( !String.IsNullOrEmpty( rec.Details ) )
               detailStr = "\n\n" + rec.Details;
            // The body is info's alert text, then "Alert: " and the description, then the details
            // after a blank line, but only when the details are non-empty.
            sb.Append( EmailHelper.SendEmail( info.AlertRecipientList( rec.ID ), subject, info.AlertText( rec.ID ) + "\n\nAlert: " + rec.Description + detailStr, false ) );
         }
         catch ( Exception ex )
         {
            logX.Error( String.Format( "Generate Email Failed: {0}\n{1}\n{2}", ex.Message, ex.StackTrace, ex.Source ) );
            return "No Email Sent";
         }
         return sb.ToString( );
      }

      /// <summary>
      /// Maps the alert type to an event-log severity and writes one entry. Like the email helper,
      /// it reports an opt-out or a failure as a status string rather than throwing.
      /// </summary>
      private static string GenerateAddToEventLog( AlertHistoryRecord rec, IAlertInfo info )
      {
         if ( info != null && !info.AlertAddToEventLog( rec.ID ) )
            return "No Event Log Entry Added";

         try
         {
            // Error is the starting value, so every AlertType other than Caution and Info is
            // written with Error severity.
            EventLogger.Severity severity = EventLogger.Severity.Error;
            switch ( rec.AlertType )
            {
               case AlertType.Caution: severity = EventLogger.Severity.Warning; break;
               case AlertType.Info: severity = EventLogger.Severity.Informational; break;
            }
            EventLogger.Instance.Write( rec.Description + "(" + rec.Details + ") for " + info.AlertText( rec.ID ), severity );
         }
         catch ( Exception ex )
         {
            logX.Error( String.Format( "Write to Event Log Failed: {0}\n{1}\n{2}", ex.Message, ex.StackTrace, ex.Source ) );
            return "No Event Log Entry Added";
         }

         return "Event Log Entry Added";
      }

      /// <summary>
      /// Generate an Alert and perform associated tasks
      /// </summary>
      /// <param name="id"></param>
      /// <param name="alertValue"></param>
      /// <param name="details"></param>
      public static void Generate( AlertId id, string alertValue, string details, IAlertInfo info )
      {
         try
         {
            AlertHistoryRecord rec = new AlertHistoryRecord( id, alertValue, details, info );
            
            // Both delivery attempts run before the insert, so their status lines can be stored
            // with the history record.
            string emailDetails = GenerateSendEmails( rec, info );
            string eventLogDetails = GenerateAddToEventLog( rec, info );

            // Each status is joined to Details with a newline, or becomes Details when there were
            // none. For example, details "disk full" become "disk full\nNo Email Sent\nEvent Log
            // Entry Added".
            if(!String.IsNullOrEmpty( emailDetails ))
            {
               if ( !String.IsNullOrEmpty( rec.Details ) ) 
                  rec.Details += "\n" + emailDetails;
               else
                  rec.Details = emailDetails;
            }
            
            if(!String.IsNullOrEmpty( eventLogDetails ))
            {
               if(!String.IsNullOrEmpty( rec.Details ))
                  rec.Details += "\n" + eventLogDetails;
               else
                  rec.Details = eventLogDetails;
            }

            AlertHistoryDal.Insert( rec );
         }
         catch ( Exception ex )
         {
            // Failures are logged and swallowed, so Generate never throws to its caller.
            logX.Error( String.Format( "Generate Alert Failed: {0}\n{1}\n{2}", ex.Message, ex.StackTrace, ex.Source ) );
         }
      }

      /*******************************************************************/
      /// <summary>
      /// Retrieve a list of all policy alerts based on the alert
      /// map definition - if that policy has an alert generated it
      /// along with that alert configuration - if not a default alert
      /// configuration is generated and returned in the list.
      /// </summary>
      /// <param name="policy"></param>
      /// <returns></returns>
      /*******************************************************************/
      public static PolicyToAlertRecords GetAlertList( Policy policy )
      {
         // The result holds the policy's own valid alert records first, then a default record for
         // each policy-scoped AlertMap entry the policy does not already have.
         PolicyToAlertRecords list = new PolicyToAlertRecords( );
         int capacity = AlertMap.GetAlertCount( );
         Hashtable ht = new Hashtable( capacity );

         int policyId = 0;

         // Capacity is raised to the map's alert count, so adding up to that many entries needs no
         // regrowth.
         if ( capacity > list.Capacity )
            list.Capacity = capacity;

         // With a null policy, policyId stays 0 and every entry in the list is a default record
         // built for policy 0.
         if ( policy != null )
         {
            policyId = policy.idPolicy;
            if ( policy.Alerts != null )
               foreach ( PolicyToAlertRecord rec in policy.Alerts )
               {
                  // Records whose idAlert is not in AlertMap are dropped. The hashtable only acts
                  // as a set of ids already taken, and its Add throws if the policy lists the same
                  // id twice.
                  if ( AlertMap.IsValid( rec.idAlert ) )
                  {
                     ht.Add( rec.idAlert, null );
                     list.Add( new PolicyToAlertRecord( rec ) );
                  }
               }
         }

         // Defaults come only from Policy-scoped map entries, so Overall alerts such as
         // AutoDiscoverFailed are never added.
         foreach ( MapAlertToId_s alert in AlertMap.GetPolicyAlerts( ) )
         {
            if ( !ht.ContainsKey( alert.ID ) )
               list.Add( new PolicyToAlertRecord( policyId, alert ) );
         }

         return list;
      }
   }
}
