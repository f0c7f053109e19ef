/*
 * Keeps an in-memory, lazily loaded copy of the registered servers, databases, tables, indexes and
 * partitions, plus the enabled policies, all read from the central repository through CentralDal.
 * The first cached read calls VerifyCacheLoaded, which loads every record once under _cacheLock.
 * It files each record into an id map and attaches it to its parent's child list, so parents must
 * arrive before their children. When Enabled is false, most getters skip the maps and query
 * CentralDal directly, and some counts return -1 instead. Delete methods remove from the
 * repository first, then strip the object and its descendants from every map; Flush empties the
 * maps so the next read reloads.
 */
using System;
using System.Collections.Generic;
using SelneNiaCore.DAL;
using BBS.TracerX;

namespace SelneNiaCore
{
    /// <summary>
    /// A singleton class that maintains a central cache of all of registered 
    /// Servers, Databases, Tables, Indexes and Partitions that our applications might need
    /// to use.
    /// </summary>
    public static class SDTICache
    {
        private static Logger logX = Logger.GetLogger("SelneNiaCore.SDTICache");

        // all of these dictionaries map an object's id to the object.
        #region Full registry maps
        private static Dictionary<int, LinkedSDTIRecord> _idLookup = new Dictionary<int, LinkedSDTIRecord>();
        private static Dictionary<int, Server> _servers = new Dictionary<int, Server>();
        /// <summary>
        /// Memo of server names filled only by GetServerName, including empty strings for ids it
        /// could not resolve; the bulk load never fills it, and only Flush clears it.
        /// </summary>
        private static Dictionary<int, string> _serverNames = new Dictionary<int, string>();
        private static Dictionary<int, Database> _databases = new Dictionary<int, Database>();
        private static Dictionary<int, Table> _tables = new Dictionary<int, Table>();
        private static Dictionary<int, Index> _indexes = new Dictionary<int, Index>();
        private static Dictionary<int, Partition> _partitions = new Dictionary<int, Partition>();
        #endregion

        // these maps define the linkage between an object and its children:
        // ex. a server has many databases
        #region Linkage maps
        private static Dictionary<int, List<Database>> _serverIdToDatabases = new Dictionary<int, List<Database>>();
        /// <summary>
        /// Each child list is created when its parent is added, so a parent with no children has an
        /// empty list rather than a missing key; the count and list getters rely on this to return
        /// 0 or an empty list for childless parents.
        /// </summary>
        private static Dictionary<int, List<Table>> _databaseIdToTables = new Dictionary<int, List<Table>>();
        private static Dictionary<int, List<Index>> _tableIdToIndexes = new Dictionary<int, List<Index>>();
        private static Dictionary<int, List<Partition>> _indexIdToPartitions = new Dictionary<int, List<Partition>>();
        #endregion

        /// <summary>
        /// Replaced wholesale by FlushPolicies, never edited in place; Flush does not clear it.
        /// </summary>
        private static List<Policy> _enabledPolicies = new List<Policy>();

        /// <summary>
        /// Set to true only after a load finishes without error; Flush sets it back to false so the
        /// next cached read reloads everything.
        /// </summary>
        private static bool _cacheLoaded = false;
        /// <summary>
        /// While false, the getters go to the repository and ignore the maps, but the delete and
        /// update methods still edit the maps.
        /// </summary>
        private static bool _cacheEnabled = true;

        /// <summary>
        /// Guards the load, the deletes, the updates and Flush; several getters read the maps
        /// without taking it.
        /// </summary>
        private static object _cacheLock = new object();
        /// <summary>
        /// Changing this neither loads nor flushes the maps, so after setting it back to true the
        /// getters serve whatever was loaded before unless Flush is called first.
        /// </summary>
        public static bool Enabled
        {
            get
            {
                return _cacheEnabled;
            }
            set
            {
                _cacheEnabled = value;
            }
        }

