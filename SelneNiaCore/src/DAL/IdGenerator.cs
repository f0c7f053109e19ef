/*
 * Hands out integer IDs one at a time from blocks reserved through a caller-supplied
 * GetIdBlockFunction. That function is given a block size and the repository connection string,
 * and returns the first ID of the block. GetNextId fetches a new block under the lock only when
 * the current one is used up, and returns false if the fetch fails. SetBlockSizeHint adds to a
 * one-time size that replaces the default of 100 for the next block only.
 */
using System;

using BBS.TracerX;
using SelneNiaCore;

namespace SelneNiaCore.DAL
{
    public delegate int GetIdBlockFunction(uint blockSize, string connectionString);

    public class IdGenerator
    {
        private static Logger logX = BBS.TracerX.Logger.GetLogger("SelneNiaCore.DAL.IdGenerator");

        private uint _blockSize;

        /// <summary>
        /// Accumulated size for the next block, where zero means use _blockSize; hints of 30 and
        /// then 20 make the next request 50.
        /// </summary>
        private uint _hint;

        private uint _remaining;

        private int _currentId;

        private GetIdBlockFunction _function;

        private object _lock;

        public IdGenerator(GetIdBlockFunction func)
        {
            this._function = func;
            this._blockSize = 100;
            this._remaining = 0;
            this._lock = new object();
        }


        public void SetBlockSizeHint(uint size)
        {
            lock (_lock)
            {
                this._hint += size;
            }
        }

        public bool GetNextId(out int newId)
        {
            newId = -2000000001;

            lock (_lock)
            {
                if (this._remaining == 0)
                {
                    this.GetNextBlock();
                }
                // Still zero here means the block fetch threw, so newId keeps its initial value.
                if (this._remaining == 0)
                {
                    return false;
                }
                newId = _currentId++;
                this._remaining--;
            }
            return true;
        }


        private void GetNextBlock()
        {
            try
            {
                if (this._hint == 0)
                {
                    this._currentId = _function(this._blockSize, CoreGlobals.RepositoryConnectionString);
                    this._remaining = this._blockSize;
                }
                else
                {
                    this._currentId = _function(this._hint, CoreGlobals.RepositoryConnectionString);
                    this._remaining = this._hint;
                    this._hint = 0;
                }
            }
            catch (Exception e)
            {
                logX.Error("Unable to fetch ID block", e);
                this._remaining = 0;
            }
        }
    }
}
