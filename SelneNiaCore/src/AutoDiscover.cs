/*
 * Reconciles the repository's stored tree of databases, tables, indexes and partitions for one
 * registered server with what the live server reports now. AutoDiscoverServer loads the stored
 * tree into _idLocalLookup through GetSDTIFromLocal, then enumerates the live server into
 * _idTargetLookup through GetSDTIFromServer; both use dotted name paths as keys. It then deletes
 * stored objects the live server no longer has, gives each live object either its stored ids or
 * freshly generated ones, and batch-inserts the new objects. All of this state is static and
 * shared, so the whole run is held under one lock and emptied in finally.
 */
using System;
using System.Collections.Generic;
using BBS.TracerX;
using System.Data.SqlClient;
using SelneNiaCore.Utility;
using SelneNiaCore.DAL;

using SelneNiaCore.Alerting;

namespace SelneNiaCore
{
   public class AutoDiscover
   {
      private static readonly Logger logX = Logger.GetLogger( "SelneNiaCore.AutoDiscover" );

      /// <summary>
      /// Live-server objects keyed by path: server name, database name, table ScopedName, index
      /// name and partition SqlId, joined by "." as far as the level reached. The ordinal comparer
      /// makes the keys case-sensitive.
      /// </summary>
      private static readonly Dictionary<string, LinkedSDTIRecord> _idTargetLookup = new Dictionary<string, LinkedSDTIRecord>( StringComparer.Ordinal );

      /// <summary>
      /// Objects already stored in the repository, keyed the same way. It is filled at the start of
      /// each run and cleared in finally.
      /// </summary>
      private static readonly Dictionary<string, LinkedSDTIRecord> _idLocalLookup = new Dictionary<string, LinkedSDTIRecord>( StringComparer.Ordinal );

      /// <summary>
      /// Per-run trees. GetSDTIFromServer reads localSDTI for its fallback, so localSDTI must be
      /// assigned first.
      /// </summary>
      private static ServerContainer localSDTI;
      
      private static ServerContainer targetSDTI;

      private static readonly object _lockAutoDiscover = new object();