        /// <summary>
        /// Loads the Cache with all of the Servers, Databases, Tables and Indexes that
        /// are registered with the SQL Defrag Central repository.  If the cache is already
        /// loaded, this function has no effect.
        /// </summary>
        private static void VerifyCacheLoaded()
        {
            // Testing the flag inside the lock makes concurrent first callers wait while one
            // thread loads; the rest then see _cacheLoaded set and return at once.
            lock( _cacheLock )
            {
                if( _cacheLoaded )
                {
                    // cache already loaded
                    return;
                }

                try
                {
                    using( var cn = Sql.Conn.New() )
                    {
                        // Records arrive in one list, and each typed Add method indexes its
                        // parent's child list, so the list must put a parent before its children
                        // or the indexer throws KeyNotFoundException and the whole load is rolled
                        // back.
                        List<LinkedSDTIRecord> all = CentralDal.GetAllSDTI(cn);

                        foreach( LinkedSDTIRecord rec in all )
                        {
                            // Dictionary.Add throws ArgumentException on a duplicate id, which
                            // aborts the load through the catch below.
                            _idLookup.Add(rec.Id, rec);
                            // Records of any level not matched here are still reachable through
                            // _idLookup but appear in no typed map.
                            switch( rec.ObjectType)
                            {
                                case Sql.Level.Server:
                                    AddServer((Server)rec);
                                    break;

                                case Sql.Level.Database:
                                    AddDatabase( (Database)rec );
                                    break;

                                case Sql.Level.Table:
                                    AddTable( (Table)rec );
                                    break;

                                case Sql.Level.Index:
                                    AddIndex( (Index)rec );
                                    break;

                                case Sql.Level.Partition:
                                    AddPartition( (Partition)rec );
                                    break;
                            }
                        }

                        // Policies are refreshed as part of every full load; the nested lock in
                        // FlushPolicies is taken again by the same thread, and Monitor locks are
                        // reentrant, so this does not deadlock.
                        FlushPolicies();
                    }
                }
                catch( Exception e )
                {
                    logX.Error("Error loading SDTI cache.", e);
                    // Flush discards the partly filled maps and leaves _cacheLoaded false, so
                    // after the rethrow the next cached read retries the load from empty.
                    Flush();
                    throw;
                }

                // all loaded, now we can release the caller's code from this function
                _cacheLoaded = true;
            }
        }

        /// <summary>
        /// The empty database list lets databases loaded later attach to this server.
        /// </summary>
        private static void AddServer(Server s)
        {
            _servers.Add(s.Id, s);
            _serverIdToDatabases.Add(s.Id, new List<Database>());
        }

        private static void AddDatabase(Database d)
        {
            _databases.Add(d.Id, d);
            _databaseIdToTables.Add(d.Id, new List<Table>());

            // The server must already have been added, otherwise this indexer throws
            // KeyNotFoundException.
            List<Database> dbs = _serverIdToDatabases[d.ServerId];
            dbs.Add(d);
        }

        private static void AddTable(Table t)
        {
            _tables.Add(t.Id, t);
            _tableIdToIndexes.Add(t.Id, new List<Index>());

            // The parent database must already be loaded, or the indexer throws.
            List<Table> tables = _databaseIdToTables[t.DatabaseId];
            tables.Add(t);
        }

        private static void AddIndex(Index i)
        {
            _indexes.Add(i.Id, i);
            _indexIdToPartitions.Add(i.Id, new List<Partition>());

            // The parent table must already be loaded, or the indexer throws.
            List<Index> indexes = _tableIdToIndexes[i.TableId];
            indexes.Add(i);
        }

        /// <summary>
        /// Partitions have no children, so no child list is made, and no _idLookup entry is added
        /// here; the load loop adds that.
        /// </summary>
        private static void AddPartition(Partition p)
        {
            _partitions.Add(p.Id, p);

            List<Partition> partitions = null;
            // A missing index list is created here instead of throwing, but during a full load a
            // later AddIndex for that id would then throw on the duplicate key, so partitions
            // still need their index first.
            if( !_indexIdToPartitions.TryGetValue(p.IndexId, out partitions) )
            {
                _indexIdToPartitions.Add(p.IndexId, partitions = new List<Partition>());
            }
            partitions.Add(p);
        }

        /// <summary>
        /// Handy public method to centrally delete a registered server.
        /// </summary>
        /// <param name="s"></param>
        public static void DeleteRegisteredServer(Server s)
        {
            // first handle centrally, then clear the cache
            CentralDal.DeleteServer(s, CoreGlobals.RepositoryConnectionString);

            // clear it from cache
            lock( _cacheLock )
            {
                // The repository delete runs before the lock, so if it throws the cache is left
                // unchanged. These loops walk down the child lists and remove every descendant
                // from the id maps and child-list maps. They remove only from dictionaries, never
                // from the lists being enumerated, so enumeration stays valid. The server must be
                // cached: otherwise this indexer throws KeyNotFoundException after the repository
                // delete has already happened.
                foreach( Database d in _serverIdToDatabases[s.Id] )
                {
                    foreach( Table t in _databaseIdToTables[d.Id] )
                    {
                        foreach( Index i in _tableIdToIndexes[t.Id] )
                        {
                            RemovePartitionsForIndex(i);

                            _idLookup.Remove(i.Id);
                            _indexes.Remove(i.Id);
                        }
                        _tableIdToIndexes.Remove(t.Id);

                        _idLookup.Remove(t.Id);
                        _tables.Remove(t.Id);
                    }
                    _databaseIdToTables.Remove(d.Id);

                    _idLookup.Remove(d.Id);
                    _databases.Remove(d.Id);
                }
                // The server's own child list goes last, after its databases have used it for the
                // walk.
                _serverIdToDatabases.Remove(s.Id);

                _idLookup.Remove(s.Id);
                _servers.Remove(s.Id);
            }
        }

