/*
 * Keeps a process-wide registry of TaskExecuteBase instances keyed by task id. Every read and
 * write locks the shared dictionary, so the registry can be used from several threads.
 */
using System;
using System.Collections.Generic;
using DatabaseBackup.TaskExecute.Base;
namespace DatabaseBackup.TaskExecute
{
    public class TaskExecuteManager
    {
        private static Dictionary<string, TaskExecuteBase> dictionary = new Dictionary<string, TaskExecuteBase>();
        public static TaskExecuteBase GetInvoker(string currentId)
        {
            // An unknown id returns null. A null id makes ContainsKey throw ArgumentNullException.
            TaskExecuteBase invoker = null;
            lock (dictionary)
                if (dictionary.ContainsKey(currentId))
                    invoker = dictionary[currentId];
            return invoker;
        }
        public static bool RemoveInvoker(string currentId)
        {
            // Null or empty ids are rejected before the lock is taken.
            if (string.IsNullOrEmpty(currentId))
                throw new System.ArgumentNullException();
            lock (dictionary)
                return dictionary.Remove(currentId);
        }
        public static void PutInvoker(string currentId, TaskExecuteBase taskInvoker)
        {
            if (string.IsNullOrEmpty(currentId))
                throw new System.ArgumentNullException();
            // An existing id is left unchanged, so the first registration wins. To replace an
            // entry, call RemoveInvoker first.
            lock (dictionary)
                if (!dictionary.ContainsKey(currentId))
                    dictionary.Add(currentId, taskInvoker);
        }

    }
}
