/*
 * Prunes old backup sets for one task, named by yqname, so that only the newest KeepDataNum full
 * backups stay in the task's target folder. DataSetDelOpt reads the task's backup type from its
 * ini file and passes the task to the file, Oracle or SQL Server routine. Each routine reads the
 * retention settings and groups backups by the head name of each -index file. It then sorts their
 * timestamps, deletes the oldest full backups along with their incremental data, and rewrites the
 * index so it lists only the remaining entries. Any exception is logged under the task name and
 * ends that routine's run.
 */
using System;
using System.IO;
using System.Collections;
using LogProcessCenterClass;
using sytemex;

public class BackUpDataSetDelClass
{
    /// <summary>
    /// Shared by the three routines; each one writes its error text here when its try block fails.
    /// </summary>
    LogProcessCenterClass.LogProcessCenterClass LogProcess = new LogProcessCenterClass.LogProcessCenterClass();

    /// <summary>
    /// Dispatches on the Datatype key of the Task section in &lt;TaskconfigFilePath&gt;&lt;trimmed
    /// yqname&gt;.ini. The value must be exactly mssql, oracle or file, so any other value deletes
    /// nothing, including the empty string returned for a missing key.
    /// </summary>
    public void DataSetDelOpt(string yqname)
    {
        //读取备份类型,调用相应的备份集清理
        string BackUpType = IniFile.LyIniReadValue("Task", "Datatype", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini");
        if (BackUpType == "mssql")
            MssqlDataSetDelOpt(yqname);

        if (BackUpType == "oracle")
            OracleDataSetDelOpt(yqname);

        if (BackUpType == "file")
            FileDataSetDelOpt(yqname);
    }

    //简易文件备份集清理
    public void FileDataSetDelOpt(string yqname)
    {
        // Full backups are folders <TargetPath>\<head>-<timestamp>, listed in <head>-index, and a
        // full backup's incremental chain is listed in incr-<head>-<timestamp>-index. Timestamps
        // are written as yyyy-MM-dd@HH#mm#ss and become parseable by mapping # to : and @ to a
        // space.
        try
        {
            string Errmsg = "";

            // BackupSetManagePatternEntity parses the pattern and may fill Errmsg, but nothing
            // here reads Errmsg, so UsingFlag alone decides whether pruning runs.
            string BackupSetManagePattern = IniFile.LyIniReadValue("Task", "BackupSetManagePattern", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini");
            string TargetPath = IniFile.LyIniReadValue("Remote", "TargetPath", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini");
            BackupSetManagePatternEntity BackupSetManagePatternEntityObj = new BackupSetManagePatternEntity(BackupSetManagePattern, ref Errmsg);

            if (BackupSetManagePatternEntityObj.UsingFlag == true)
            {
                ArrayList ArrFile = new ArrayList();

                // Paths are joined with a backslash, so TargetPath is expected without a trailing
                // separator. A missing folder makes GetFiles throw, which lands in the catch.
                DirectoryInfo dirinfo = new DirectoryInfo(TargetPath);
                FileInfo[] fcolls = dirinfo.GetFiles("*-index");
                string HeadName;
                string Fileindex;
                StreamReader Sr;
                string lineInfo;
                string[] LocationFileName;
                DateTime FileNameTime;
                for (int i = 0; i < fcolls.Length; i++)
                {
                    // The *-index pattern also matches the incremental index files, so any name
                    // containing incr- is skipped here and reached only through its full backup
                    // below.
                    if (fcolls[i].Name.IndexOf("incr-") >= 0)
                        //跳过增量备份索引文件
                        continue;

                    HeadName = fcolls[i].Name.Replace("-index", "");
                    Fileindex = TargetPath + "\\" + HeadName + "-index";
                    //每个索引只比较自己的备份集时间
                    ArrFile.Clear();
                    Sr = File.OpenText(Fileindex);
                    while ((lineInfo = Sr.ReadLine()) != null)
                    {
                        // Index fields are separated by [1*sp*1] and empty fields are dropped, so
                        // field 3 is the fourth non-empty field. A line with fewer fields throws
                        // and stops the whole run, including any remaining heads.
                        LocationFileName = lineInfo.Split(new string[] { ("[1*sp*1]") }, StringSplitOptions.RemoveEmptyEntries);

                        FileNameTime = Convert.ToDateTime(LocationFileName[3].Trim().Replace("#", ":").Replace("@", " "));
                        ArrFile.Add(FileNameTime);
                    }
                    Sr.Close();

                    // ArrayList.Sort orders the boxed DateTime values ascending, so the oldest
                    // sets come first and positions 0 to Count-Keep-1 are the ones removed.
                    ArrFile.Sort();

                    // Worked example: with 5 entries and KeepDataNum 3, t takes the values 0 and
                    // 1, so the two oldest sets are deleted. ArrFile[2], the oldest kept time,
                    // becomes the cutoff for the index rewrite.
                    if (ArrFile.Count > Convert.ToInt32(BackupSetManagePatternEntityObj.KeepDataNum))
                    {
                        string dirDel;
                        for (int t = 0; t < ArrFile.Count - Convert.ToInt32(BackupSetManagePatternEntityObj.KeepDataNum); t++)
                        {
                            //清除增量备份数据
                            string IncrementIndexFile = TargetPath + "\\" + "incr-" + HeadName + "-" + Convert.ToDateTime(ArrFile[t]).ToString("yyyy-MM-dd@HH#mm#ss") + "-index";
                            if (File.Exists(IncrementIndexFile) == true)
                            {
                                StreamReader SrReader = File.OpenText(IncrementIndexFile);
                                while ((lineInfo = SrReader.ReadLine()) != null)
                                {
                                    LocationFileName = lineInfo.Split(new string[] { ("[1*sp*1]") }, StringSplitOptions.RemoveEmptyEntries);
                                    // In an incremental index, field 2 can hold several values
                                    // separated by [2*sp*2]; only the first is taken as a folder
                                    // and removed with its contents.
                                    dirDel = LocationFileName[2].Trim().Split(new string[] { ("[2*sp*2]") }, StringSplitOptions.RemoveEmptyEntries)[0].Trim();
                                    Directory.Delete(dirDel, true);
                                }
                                SrReader.Close();
                            }



                            // The full backup folder is deleted after its incrementals. If it is
                            // already gone, Directory.Delete throws and the index is not rewritten
                            // for this head or any later head.
                            Directory.Delete(TargetPath + "\\" + HeadName + "-" + Convert.ToDateTime(ArrFile[t]).ToString("yyyy-MM-dd@HH#mm#ss"), true);
                            // File.Delete does nothing when the incremental index is absent, so
                            // this line runs whether or not the File.Exists branch above did.
                            File.Delete(IncrementIndexFile);

                            // The index is rewritten inside the t loop, once per deleted set. Each
                            // pass keeps the same lines because the cutoff ArrFile[Count-Keep]
                            // does not depend on t.
                            Sr = File.OpenText(Fileindex);
                            string TempIndexFile = Fileindex + ".bk";
                            while ((lineInfo = Sr.ReadLine()) != null)
                            {
                                LocationFileName = lineInfo.Split(new string[] { ("[1*sp*1]") }, StringSplitOptions.RemoveEmptyEntries);
                                FileNameTime = Convert.ToDateTime(LocationFileName[3].Trim().Replace("#", ":").Replace("@", " "));
                                // Lines at or after the cutoff are copied. The cutoff is itself a
                                // time read from this index, so at least one line reaches the .bk
                                // file and File.Move below has a source.
                                if (FileNameTime >= Convert.ToDateTime(ArrFile[ArrFile.Count - Convert.ToInt32(BackupSetManagePatternEntityObj.KeepDataNum)]))
                                {
                                    // AppendText creates the .bk file on the first kept line and
                                    // appends to it on later lines.
                                    StreamWriter FileWriter = File.AppendText(TempIndexFile);

                                    FileWriter.WriteLine(lineInfo);
                                    FileWriter.Flush();
                                    FileWriter.Close();
                                }

                            }
                            Sr.Close();

                            // The original is deleted first because File.Move fails when the
                            // destination already exists.
                            File.Delete(Fileindex);

                            File.Move(TempIndexFile, Fileindex);
                        }
                    }
                }
            }

        }
        catch (Exception Err)
        {
            LogProcess.LogProcessWork(yqname, ("文件备份集清理错误:" + Err.Message));
        }
    }

    //ORACLE备份集清理
    public void OracleDataSetDelOpt(string yqname)
    {
        // Follows the same steps as the file routine, with two layout differences. Field 2 of an
        // incremental index line is used whole as the folder to delete, and the full backup folder
        // is <TargetPath>\<timestamp> with no head name.
        try
        {
            string Errmsg = "";

            string BackupSetManagePattern = IniFile.LyIniReadValue("Task", "BackupSetManagePattern", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini");
            string TargetPath = IniFile.LyIniReadValue("Remote", "TargetPath", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini");
            BackupSetManagePatternEntity BackupSetManagePatternEntityObj = new BackupSetManagePatternEntity(BackupSetManagePattern, ref Errmsg);

            if (BackupSetManagePatternEntityObj.UsingFlag == true)
            {
                ArrayList ArrFile = new ArrayList();

                DirectoryInfo dirinfo = new DirectoryInfo(TargetPath);
                FileInfo[] fcolls = dirinfo.GetFiles("*-index");
                string HeadName;
                string Fileindex;
                StreamReader Sr;
                string lineInfo;
                string[] LocationFileName;
                DateTime FileNameTime;
                for (int i = 0; i < fcolls.Length; i++)
                {
                    if (fcolls[i].Name.IndexOf("incr-") >= 0)
                        //跳过增量备份索引文件
                        continue;

                    HeadName = fcolls[i].Name.Replace("-index", "");
                    Fileindex = TargetPath + "\\" + HeadName + "-index";
                    //每个索引只比较自己的备份集时间
                    ArrFile.Clear();
                    Sr = File.OpenText(Fileindex);
                    while ((lineInfo = Sr.ReadLine()) != null)
                    {
                        LocationFileName = lineInfo.Split(new string[] { ("[1*sp*1]") }, StringSplitOptions.RemoveEmptyEntries);

                        FileNameTime = Convert.ToDateTime(LocationFileName[3].Trim().Replace("#", ":").Replace("@", " "));
                        ArrFile.Add(FileNameTime);
                    }
                    Sr.Close();

                    ArrFile.Sort();

                    if (ArrFile.Count > Convert.ToInt32(BackupSetManagePatternEntityObj.KeepDataNum))
                    {
                        for (int t = 0; t < ArrFile.Count - Convert.ToInt32(BackupSetManagePatternEntityObj.KeepDataNum); t++)
                        {
                            //清除增量备份数据
                            string IncrementIndexFile = TargetPath + "\\" + "incr-" + HeadName + "-" + Convert.ToDateTime(ArrFile[t]).ToString("yyyy-MM-dd@HH#mm#ss") + "-index";
                            if (File.Exists(IncrementIndexFile) == true)
                            {
                                StreamReader SrReader = File.OpenText(IncrementIndexFile);
                                while ((lineInfo = SrReader.ReadLine()) != null)
                                {
                                    LocationFileName = lineInfo.Split(new string[] { ("[1*sp*1]") }, StringSplitOptions.RemoveEmptyEntries);
                                    Directory.Delete(LocationFileName[2].Trim(), true);
                                }
                                SrReader.Close();
                            }
                            // Deleting a folder that does not exist throws, which skips the index
                            // rewrite and all remaining heads.
                            Directory.Delete(TargetPath + "\\" + Convert.ToDateTime(ArrFile[t]).ToString("yyyy-MM-dd@HH#mm#ss"), true);
                            File.Delete(IncrementIndexFile);

                            Sr = File.OpenText(Fileindex);
                            string TempIndexFile = Fileindex + ".bk";
                            while ((lineInfo = Sr.ReadLine()) != null)
                            {
                                LocationFileName = lineInfo.Split(new string[] { ("[1*sp*1]") }, StringSplitOptions.RemoveEmptyEntries);
                                FileNameTime = Convert.ToDateTime(LocationFileName[3].Trim().Replace("#", ":").Replace("@", " "));
                                // The cutoff is the oldest kept time, the same as in the file
                                // routine, so with 5 sets and KeepDataNum 3 the lines from
                                // ArrFile[2] onward survive.
                                if (FileNameTime >= Convert.ToDateTime(ArrFile[ArrFile.Count - Convert.ToInt32(BackupSetManagePatternEntityObj.KeepDataNum)]))
                                {
                                    StreamWriter FileWriter = File.AppendText(TempIndexFile);

                                    FileWriter.WriteLine(lineInfo);
                                    FileWriter.Flush();
                                    FileWriter.Close();
                                }

                            }
                            Sr.Close();

                            File.Delete(Fileindex);

                            File.Move(TempIndexFile, Fileindex);
                        }
                    }
                }
            }

        }
        catch (Exception Err)
        {
            // Only the exception message is logged for this routine, without the stack trace.
            LogProcess.LogProcessWork(yqname, ("oracle备份集清理错误:" + Err.Message));
        }
    }
    //MSSQLSERVER备份集清理
    public void MssqlDataSetDelOpt(string yqname)
    {
        // i is declared outside the try because the handle-closing loop, the index-file loop and
        // the reopening loop after the catch all reuse it.
        int i;

        try
        {
            //关闭打开的文件句柄
            for (i = 0; i < SQLServerBackUpRemoteClass.FileStreamHandleList.Count; i++)
            {
                // Every stream in the shared SQLServerBackUpRemoteClass.FileStreamHandleList is
                // closed first, so this process does not hold open any file that is deleted below.
                FileStream fs = (FileStream)SQLServerBackUpRemoteClass.FileStreamHandleList[i];
                fs.Close();
            }

            string Errmsg = "";

            string BackupSetManagePattern = IniFile.LyIniReadValue("Task", "BackupSetManagePattern", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini");
            string TargetPath = IniFile.LyIniReadValue("Remote", "TargetPath", PublicServerClass.TaskconfigFilePath + yqname.Trim() + ".ini");
            BackupSetManagePatternEntity BackupSetManagePatternEntityObj = new BackupSetManagePatternEntity(BackupSetManagePattern, ref Errmsg);

            if (BackupSetManagePatternEntityObj.UsingFlag == true)
            {
                ArrayList ArrFile = new ArrayList();

                DirectoryInfo dirinfo = new DirectoryInfo(TargetPath);
                // Unlike the other two routines, this one does not skip incr- names. Each -index
                // file names a database head whose full backups are files <head><timestamp>.fbk
                // with no dash.
                FileInfo[] fcolls = dirinfo.GetFiles("*-index");
                string HeadName;
                StreamReader Sr;
                string[] LocationFileName;
                DateTime FileNameTime;
                for (i = 0; i < fcolls.Length; i++)
                {
                    HeadName = fcolls[i].Name.Replace("-index", "");
                    //每个库只比较自己的备份集时间
                    ArrFile.Clear();

                    // The wildcard also matches longer names that begin with the same head, so the
                    // length test keeps only names that are exactly 19 timestamp characters plus 4
                    // for .fbk longer than the head. For example, head db gives a 25-character
                    // name.
                    FileInfo[] colls = dirinfo.GetFiles(HeadName + "*" + ".fbk");
                    foreach (FileInfo item in colls)
                    {
                        if (item.Name.Length == HeadName.Length + 19 + 4)
                            ArrFile.Add(Convert.ToDateTime(item.Name.Replace(HeadName, "").Replace(".fbk", "").Replace("#", ":").Replace("@", " ")));

                    }

                    ArrFile.Sort();

                    string fileDel = null;

                    // The count comes from .fbk files found on disk, while the cutoff below is
                    // applied to the lines of the index.
                    if (ArrFile.Count > Convert.ToInt32(BackupSetManagePatternEntityObj.KeepDataNum))
                    {
                        for (int t = 0; t < ArrFile.Count - Convert.ToInt32(BackupSetManagePatternEntityObj.KeepDataNum); t++)
                        {
                            //先删除增量备份

                            //清除增量备份数据
                            string IncrementIndexFile = TargetPath + "\\" + HeadName + "-" + Convert.ToDateTime(ArrFile[t]).ToString("yyyy-MM-dd@HH#mm#ss") + "-incr";
                            // A full backup's incremental list is <head>-<timestamp>-incr. Each
                            // line's field 3 names an .ibk file <head><field 3>.ibk, and the list
                            // itself is deleted once it has been read.
                            if (File.Exists(IncrementIndexFile) == true)
                            {
                                StreamReader SrReader = File.OpenText(IncrementIndexFile);
                                while ((fileDel = SrReader.ReadLine()) != null)
                                {
                                    LocationFileName = fileDel.Split(new string[] { ("[1*sp*1]") }, StringSplitOptions.RemoveEmptyEntries);
                                    File.Delete(TargetPath + "\\" + HeadName + LocationFileName[3].Trim() + ".ibk");
                                }
                                SrReader.Close();
                                File.Delete(IncrementIndexFile);
                            }

                            // The full backup file is deleted whether or not an incremental list
                            // existed.
                            File.Delete(TargetPath + "\\" + HeadName + Convert.ToDateTime(ArrFile[t]).ToString("yyyy-MM-dd@HH#mm#ss") + ".fbk");
                        }
                        //索引文件处理
                        Sr = File.OpenText(TargetPath + "\\" + HeadName + "-index");
                        // Here the index is rewritten once, after all deletions, keeping lines at
                        // or after ArrFile[Count-Keep], the oldest kept .fbk time. If no line
                        // meets that time, the .bk file is never created and File.Move throws into
                        // the catch.
                        fileDel = null;

                        string TempIndexFile = TargetPath + "\\" + HeadName + "-index.bk";
                        while ((fileDel = Sr.ReadLine()) != null)
                        {
                            LocationFileName = fileDel.Split(new string[] { ("[1*sp*1]") }, StringSplitOptions.RemoveEmptyEntries);
                            FileNameTime = Convert.ToDateTime(LocationFileName[3].Trim().Replace("#", ":").Replace("@", " "));
                            if (FileNameTime >= Convert.ToDateTime(ArrFile[ArrFile.Count - Convert.ToInt32(BackupSetManagePatternEntityObj.KeepDataNum)]))
                            {
                                StreamWriter FileWriter = File.AppendText(TempIndexFile);

                                FileWriter.WriteLine(fileDel);
                                FileWriter.Flush();
                                FileWriter.Close();
                            }

                        }
                        Sr.Close();
                        File.Delete(TargetPath + "\\" + HeadName + "-index");
                        File.Move(TempIndexFile, TargetPath + "\\" + HeadName + "-index");
                    }
                }
            }
        }
        catch (Exception Err)
        {
            // The message and stack trace are logged. The reopening loop below still runs because
            // it sits outside the try.
            LogProcess.LogProcessWork(yqname, ("sql server备份集清理错误:" + Err.Message + " " + Err.StackTrace + " "));
        }
        //重新打开备份集文件
        for (i = 0; i < SQLServerBackUpRemoteClass.FileStreamHandleList.Count; i++)
        {
            // Each stream whose path still exists is reopened read-only and put back in the same
            // slot. If the file was deleted, its entry is removed and i is stepped back so the
            // entry shifted into slot i is not skipped. A failure on one entry is ignored and the
            // loop moves on.
            try
            {
                FileStream fs = (FileStream)SQLServerBackUpRemoteClass.FileStreamHandleList[i];
                if (File.Exists(fs.Name))
                {
                    fs = new FileStream(fs.Name, FileMode.Open, FileAccess.Read);
                    SQLServerBackUpRemoteClass.FileStreamHandleList[i] = fs;
                }
                else
                {
                    SQLServerBackUpRemoteClass.FileStreamHandleList.RemoveAt(i);
                    i--;
                }
            }
            catch
            {
            }
        }
    }
} 