        /// <summary>
        /// Removes the index's cached partitions, creates a fresh list, then adds each partition
        /// that CentralDal.GetPartitions returns, all under one lock so readers that take the lock
        /// never see a half-filled list.
        /// </summary>
        public static void UpdatePartitionsForIndex(Index i)
        {
            lock( _cacheLock )
            {
                RemovePartitionsForIndex(i);
                // The fresh empty list means an index whose query returns no partitions still has
                // an entry, so GetPartitionCountForIndex yields 0 instead of throwing.
                _indexIdToPartitions.Add(i.IndexId, new List<Partition>());

                // now load all of the partitions for this index
                List<Partition> parts = CentralDal.GetPartitions(i.IndexId, CoreGlobals.RepositoryConnectionString);
                // AddPartition throws ArgumentException if a partition id is still in _partitions;
                // partitions added here get no _idLookup entry.
                foreach( Partition p in parts )
                {
                    AddPartition(p);
                }
            }
        }

        /// <summary>
        /// Does nothing when the index has no partition list. It does not lock, so every caller
        /// holds _cacheLock first.
        /// </summary>
        private static void RemovePartitionsForIndex(Index i)
        {
            List<Partition> partitions = null;
            if( _indexIdToPartitions.TryGetValue(i.Id, out partitions) )
            {
                foreach( Partition p in partitions )
                {
                    _idLookup.Remove(p.Id);
                    _partitions.Remove(p.Id);
                }
                _indexIdToPartitions.Remove(i.Id);
            }
        }

        /// <summary>
        /// Handy public method to centrally delete a registered database.
        /// </summary>
        /// <param name="d"></param>
        public static void DeleteRegisteredDatabase(Database d)
        {
            // first handle centrally, then clear the cache
            CentralDal.DeleteDatabase(d, CoreGlobals.RepositoryConnectionString);

            // clear it from cache
            lock( _cacheLock )
            {
                // Same cascade as the server delete, one level lower; the database must be cached,
                // or the indexer throws after the repository delete.
                foreach( Table t in _databaseIdToTables[d.Id] )
                {
                    foreach( Index i in _tableIdToIndexes[t.Id] )
                    {
                        RemovePartitionsForIndex(i);
                        _idLookup.Remove(i.Id);
                        _indexes.Remove(i.Id);
                    }
                    _tableIdToIndexes.Remove(t.Id);

                    _idLookup.Remove(t.Id);
                    _tables.Remove(t.Id);
                }
                _databaseIdToTables.Remove(d.Id);

                _idLookup.Remove(d.Id);
                _databases.Remove(d.Id);

                // List.Remove matches with Equals, so unless Database overrides it, d must be the
                // same instance held in the cache for it to leave its server's list.
                _serverIdToDatabases[d.ServerId].Remove(d);
            }
        }

        /// <summary>
        /// Handy public method to centrally delete a registered table.
        /// </summary>
        /// <param name="t"></param>
        public static void DeleteRegisteredTable(Table t)
        {
            // first handle centrally, then clear the cache
            CentralDal.DeleteTable(t, CoreGlobals.RepositoryConnectionString);

            // clear it from cache
            lock( _cacheLock )
            {
                // Removes each index of the table together with its partitions before removing the
                // table itself.
                foreach( Index i in _tableIdToIndexes[t.Id] )
                {
                    RemovePartitionsForIndex(i);
                    _idLookup.Remove(i.Id);
                    _indexes.Remove(i.Id);
                }
                _tableIdToIndexes.Remove(t.Id);

                _idLookup.Remove(t.Id);
                _tables.Remove(t.Id);

                // Unless Table overrides Equals, t must be the cached instance for this Remove to
                // find it.
                _databaseIdToTables[t.DatabaseId].Remove(t);
            }
        }

        /// <summary>
        /// Handy public method to centrally delete a registered index.
        /// </summary>
        /// <param name="i"></param>
        public static void DeleteRegisteredIndex(Index i)
        {
            // first handle centrally, then clear the cache
            CentralDal.DeleteIndex(i, CoreGlobals.RepositoryConnectionString);

            // clear it from cache
            lock( _cacheLock )
            {
                // Partitions go first because their list is keyed by the index id being removed.
                RemovePartitionsForIndex(i);

                _idLookup.Remove(i.Id);
                _indexes.Remove(i.Id);

                // Unless Index overrides Equals, i must be the cached instance for this Remove to
                // take it out of the table's list.
                _tableIdToIndexes[i.TableId].Remove(i);
            }
        }

