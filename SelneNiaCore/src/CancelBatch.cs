/*
 * Tells whether a batch carries on, or why it stopped: user or server.
 */
using System.Data.SqlClient;

namespace SelneNiaCore
{
    public enum CancelBatch
    {
        No,
        UserCancelled,
        ServerFailure
    }
}
