/*
 * Keeps process-wide task status in static tables shared by every instance: a list of database
 * names marked for checkpoint, a table of requested states and a table of run states, each keyed
 * by task name. Setters lock the table before inserting or overwriting. Getters fall back to a
 * default value and report any lookup exception through the error parameter. TaskRunCheck reads
 * the requested state to decide whether a task may go on.
 */
using System;
using System.Collections;



public class TaskStateClass

{

    public static Hashtable YqHtable = new Hashtable();

    public static Hashtable YqRunHtable = new Hashtable();

    /// <summary>
    /// Names are stored trimmed, so " db " and "db" count as the same entry; blank names are
    /// rejected before any lookup.
    /// </summary>
    private static ArrayList mssqldb_checkpoint_opList = new ArrayList();



    /// <summary>
    /// Returns false for a blank or already-listed name, so true means this call added the entry.
    /// </summary>
    public bool SetMssqlDbForChcekPoint(string dbname)

    {

        if (dbname.Trim() == "") return false;



        lock(mssqldb_checkpoint_opList)

        {

            if (mssqldb_checkpoint_opList.IndexOf( dbname.Trim())>=0) return false;

            mssqldb_checkpoint_opList.Add(dbname.Trim());

        }

        return true;

      

    }

    public bool GetMssqlDbForChcekPoint(string dbname)

    {

        if (dbname.Trim() == "") return false;

        if (mssqldb_checkpoint_opList.IndexOf(dbname.Trim())<0  ) return false;

        return true;

    }



     /// <summary>
     /// Returns true only when the trimmed name was listed and has now been removed.
     /// </summary>
     public bool RemoveMssqlDbForChcekPoint(string  dbname )
     {

        if(dbname.Trim()=="") return false ;

        lock(mssqldb_checkpoint_opList)  
        {
             if (mssqldb_checkpoint_opList.IndexOf(dbname.Trim()) < 0) return false;
             mssqldb_checkpoint_opList.Remove(dbname.Trim());
        }
        return true ;

     }



    /// <summary>
    /// Overwrites an existing key instead of calling Add, which would throw on a duplicate.
    /// </summary>
    public void SetTaskRequestState(string Task, string state)

    {

        lock (YqHtable)

        {

            if (YqHtable.ContainsKey(Task))
            {

                YqHtable[Task] = state;

            }

            else
            {

                YqHtable.Add(Task, state);

            }

        }

    }





    public string GetTaskRequestState(string Task, ref string error)

    {

        // For an unknown task the indexer yields null, ToString throws, and the caller gets "stop"
        // with error filled in.
        string state = "stop";

        try

        {

            state = YqHtable[Task].ToString();

        }

        catch (System.Exception ex)
        {

            error = "Task:" + Task + " " + ex.ToString();

        }

        return state;



    }





    public static int BreakSign = 0;



    public void SetTaskRunState(string Task, string state)

    {

        lock (YqRunHtable)

        {

            if (YqRunHtable.ContainsKey(Task))
            {

                YqRunHtable[Task] = state;

            }

            else
            {

                YqRunHtable.Add(Task, state);

            }

        }

    }



    public string GetTaskRunState(string Task, ref string error)

    {

        // "-2" comes back when the task has no run-state entry.
        string state = "-2";

        try

        {

            state = YqRunHtable[Task].ToString();

        }

        catch (System.Exception ex)
        {

            error = "Task:" + Task + " " + ex.ToString();

        }

        return state;



    }



    public bool TaskRunCheck(string Task, ref string error)

    {

        bool FfFlag = false;

        try

        {

            // On "suspend" the loop re-reads the state at once, so the call returns only when the
            // state changes or BreakSign becomes 1. Any unrecognised state lets the task run.
            while (true)

            {

                // Leaving here returns false.
                if (BreakSign == 1) break;

                string state = GetTaskRequestState(Task.Trim(), ref error);

                if (state == "stop") { FfFlag = false; break; }

                if (state == "start") { FfFlag = true; break; }

                if(state == "suspend")
                {
                    FfFlag = false;
                    continue;
                }





                else { FfFlag = true; break; }

            }

        }

        catch (System.Exception ex)
        {

            error = ex.ToString();



        }

        return FfFlag;

    }



    public static string TaskconfigFilePath = "C:\\Program Files\\sytemex\\";



}