        /// <summary>
        /// Writes to the repository first, then copies just ServerVersion and EngineEdition onto
        /// the cached instance; other changed fields of s, and any memo in _serverNames, keep their
        /// old cached values. Throws KeyNotFoundException if the server isn't cached.
        /// </summary>
        public static void UpdateRegisteredServer(Server s)
        {
            CentralDal.UpdateRegisteredServer(s.Id, s, CoreGlobals.RepositoryConnectionString);

            lock( _cacheLock )
            {
                _servers[s.Id].ServerVersion = s.ServerVersion;
                _servers[s.Id].EngineEdition = s.EngineEdition;
            }
        }

        /// <summary>
        /// Returns all of the registered servers, databases, tables and indexes.
        /// </summary>
        /// <returns></returns>
        public static List<LinkedSDTIRecord> GetAllSDTI()
        {
            // The disabled path returns the repository's list directly.
            if( !_cacheEnabled )
            {
                return CentralDal.GetAllSDTI(CoreGlobals.RepositoryConnectionString);
            }

            VerifyCacheLoaded();
            List<LinkedSDTIRecord> retVal = new List<LinkedSDTIRecord>();
            lock( _cacheLock )
            {
                // Copies the values under the lock, so the caller gets a new list that later cache
                // changes won't alter; the record objects themselves are shared with the cache.
                retVal.AddRange(_idLookup.Values);
            }

            return retVal;
        }

        /// <summary>
        /// Returns the registered record with the given id, or null if
        /// no record with that id is registered.
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public static SDTIRecord GetSDTIRecord(int id)
        {
            if( !_cacheEnabled )
            {
                return CentralDal.GetSDTI(id, CoreGlobals.RepositoryConnectionString);
            }

            VerifyCacheLoaded();

            // Unknown ids give null here, unlike the typed single-object getters, which throw
            // KeyNotFoundException.
            if( _idLookup.ContainsKey(id) )
            {
                return _idLookup[id];
            }
            return null;
        }

        /// <summary>
        /// Returns all of the enabled policies.
        /// </summary>
        /// <returns></returns>
        public static List<Policy> GetEnabledPolicies()
        {
            if( !_cacheEnabled )
            {
                return CentralDal.GetEnabledPolicies(CoreGlobals.RepositoryConnectionString);
            }

            VerifyCacheLoaded();
            List<Policy> retVal = new List<Policy>();
            // Returns a copy, so callers may change the list without touching _enabledPolicies.
            retVal.AddRange(_enabledPolicies);

            return retVal;
        }

        /// <summary>
        /// Returns a new list each call; the Server objects are the cached instances.
        /// </summary>
        public static List<Server> GetServers()
        {
            if( !_cacheEnabled )
            {
                return CentralDal.GetServers(CoreGlobals.RepositoryConnectionString);
            }

            VerifyCacheLoaded();
            List<Server> retVal = new List<Server>();
            retVal.AddRange(_servers.Values);

            return retVal;
        }

        public static Server GetServer(int serverId)
        {
            if( !_cacheEnabled )
            {
                return CentralDal.GetServer(serverId, CoreGlobals.RepositoryConnectionString);
            }

            VerifyCacheLoaded();
            // Throws KeyNotFoundException for an id that isn't cached.
            return _servers[serverId];
        }

        /// <summary>
        /// Ignores Enabled and never triggers a load. It tries the name memo, then _servers if
        /// loaded, then the repository, and memoizes the result. An id the repository returns null
        /// for is memoized as "", so later calls return "" without another query. Any exception
        /// gives "" without memoizing, so the next call tries again.
        /// </summary>
        public static string GetServerName(int serverId)
        {
            try
            {
                lock( _cacheLock )
                {
                    Server retVal = null;
                    if( _serverNames.ContainsKey(serverId) )
                    {
                        return _serverNames[serverId];
                    }

                    if( _servers.ContainsKey(serverId) )
                    {
                        retVal = _servers[serverId];
                        // Guards against a null value stored under a valid key.
                        if( retVal != null )
                        {
                            _serverNames[serverId] = retVal.Name;
                            return retVal.Name;
                        }
                    }

                    retVal = CentralDal.GetServer(serverId, CoreGlobals.RepositoryConnectionString);
                    if( retVal != null )
                    {
                        _serverNames[serverId] = retVal.Name;
                    }
                    else
                    {
                        _serverNames[serverId] = "";
                    }

                    return _serverNames[serverId];
                }
            }
            catch( Exception )
            {
            }
            // Reached only after a swallowed exception.
            return "";
        }

        public static List<Database> GetDatabases(int serverId)
        {
            if( !_cacheEnabled )
            {
                return CentralDal.GetDatabases(serverId, CoreGlobals.RepositoryConnectionString);
            }

            VerifyCacheLoaded();
            List<Database> retVal = new List<Database>();
            // Throws KeyNotFoundException for an unknown server id; a known server with no
            // databases gives an empty list.
            retVal.AddRange(_serverIdToDatabases[serverId]);

            return retVal;
        }