      public static void AutoDiscoverServer( int serverId )
      {
         // Runs are serialized because each run fills and clears the same static dictionaries and
         // trees; a concurrent run would see or wipe the other run's entries.
         lock ( _lockAutoDiscover )
         {
            // Stays empty until the server is found, so a failure alert for an unknown id carries
            // an empty server name.
            string serverName = String.Empty;

            try
            {
               Server server = null;

               server = SDTICache.GetServer( serverId );
               if ( server == null )
                  throw new Exception( String.Format( "Unable to retrieve SelneNiaRepository server object for id: {0}", serverId ) );
               serverName = server.Name;
               // serverId takes the cached server's Id, and that value is later stamped as
               // ServerId on every newly created record.
               serverId = server.Id;

               localSDTI = GetSDTIFromLocal( server );
               if ( localSDTI == null )
                  throw new Exception( String.Format( "Unable to create SelneNiaRepository object list for server: {0}", server.Name ) );

               targetSDTI = GetSDTIFromServer( server );
               if ( targetSDTI == null )
                  throw new Exception( String.Format( "Unable to contact target server: {0}", server.Name ) );

               // When the live server's version or engine edition differs from the stored values,
               // the stored registration is updated from the live server before the objects are
               // compared.
               if ( targetSDTI.Server.ServerVersion != localSDTI.Server.ServerVersion ||
                    targetSDTI.Server.EngineEdition != localSDTI.Server.EngineEdition )
                  CentralDal.UpdateRegisteredServer( localSDTI.Server.Id, targetSDTI.Server, CoreGlobals.RepositoryConnectionString );

               //	Delete nonexistent items
               //	If a Database doesn't exist remove all the items from the Policy
               //	If a Table doesn't exist remove all the items from the Policy

               foreach ( DatabaseContainer dbc in localSDTI.Databases )
               {
                  // Delete pass: a stored database with no live counterpart has its policy links
                  // removed and is then deleted, and its tables are not examined separately.
                  string key = server.Name + "." + dbc.Database.Name;
                  LinkedSDTIRecord sdti;
                  if ( !_idTargetLookup.TryGetValue( key, out sdti ) )
                  {
                     PolicyToSDTIDal.DeletePolicyToSDTIByDatabaseID( dbc.Database.Id, CoreGlobals.RepositoryConnectionString );
                     CentralDal.DeleteDatabase( dbc.Database, CoreGlobals.RepositoryConnectionString );
                  }
                  else
                  {
                     foreach ( TableContainer tbc in dbc.Tables )
                     {
                          // A stored table missing on the live server has its policy links removed
                          // before the table row is deleted, and its indexes are not visited.
                          key = server.Name + "." + dbc.Database.Name + "." + tbc.Table.ScopedName;
                        if ( !_idTargetLookup.TryGetValue( key, out sdti ) )
                        {
                           PolicyToSDTIDal.DeletePolicyToSDTIByTableID( tbc.Table.Id, CoreGlobals.RepositoryConnectionString );
                           CentralDal.DeleteTable( tbc.Table, CoreGlobals.RepositoryConnectionString );
                        }
                        else
                        {
                           foreach ( IndexContainer idxc in tbc.Indexes )
                           {
                              // A missing index is deleted here. The partition loop below still
                              // runs for it, and its partitions cannot be found live because their
                              // keys include the index name.
                              key = server.Name + "." + dbc.Database.Name + "." + tbc.Table.ScopedName + "." + idxc.Index.Name;
                              if ( !_idTargetLookup.TryGetValue( key, out sdti ) )
                              {
                                 PolicyToSDTIDal.DeletePolicyToSDTIByIndexID( idxc.Index.Id, CoreGlobals.RepositoryConnectionString );
                                 CentralDal.DeleteIndex( idxc.Index, CoreGlobals.RepositoryConnectionString );
                              }

                              foreach ( Partition p in idxc.Partitions )
                              {
                                    // At the partition level, only the partition row is deleted;
                                    // no policy-link deletion is made.
                                    key = server.Name + "." + dbc.Database.Name + "." + tbc.Table.ScopedName + "." + idxc.Index.Name + "." + p.SqlId;
                                 if ( !_idTargetLookup.TryGetValue( key, out sdti ) )
                                    CentralDal.DeletePartition( p, CoreGlobals.RepositoryConnectionString );
                              }
                           }
                        }
                     }
                  }
               }

               // list gathers every live object that has no stored counterpart. recCount counts
               // only the new indexes and partitions, the kinds that also get analysis-state rows.
               List<LinkedSDTIRecord> list = new List<LinkedSDTIRecord>( );
               uint recCount = 0;

               foreach ( DatabaseContainer dbc in targetSDTI.Databases )
               {
                  LinkedSDTIRecord sdti;
                  int id;
                  // An existing database takes its ids from the stored record. A new one gets a
                  // single generator id, used as both Id and DatabaseId.
                  string key = server.Name + "." + dbc.Database.Name;
                  if ( !_idLocalLookup.TryGetValue( key, out sdti ) )
                  {
                     // An id-generator failure aborts the run through the catch below before any
                     // insert is made, but deletions already made stay in place.
                     if ( !CoreGlobals.SdtiIdGenerator.GetNextId( out id ) )	//Get an id from Id Generator in the repository
                        throw new Exception("Unable to contact the repository to obtain database ids");
                     dbc.Database.Id = id;
                     dbc.Database.ServerId = serverId;
                     dbc.Database.DatabaseId = id;
                     list.Add( dbc.Database );
                  }
                  else
                  {
                     dbc.Database.Id = sdti.Id;
                     dbc.Database.ServerId = sdti.ServerId;
                     dbc.Database.DatabaseId = sdti.DatabaseId;
                  }

                  foreach ( TableContainer tbc in dbc.Tables )
                  {
                     key = server.Name + "." + dbc.Database.Name + "." + tbc.Table.ScopedName;
                     if ( !_idLocalLookup.TryGetValue( key, out sdti ) )
                     {
                        if ( !CoreGlobals.SdtiIdGenerator.GetNextId( out id ) )	//Get an id from Id Generator in the repository
                           throw new Exception("Unable to contact the repository to obtain database ids");
                        tbc.Table.Id = id;
                        tbc.Table.ServerId = serverId;
                        // Parent ids come from the enclosing container resolved just above. For
                        // example, a new database given 500 and a new table given 501 produce
                        // Table Id 501, DatabaseId 500 and TableId 501.
                        tbc.Table.DatabaseId = dbc.Database.DatabaseId;
                        tbc.Table.TableId = id;
                        list.Add( tbc.Table );
                     }
                     else
                     {
                        tbc.Table.Id = sdti.Id;
                        tbc.Table.ServerId = sdti.ServerId;
                        tbc.Table.DatabaseId = sdti.DatabaseId;
                        tbc.Table.TableId = sdti.TableId;
                     }

                     foreach ( IndexContainer idxc in tbc.Indexes )
                     {
                        key = server.Name + "." + dbc.Database.Name + "." + tbc.Table.ScopedName + "." + idxc.Index.Name;
                        if ( !_idLocalLookup.TryGetValue( key, out sdti ) )
                        {
                           if ( !CoreGlobals.SdtiIdGenerator.GetNextId( out id ) )	//Get an id from Id Generator in the repository
                              throw new Exception("Unable to contact the repository to obtain database ids");
                           idxc.Index.Id = id;
                           idxc.Index.ServerId = serverId;
                           idxc.Index.DatabaseId = tbc.Table.DatabaseId;
                           idxc.Index.TableId = tbc.Table.Id;
                           idxc.Index.IndexId = id;
                           list.Add( idxc.Index );
                           ++recCount;
                        }
                        else
                        {
                           idxc.Index.Id = sdti.Id;
                           idxc.Index.ServerId = sdti.ServerId;
                           idxc.Index.DatabaseId = sdti.DatabaseId;
                           idxc.Index.TableId = sdti.TableId;
                           idxc.Index.IndexId = sdti.IndexId;
                        }

                        foreach ( Partition p in idxc.Partitions )
                        {
                           key = server.Name + "." + dbc.Database.Name + "." + tbc.Table.ScopedName + "." + idxc.Index.Name + "." + p.SqlId;
                           // Only partitions without a stored counterpart are assigned ids here
                           // and queued for insertion.
                           if ( !_idLocalLookup.TryGetValue( key, out sdti ) )
                           {
                              if ( !CoreGlobals.SdtiIdGenerator.GetNextId( out id ) )	//Get an id from Id Generator in the repository
                                 throw new Exception("Unable to contact the repository to obtain a new partition ids");
                              p.Id = id;
                              p.ServerId = serverId;
                              p.DatabaseId = tbc.Table.DatabaseId;
                              p.TableId = tbc.Table.Id;
                              p.IndexId = idxc.Index.Id;
                              p.PartitionId = id;
                              list.Add( p );
                              ++recCount;
                           }
                        }
                     }
                  }
               }

               if ( list.Count > 0 )
               {
                  //To add all the new SDTI objects to SelneNiaRepository first construct an 
                  //array a new insert statements and array of new AnalysisState records
                  //then save the two data structures.

                  using ( SqlConnection conn = Sql.Conn.New( ) )
                  {
                      // sdtiRecords mirrors list one for one. asRecords is sized by recCount, and
                      // the loop fills it only for records that report IsIndex or IsPartition.
                      SDTIRecord[] sdtiRecords = new SDTIRecord[ list.Count ];
                      AnalysisStateRecord[] asRecords = new AnalysisStateRecord[ recCount ];
                     int ii = 0;
                     int jj = 0;
                     foreach ( LinkedSDTIRecord sdti in list )
                     {
                        sdtiRecords[ii++] = sdti;
                        if ( sdti.IsIndex( ) || sdti.IsPartition( ) )
                           asRecords[jj++] = sdti.ExtractAnalysisState( );
                     }

                     // One insert is built per new object, and these are submitted before the
                     // analysis-state inserts on the same connection. For example, one new table
                     // with two new indexes gives three SDTI inserts and two analysis-state
                     // inserts.
                     List<string> inserts = new List<string>( );
                     foreach ( LinkedSDTIRecord sdtiRec in list )
                        inserts.Add( SDTIDal.BuildInsertSDTIStatement( sdtiRec ) );
                     SqlBatch.SubmitAsBatches( inserts, conn );

                     // The statement list is reused for the analysis-state inserts.
                     inserts.Clear( );
                     foreach ( AnalysisStateRecord asRec in asRecords )
                        inserts.Add( AnalysisStateDal.BuildInsertAnalysisStateStatement( asRec ) );
                     SqlBatch.SubmitAsBatches( inserts, conn );
                  }
               }
            }
            catch ( Exception ex )
            {
               // Logs the error, raises an AutoDiscoverFailed alert naming the server and the
               // error, then rethrows so the caller still sees the failure.
               logX.Error( String.Format( "SelneNiaCore.AutoDiscover: {0}\n{1}\n{2}", ex.Message, ex.StackTrace, ex.Source ) );
               Alert.Generate( AlertId.AutoDiscoverFailed, String.Empty, "Server: " + serverName + "\n\nError: " + ex.Message, null );
               throw;
            }
            finally
            {
               // Clearing is required because the lookups are filled with Add, which throws on an
               // existing key; without it, the next run's first Add of the server name would fail.
               if ( localSDTI != null && localSDTI.Databases != null ) localSDTI.Databases.Clear( );
               if ( targetSDTI != null && targetSDTI.Databases != null ) targetSDTI.Databases.Clear( );

               if ( _idLocalLookup != null ) _idLocalLookup.Clear( );
               if ( _idTargetLookup != null ) _idTargetLookup.Clear( );
            }
         }
      }

