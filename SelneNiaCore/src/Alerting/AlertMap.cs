using System;
using System.Collections.Generic;
using SelneNiaCore;

namespace SelneNiaCore.Alerting
{
   /******************************************************************/
   /// <summary>
   /// Alert Map class - Instantiated in Alert object and contains
   /// _mapID dictionary to map Alert Ids to Alert Names
   /// </summary>
   /******************************************************************/
   public class AlertMap
   {
      /******************************************************************/
      /// <summary>
      /// AlertMap constructor
      /// </summary>
      /******************************************************************/
      private AlertMap( )
      {
         _mapId.Add( AlertId.PolicyStarted,
            new MapAlertToId_s( AlertId.PolicyStarted, AlertType.Info, AlertValueType.None, AlertScope.Policy, "Policy started", "" ) );
         _mapId.Add( AlertId.PolicyDelayedDueToResChk, 
            new MapAlertToId_s( AlertId.PolicyDelayedDueToResChk, AlertType.Caution, AlertValueType.None, AlertScope.Policy, "Policy delayed due to resource check", "" ) );
         _mapId.Add( AlertId.PolicyContinueAfterDelay, 
            new MapAlertToId_s( AlertId.PolicyContinueAfterDelay, AlertType.Caution, AlertValueType.None, AlertScope.Policy, "Policy continued after resource check delay", "" ) );
         _mapId.Add( AlertId.PolicyCompleted, 
            new MapAlertToId_s( AlertId.PolicyCompleted, AlertType.Info, AlertValueType.None, AlertScope.Policy, "Policy completed", "" ) );
         _mapId.Add( AlertId.PolicyTimeExpired, 
            new MapAlertToId_s( AlertId.PolicyTimeExpired, AlertType.Caution, AlertValueType.None, AlertScope.Policy, "Policy time expired", "" ) );
         _mapId.Add( AlertId.PolicyTimeExpiredDueToResChk, 
            new MapAlertToId_s( AlertId.PolicyTimeExpiredDueToResChk, AlertType.Caution, AlertValueType.None, AlertScope.Policy, "Policy time expired due to resource check", "" ) );
         _mapId.Add( AlertId.PolicyFailed, 
            new MapAlertToId_s( AlertId.PolicyFailed, AlertType.Error, AlertValueType.None, AlertScope.Policy, "Policy failed", "" ) );
         _mapId.Add( AlertId.PolicyDidNotRunInXDays, 
            new MapAlertToId_s( AlertId.PolicyDidNotRunInXDays, AlertType.Caution, AlertValueType.Numeric, AlertScope.Policy, "Policy has not completed successfully in {0} days", "10" ) );
         _mapId.Add( AlertId.PolicyCancelledDueToResChk, 
            new MapAlertToId_s( AlertId.PolicyCancelledDueToResChk, AlertType.Error, AlertValueType.None, AlertScope.Policy, "Policy canceled due to resource check delaying the policy too long", "" ) );
         _mapId.Add( AlertId.PolicyEnabled,
            new MapAlertToId_s( AlertId.PolicyEnabled, AlertType.Info, AlertValueType.None, AlertScope.Policy, "Policy enabled", "" ) );
         _mapId.Add( AlertId.PolicyDisabled,
            new MapAlertToId_s( AlertId.PolicyDisabled, AlertType.Info, AlertValueType.None, AlertScope.Policy, "Policy disabled", "" ) );
         _mapId.Add( AlertId.AutoDiscoverFailed,
            new MapAlertToId_s( AlertId.AutoDiscoverFailed, AlertType.Error, AlertValueType.None, AlertScope.Overall, "Auto Discover Failed", "" ) );
      }

      /******************************************************************/
      /// <summary>
      /// Static variable/instance of AlertMap object
      /// </summary>
      /******************************************************************/
      private static AlertMap Map = new AlertMap( );

      private Dictionary<AlertId, MapAlertToId_s> _mapId =
         new Dictionary<AlertId, MapAlertToId_s>( );

      /******************************************************************/
      /// <summary>
      /// AlertMap function to return the number of alerts
      /// </summary>
      /******************************************************************/
      public static int GetAlertCount( )
      {
         return Map._mapId.Count;
      }

      /******************************************************************/
      /// <summary>
      /// AlertMap function to return a list of all alerts as
      /// an IEnumerable object of MapAlertToId_s structures
      /// </summary>
      /******************************************************************/
      public static IEnumerable<MapAlertToId_s> GetAllAlerts( )
      {
         return Map._mapId.Values;
      }

      /******************************************************************/
      /// <summary>
      /// AlertMap function to return a list policy alerts as
      /// an IEnumerable object of MapAlertToId_s structures
      /// </summary>
      /******************************************************************/
      public static IEnumerable<MapAlertToId_s> GetPolicyAlerts( )
      {
         List<MapAlertToId_s> list = new List<MapAlertToId_s>( Map._mapId.Count );
         foreach ( MapAlertToId_s alert in Map._mapId.Values )
            if ( AlertScope.Policy == alert.Scope )
               list.Add( alert );
         return list;
      }

      /******************************************************************/
      /// <summary>
      /// AlertMap function to return the alert name in a string given 
      /// the Alert ID
      /// </summary>
      /// <param name="id">an enum for the alert id</param>
      /******************************************************************/
      public static string GetName( AlertId id )
      {
         if ( Map._mapId.ContainsKey( id ) )
            return Map._mapId[ id ].Name;
         return "";
      }

      public static AlertType GetAlertType( AlertId id )
      {
         if ( Map._mapId.ContainsKey( id ) )
            return Map._mapId[ id ].Type;
         return AlertType.Info;
      }

      /******************************************************************/
      /// <summary>
      /// Returns true if the enum is valid, false if not.
      /// </summary>
      /// <param name="id">Id to check</param>
      /// <returns></returns>
      /******************************************************************/
      public static bool IsValid( AlertId id )
      {
         return Map._mapId.ContainsKey( id );
      }
   }
}