        public static Database GetDatabase(int databaseId)
        {
            if( !_cacheEnabled )
            {
                return CentralDal.GetDatabase(databaseId, CoreGlobals.RepositoryConnectionString);
            }

            VerifyCacheLoaded();
            return _databases[databaseId];
        }

        public static List<Table> GetTables(int databaseId)
        {
            if( !_cacheEnabled )
            {
                return CentralDal.GetTables(databaseId, CoreGlobals.RepositoryConnectionString);
            }

            VerifyCacheLoaded();
            List<Table> retVal = new List<Table>();
            retVal.AddRange(_databaseIdToTables[databaseId]);

            return retVal;
        }

        /// <summary>
        /// Fetches all of the tables registered under a server that
        /// can aggregates them all into a collection.
        /// </summary>
        /// <param name="serverId"></param>
        /// <returns></returns>
        public static List<Table> GetTablesForServer(int serverId)
        {
            // Without the cache this returns an empty list rather than querying the repository.
            if( !_cacheEnabled )
            {
                // not yet supported
                return new List<Table>();
            }

            VerifyCacheLoaded();
            List<Table> retVal = new List<Table>();
            // Builds the result from per-database copies; GetDatabases and GetTables take no lock
            // in cached mode.
            List<Database> dbs = GetDatabases(serverId);
            foreach( Database d in dbs )
            {
                List<Table> tables = GetTables(d.Id);
                retVal.AddRange(tables);
            }

            return retVal;
        }

        /// <summary>
        /// Returns a count of tables registered for a particular server.
        /// </summary>
        /// <param name="serverId"></param>
        /// <returns></returns>
        public static int GetTableCountForServer(int serverId)
        {
            if( !_cacheEnabled )
            {
                // -1 marks that no count is available with the cache disabled, so callers can tell
                // it from a real 0.
                return -1;
            }

            VerifyCacheLoaded();
            int retVal = 0;

            foreach( Database d in _serverIdToDatabases[serverId] )
            {
                retVal += GetTableCountForDatabase(d.Id);
            }

            return retVal;
        }

        /// <summary>
        /// Returns a count of tables registered for a particular database.
        /// </summary>
        /// <param name="databaseId"></param>
        /// <returns></returns>
        public static int GetTableCountForDatabase(int databaseId)
        {
            if( !_cacheEnabled )
            {
                // With the cache disabled, this counts by fetching the database's full table list.
                return CentralDal.GetTables(databaseId, CoreGlobals.RepositoryConnectionString).Count;
            }

            VerifyCacheLoaded();
            // Throws KeyNotFoundException for an unknown database id.
            return _databaseIdToTables[databaseId].Count;
        }

        public static Table GetTable(int tableId)
        {
            if( !_cacheEnabled )
            {
                return CentralDal.GetTable(tableId, CoreGlobals.RepositoryConnectionString);
            }

            VerifyCacheLoaded();
            // Throws KeyNotFoundException for an unknown table id.
            return _tables[tableId];
        }

        public static List<Index> GetIndexes(int tableId)
        {
            if( !_cacheEnabled )
            {
                return CentralDal.GetIndexes(tableId, CoreGlobals.RepositoryConnectionString);
            }

            VerifyCacheLoaded();
            List<Index> retVal = new List<Index>();
            // Throws KeyNotFoundException for an unknown table id.
            retVal.AddRange(_tableIdToIndexes[tableId]);

            return retVal;
        }

        public static List<Partition> GetPartitions(int indexId)
        {
            if( !_cacheEnabled )
            {
                return CentralDal.GetPartitions(indexId, CoreGlobals.RepositoryConnectionString);
            }

            VerifyCacheLoaded();
            List<Partition> retVal = new List<Partition>();
            // Unlike the other list getters, an unknown index id gives an empty list here instead
            // of throwing.
            if( _indexIdToPartitions.ContainsKey(indexId) )
            {
                retVal.AddRange(_indexIdToPartitions[indexId]);
            }

            return retVal;
        }

        /// <summary>
        /// Linear scan of the index's partitions, which works with the cache on or off. Example:
        /// partitions numbered 1, 2 and 3 with partionNumber 2 return the second; partionNumber 4,
        /// or an unknown index, returns null.
        /// </summary>
        public static Partition GetSinglePartition(int indexId, int partionNumber)
        {
            List<Partition> partitions = GetPartitions(indexId);

            foreach( Partition p in partitions )
            {
                if( p.PartitionNumber == partionNumber )
                {
                    return p;
                }
            }

            return null;
        }
        /// <summary>
        /// Returns all of the clustered or non-clustered indexes for a table.
        /// </summary>
        /// <param name="tableId"></param>
        /// <param name="isClustered"></param>
        /// <returns></returns>
        public static List<Index> GetIndexes(int tableId, bool isClustered)
        {
            if( !_cacheEnabled )
            {
                return CentralDal.GetIndexesByIndexType(tableId, CoreGlobals.RepositoryConnectionString, isClustered);
            }

            VerifyCacheLoaded();
            List<Index> retVal = new List<Index>();

            // Keeps only indexes whose IsClustered equals the flag; throws KeyNotFoundException
            // for an unknown table.
            foreach( Index i in _tableIdToIndexes[tableId] )
            {
                if( i.IsClustered == isClustered )
                {
                    retVal.Add(i);
                }
            }

            return retVal;
        }

