/*
 * Declares a delegate that maps a block size and a connection string to an int.
 */
using System.Security.Cryptography;

namespace SelneNiaCore.DAL
{
    public delegate int GetIdBlockFunction(uint size, string connString);
}
