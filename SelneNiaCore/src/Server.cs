namespace SelneNiaCore
{
    /// <summary>
    /// Server record of the SelneNia repository.
    /// </summary>
    public class Server : SelneNiaCore.LinkedSDTIRecord
    {
        public Server()
        {
        }
    }
}