        public static Index GetIndex(int indexId)
        {
            if( !_cacheEnabled )
            {
                return CentralDal.GetIndex(indexId, CoreGlobals.RepositoryConnectionString);
            }

            VerifyCacheLoaded();
            // Throws KeyNotFoundException for an unknown index id.
            return _indexes[indexId];
        }

        public static Partition GetPartition(int partitionId)
        {
            if( !_cacheEnabled )
            {
                return CentralDal.GetPartition(partitionId, CoreGlobals.RepositoryConnectionString);
            }

            VerifyCacheLoaded();
            // Throws KeyNotFoundException for an unknown partition id.
            return _partitions[partitionId];
        }

        public static List<Index> GetServerIndexes(int serverId)
        {
            if( !_cacheEnabled )
            {
                return CentralDal.GetServerIndexes(serverId, CoreGlobals.RepositoryConnectionString);
            }

            VerifyCacheLoaded();
            List<Index> retVal = new List<Index>();
            // Gathers indexes server to databases to tables through the copying getters, so the
            // result is a new list.
            List<Database> dbs = GetDatabases(serverId);
            foreach( Database d in dbs )
            {
                List<Index> indexes = GetDatabaseIndexes(d.Id);
                retVal.AddRange(indexes);
            }

            return retVal;
        }

        public static List<Index> GetDatabaseIndexes(int databaseId)
        {
            if( !_cacheEnabled )
            {
                return CentralDal.GetDatabaseIndexes(databaseId, CoreGlobals.RepositoryConnectionString);
            }

            VerifyCacheLoaded();
            List<Index> retVal = new List<Index>();
            // Throws KeyNotFoundException through GetTables if the database isn't cached.
            List<Table> tables = GetTables(databaseId);
            foreach( Table t in tables )
            {
                List<Index> indexes = GetIndexes(t.Id);
                retVal.AddRange(indexes);
            }

            return retVal;
        }

        /// <summary>
        /// Gets a count of registered servers.
        /// </summary>
        /// <returns></returns>
        public static int GetServerCount()
        {
            if( !_cacheEnabled )
            {
                return CentralDal.GetServerCount(CoreGlobals.RepositoryConnectionString);
            }

            VerifyCacheLoaded();
            // Counts only Server records taken in by the load.
            return _servers.Count;
        }

        /// <summary>
        /// Gets a count of registered databases
        /// </summary>
        /// <returns></returns>
        public static int GetDatabaseCount()
        {
            if( !_cacheEnabled )
            {
                return CentralDal.GetDatabaseCount(CoreGlobals.RepositoryConnectionString);
            }

            VerifyCacheLoaded();
            return _databases.Count;
        }

        /// <summary>
        /// Gets a count of registered tables
        /// </summary>
        /// <returns></returns>
        public static int GetTableCount()
        {
            if( !_cacheEnabled )
            {
                return CentralDal.GetTableCount(CoreGlobals.RepositoryConnectionString);
            }

            VerifyCacheLoaded();
            return _tables.Count;
        }

        /// <summary>
        /// Gets a count of registered indexes
        /// </summary>
        /// <returns></returns>
        public static int GetIndexCount()
        {
            if( !_cacheEnabled )
            {
                return CentralDal.GetIndexCount(CoreGlobals.RepositoryConnectionString);
            }

            VerifyCacheLoaded();
            return _indexes.Count;
        }

        /// <summary>
        /// Gets a count of registered indexes
        /// </summary>
        /// <returns></returns>
        public static int GetIndexCount(bool isClustered)
        {
            // Without the cache this costs one repository query for the servers plus one per
            // server. Example: 3 servers mean 4 queries, counting the indexes whose IsClustered
            // matches.
            if( !_cacheEnabled )
            {
                int count = 0;
                foreach( Server s in CentralDal.GetServers(CoreGlobals.RepositoryConnectionString) )
                {
                    foreach( Index i in CentralDal.GetServerIndexes(s.Id, CoreGlobals.RepositoryConnectionString) )
                    {
                        if( i.IsClustered == isClustered )
                        {
                            count++;
                        }
                    }
                }
                return count;
            }

            VerifyCacheLoaded();
            int retVal = 0;

            // Sums the per-server counts, which in turn sum per database and per table.
            foreach( int serverId in _servers.Keys )
            {
                retVal += GetIndexCountForServer(serverId, isClustered);
            }

            return retVal;
        }


