/*
 * Carries one index-file operation: either writing Content to FileName (operate 0) or deleting
 * with a count of backups to keep (operate 1). The two constructors choose the mode and fix
 * CurrentId, which has no setter. Operate and the other properties stay settable afterwards.
 */
using System;
using DatabaseBackup.Utilities;

namespace DatabaseBackup.TaskExecute.Receiver
{
    public class IndexData
    {
        
        private String fileName;
        /// <summary>
        /// 索引文件的名称,可以带路径,如果不带路径,则默认在数据目录下(testdata),写文件如果没有目录也将自动创建
        /// </summary>
        public String FileName
        {
            get { return fileName; }
            set { fileName = value; }
        }
        private String content;

        public String Content
        {
            get { return content; }
            set { content = value; }
        }
        /// <summary>
        /// 操作方式0为写索引文件,1为删除索引文件
        /// </summary>
        private Int32 operate = 0;

        public Int32 Operate
        {
            get { return operate; }
            set { operate = value; }
        }

        private Int32 keepNum = 0;

        /// <summary>
        /// 保留最近备份文件的个数（适用于operate==1）
        /// </summary>
        public Int32 KeepNum
        {
            get { return keepNum; }
            set { keepNum = value; }
        }

        /// <summary>
        /// Neither constructor sets this, so it stays DateTime.MinValue unless assigned.
        /// </summary>
        private DateTime delPreDate;
        /// <summary>
        /// operate==1删除此日期之前备份文件 如(20080708101446表示08年7月8号10时14分46秒之前的备份数据)
        /// </summary>
        public DateTime DelPreDate
        {
            get { return delPreDate; }
            set { delPreDate = value; }
        }

        /// <summary>
        /// Also left null by both constructors; callers must set it if it is needed.
        /// </summary>
        private String fullPath;
        /// <summary>
        /// 此变更文件在源路径的文件名称，带全路径，如果是删除操作，此文件应该不存在
        /// </summary>
        public String FullPath
        {
            get { return fullPath; }
            set { fullPath = value; }
        }

        private string _currentId = String.Empty;
        /// <summary>
        /// 最后一次执行拷贝数据信息后的_currentId
        /// </summary>
        public String CurrentId
        {
            get { return _currentId; }
        }

        /// <summary>
        /// Write mode: operate is 0 and keepNum keeps its default of 0.
        /// </summary>
        public IndexData(string currentID,String fileName,String content)
        {
            this._currentId = currentID;
            this.operate = 0;
            this.fileName = fileName;
            this.content = content;            
        }

        /// <summary>
        /// 构造索引删除数据
        /// </summary>
        /// <param name="fileName">索引文件名称</param>
        /// <param name="keepNum">保留备份份数</param>
        public IndexData(string currentID, String fileName, Int32 keepNum)
        {
            this._currentId = currentID;
            this.operate = 1;
            this.fileName = fileName;
            this.keepNum = keepNum;        
        }
    }
}
