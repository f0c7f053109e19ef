/*
 * Lists SQL Server versions and engine editions; Unknown is 1 for versions but 0 for editions.
 */
using System.Data.SqlClient;

namespace SelneNiaCore.DAL
{
    public enum ServerVersionType
    {
        Unknown = 1,
        SQL2000 = 2,
        SQL2005 = 3,
        SQL2008 = 4,
        SQL2012 = 5
    }

    public enum EngineEdition
    {
        Unknown = 0,
        Personal = 1,
        Standard = 2,
        Enterprise = 3,
        Express = 4
    }
}