        /// <summary>
        /// Returns a count of indexes registered for a particular server.
        /// </summary>
        /// <param name="serverId"></param>
        /// <returns></returns>
        public static int GetIndexCountForServer(int serverId)
        {
            if( !_cacheEnabled )
            {
                return -1;
            }

            VerifyCacheLoaded();
            int retVal = 0;

            // An unknown server counts as 0 here, while the clustered overload below throws
            // KeyNotFoundException for it.
            if( !_serverIdToDatabases.ContainsKey(serverId) )
            {
                return 0;
            }

            foreach( Database d in _serverIdToDatabases[serverId] )
            {
                retVal += GetIndexCountForDatabase(d.Id);
            }

            return retVal;
        }

        /// <summary>
        /// Returns a count of indexes registered under a server by index type.
        /// </summary>
        /// <param name="serverId"></param>
        /// <param name="isClustered"></param>
        /// <returns></returns>
        public static int GetIndexCountForServer(int serverId, bool isClustered)
        {
            if( !_cacheEnabled )
            {
                return -1;
            }

            VerifyCacheLoaded();
            int retVal = 0;

            // Throws KeyNotFoundException for an unknown server id.
            foreach( Database d in _serverIdToDatabases[serverId] )
            {
                retVal += GetIndexCountForDatabase(d.Id, isClustered);
            }

            return retVal;
        }

        /// <summary>
        /// Returns a count of indexes registered for a particular database.
        /// </summary>
        /// <param name="databaseId"></param>
        /// <returns></returns>
        public static int GetIndexCountForDatabase(int databaseId)
        {
            if( !_cacheEnabled )
            {
                return -1;
            }

            VerifyCacheLoaded();
            int retVal = 0;

            // Throws KeyNotFoundException for an unknown database id.
            foreach( Table t in _databaseIdToTables[databaseId] )
            {
                retVal += GetIndexCountForTable(t.Id);
            }

            return retVal;
        }

        /// <summary>
        /// Returns a count of indexes registered under a database by index type.
        /// </summary>
        /// <param name="databaseId"></param>
        /// <param name="isClustered"></param>
        /// <returns></returns>
        public static int GetIndexCountForDatabase(int databaseId, bool isClustered)
        {
            if( !_cacheEnabled )
            {
                return -1;
            }

            VerifyCacheLoaded();
            int retVal = 0;

            // Throws KeyNotFoundException for an unknown database id.
            foreach( Table t in _databaseIdToTables[databaseId] )
            {
                retVal += GetIndexCountForTable(t.Id, isClustered);
            }

            return retVal;
        }

        /// <summary>
        /// Returns a count of indexes registered for a particular table.
        /// </summary>
        /// <param name="tableId"></param>
        /// <returns></returns>
        public static int GetIndexCountForTable(int tableId)
        {
            if( !_cacheEnabled )
            {
                return -1;
            }

            VerifyCacheLoaded();
            // Throws KeyNotFoundException for an unknown table id.
            return _tableIdToIndexes[tableId].Count;
        }

        /// <summary>
        /// Returns a count of partitions registered for a particular index.
        /// </summary>
        /// <param name="indexId"></param>
        /// <returns></returns>
        public static int GetPartitionCountForIndex(int indexId)
        {
            if( !_cacheEnabled )
            {
                return -1;
            }

            VerifyCacheLoaded();
            // Throws KeyNotFoundException for an index with no partition list.
            return _indexIdToPartitions[indexId].Count;
        }
        /// <summary>
        /// Counts the table's indexes whose IsClustered equals the flag. Example: 3 indexes, one
        /// clustered, give 1 for true and 2 for false. Returns -1 with the cache disabled.
        /// </summary>
        public static int GetIndexCountForTable(int tableId, bool isClustered)
        {
            if( !_cacheEnabled )
            {
                return -1;
            }

            VerifyCacheLoaded();
            int retVal = 0;

            foreach( Index i in _tableIdToIndexes[tableId] )
            {
                if( i.IsClustered == isClustered )
                {
                    retVal++;
                }
            }

            return retVal;
        }

        /// <summary>
        /// Removes all entries from the cache.
        /// </summary>
        public static void Flush()
        {
            // Leaves _cacheEnabled and _enabledPolicies as they are; the policies are replaced on
            // the next load. Takes the lock, so it waits for any load or delete in progress.
            lock( _cacheLock )
            {
                _cacheLoaded = false;
                _databaseIdToTables.Clear();
                _databases.Clear();
                _idLookup.Clear();
                _indexes.Clear();
                _partitions.Clear();
                _serverIdToDatabases.Clear();
                _servers.Clear();
                _tableIdToIndexes.Clear();
                _indexIdToPartitions.Clear();
                _tables.Clear();
                _serverNames.Clear();
            }
        }