      /// <summary>
      /// Assumes caller has locked _lockAutoDiscover.
      /// </summary>
      /// <param name="s"></param>
      /// <returns></returns>
      private static ServerContainer GetSDTIFromLocal( Server s )
      {
         // Builds a container tree from SDTICache level by level, registering each object under
         // its dotted path. An object whose path is already present is skipped, so the first
         // object with a given name wins.
         string key = s.Name;
         // This Add sits outside the try, so an existing server entry throws straight to
         // AutoDiscoverServer instead of returning null.
         _idLocalLookup.Add( key, s );	//Add the server level id
         ServerContainer serverContainer = new ServerContainer( s );
         try
         {
            List<Database> db = SDTICache.GetDatabases( s.Id );
            foreach ( Database d in db )
            {
               key = s.Name + "." + d.Name;
               if ( !_idLocalLookup.ContainsKey( key ) )
               {
                  _idLocalLookup.Add( key, d );	//Add the Database level id
                  serverContainer.Databases.Add( new DatabaseContainer( d ) );
               }
            }

            foreach ( DatabaseContainer dbc in serverContainer.Databases )
            {
               List<Table> tbls = SDTICache.GetTables( dbc.Database.Id );
               foreach ( Table t in tbls )
               {
                  key = s.Name + "." + dbc.Database.Name + "." + t.ScopedName;
                  if ( !_idLocalLookup.ContainsKey( key ) )
                  {
                     _idLocalLookup.Add( key, t );	//Add the Table level id
                     dbc.Tables.Add( new TableContainer( t ) );
                  }
               }

               foreach ( TableContainer tc in dbc.Tables )
               {
                  List<Index> idxs = SDTICache.GetIndexes( tc.Table.Id );
                  foreach ( Index i in idxs )
                  {
                     key = s.Name + "." + dbc.Database.Name + "." + tc.Table.ScopedName + "." + i.Name;
                     if ( !_idLocalLookup.ContainsKey( key ) )
                     {
                        _idLocalLookup.Add( key, i );	//Add the Index level id
                        tc.Indexes.Add( new IndexContainer( i ) );
                     }
                  }

                  foreach ( IndexContainer idxc in tc.Indexes )
                  {
                     List<Partition> prtns = SDTICache.GetPartitions( idxc.Index.Id );
                     foreach ( Partition p in prtns )
                     {
                        key = s.Name + "." + dbc.Database.Name + "." + tc.Table.ScopedName + "." + idxc.Index.Name + "." + p.SqlId;
                        if ( !_idLocalLookup.ContainsKey( key ) )
                        {
                           _idLocalLookup.Add( key, p );	//Add the Partition level id
                           idxc.Partitions.Add( p );
                        }
                     }
                  }
               }
            }
         }
         catch ( Exception ex )
         {
            // Any failure while reading the cache returns null, which the caller turns into its
            // own exception. Entries added so far stay in the lookup until the caller's finally
            // clears them.
            logX.Error( String.Format( "SelneNiaCore.AutoDiscover.GetSDTIFromLocal: {0}\n{1}\n{2}", ex.Message, ex.StackTrace, ex.Source ) );

            return null;
         }
         return serverContainer;
      }

