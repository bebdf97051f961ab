/*
 * Contract to open and close a database, and to be disposed through IDisposable.
 */
using System;

namespace DatabaseBackup.Utilities.DB
{
    public interface IDatabaseOperation:IDisposable
    {
        void OpenDatabase();
        void CloseDatabase();
    }
}