        /// <summary>
        /// Runs whether or not the cache is enabled and replaces the list reference in one
        /// assignment. Repository errors propagate to the caller, inside a load as well.
        /// </summary>
        public static void FlushPolicies()
        {
            lock( _cacheLock )
            {
                using( var cn = Sql.Conn.New() )
                {
                    _enabledPolicies = CentralDal.GetEnabledPolicies(cn);
                }
            }
        }

        /// <summary>
        /// Finds the first server whose name matches serverName ignoring case and copies its
        /// credentials into the out values. Returns false, leaving 0 and empty strings, if none
        /// matches. With the cache disabled, this goes through the repository via GetServers.
        /// </summary>
        public static bool GetCredentialsFromCache(string serverName, out int authenticationType, out string loginName, out string password)
        {
            bool retVal = false;

            authenticationType = 0;
            loginName = "";
            password = "";

            List<Server> servers = GetServers();

            foreach( Server s in servers )
            {
                if( String.Compare(s.Name, serverName, true) == 0 )
                {
                    retVal = true;
                    authenticationType = s.AuthenticationType;
                    loginName = s.LoginName;
                    password = s.Password;
                    break;
                }
            }

            return retVal;
        }

        /// <summary>
        /// Walks servers, then databases, then indexes; with the cache disabled each level is a
        /// repository query, one per server and database.
        /// </summary>
        public static List<Index> GetAllIndexes()
        {
            List<Index> idxAll = new List<Index>();
            foreach( Server s in GetServers() )
            {
                List<Database> dbsAll = GetDatabases(s.Id);
                foreach( Database d in dbsAll )
                {
                    List<Index> idx = GetDatabaseIndexes(d.Id);
                    idxAll.AddRange(idx);
                }
            }
            return idxAll;
        }

        /// <summary>
        /// Counts every index where the policy has rules and IsCoveredByIndexType accepts it.
        /// Example: 5 indexes of which 2 are accepted give 2. A policy whose PolicyRules is null
        /// gives 0.
        /// </summary>
        public static int GetAllIndexesCovered(Policy p)
        {
            int retVal = 0; //return number of indexes covered by a policy
            List<Index> idxAll = GetAllIndexes();
            if( idxAll.Count > 0 || idxAll != null )
            {
                foreach( Index i in idxAll )
                {
                    // The PolicyRules null check comes first, so IsCoveredByIndexType is never
                    // called for a policy without rules.
                    if( p.PolicyRules != null && p.IsCoveredByIndexType(i) )
                    {
                        retVal++;
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Same count, limited to one server's indexes.
        /// </summary>
        public static int GetServerIndexesCovered(int serverId, Policy p)
        {
            int retVal = 0; //return number of indexes covered by a policy

            List<Index> idx = GetServerIndexes(serverId);
            if( idx.Count > 0 || idx != null )
            {
                foreach( Index i in idx )
                {
                    if( p.PolicyRules != null && p.IsCoveredByIndexType(i) )
                    {
                        retVal++;
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Same count, limited to one database's indexes.
        /// </summary>
        public static int GetDatabaseIndexesCovered(int databaseId, Policy p)
        {
            int retVal = 0; //return number of indexes covered by a policy

            List<Index> idx = GetDatabaseIndexes(databaseId);
            if( idx.Count > 0 || idx != null )
            {
                foreach( Index i in idx )
                {
                    if( p.PolicyRules != null && p.IsCoveredByIndexType(i) )
                    {
                        retVal++;
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Same count, limited to one table's indexes.
        /// </summary>
        public static int GetTableIndexesCovered(int tableId, Policy p)
        {
            int retVal = 0; //return number of indexes covered by a policy

            List<Index> idx = GetIndexes(tableId);
            if( idx.Count > 0 || idx != null )
            {
                foreach( Index i in idx )
                {
                    if( p.PolicyRules != null && p.IsCoveredByIndexType(i) )
                    {
                        retVal++;
                    }
                }
            }
            return retVal;
        }


        /// <summary>
        /// Returns 1 if the single index is covered and 0 otherwise. The null check only catches a
        /// null from GetIndex; a cached lookup of an unknown id throws instead.
        /// </summary>
        public static int GetIndexesCovered(int indexId, Policy p)
        {
            int retVal = 0; //return number of indexes covered by a policy

            Index idx = GetIndex(indexId);
            if( idx != null )
            {
                if( p.PolicyRules != null && p.IsCoveredByIndexType(idx) )
                {
                    retVal++;
                }
            }
            return retVal;
        }
    }
}