      /// <summary>
      /// Assumes caller has locked _lockAutoDiscover.
      /// </summary>
      /// <param name="server"></param>
      /// <returns></returns>
      private static ServerContainer GetSDTIFromServer( Server server )
      {
         // A null result from SqlEnumerators.GetServer is reported as an unreachable server.
         Server sv = SqlEnumerators.GetServer( server.Name );
         if ( sv == null )
            return null;
         ServerContainer serverContainer = new ServerContainer( sv);
         string key = sv.Name;
         // Keys on this side start with the name reported by the live server and use plain Add, so
         // a duplicate path throws, is caught below, and makes the method return null.
         _idTargetLookup.Add( key, sv );	//Add the Server level id

         List<Database> databases;
         try
         {
            //	Determine the databases on a Server
            databases = SqlEnumerators.GetDatabases( sv );
            foreach ( Database database in databases )
            {
               serverContainer.Databases.Add( new DatabaseContainer( database ) );
            }
            List<TableContainer> tables;
            foreach ( DatabaseContainer dbc in serverContainer.Databases )
            {
               key = sv.Name + "." + dbc.Database.Name;
               _idTargetLookup.Add( key, dbc.Database );	//Add the Database level id

               //	Determine the tables in a Database
               if ( SqlEnumerators.GetTablesAndIndexesFast( dbc.Database, out tables ) )
               {
                  foreach ( TableContainer table in tables )
                     dbc.Tables.Add( table );
               }
               else
               {
                  //	Tables could not be read, so keep the ones already in the repository
                  foreach ( DatabaseContainer ldbc in localSDTI.Databases )
                     if ( ldbc.Database.Name == dbc.Database.Name )
                        foreach ( TableContainer table in ldbc.Tables )
                           dbc.Tables.Add( table );
               }

               // Tables are registered only after the table list is settled, so fallback tables
               // are keyed exactly like enumerated ones.
               foreach ( TableContainer tbc in dbc.Tables )
               {
                  key = sv.Name + "." + dbc.Database.Name + "." + tbc.Table.ScopedName;
                  _idTargetLookup.Add( key, tbc.Table );	//Add the Table level id
                  foreach ( IndexContainer idxc in tbc.Indexes )
                  {
                     key = sv.Name + "." + dbc.Database.Name + "." + tbc.Table.ScopedName + "." + idxc.Index.Name;
                     _idTargetLookup.Add( key, idxc.Index );	//Add the Index level id
                     foreach ( Partition p in idxc.Partitions )
                     {
                        key = sv.Name + "." + dbc.Database.Name + "." + tbc.Table.ScopedName + "." + idxc.Index.Name + "." + p.SqlId;
                        _idTargetLookup.Add( key, p );	//Add the Partition level id
                     }
                  }
               }
            }
         }
         catch ( Exception ex )
         {
            logX.Error( String.Format( "SelneNiaCore.AutoDiscover.GetSDTIFromServer: {0}\n{1}\n{2}", ex.Message, ex.StackTrace, ex.Source ) );

            return null;
         }
         return serverContainer;
      }
   }
}
