using System;

namespace DatabaseBackup.TaskExecute
{
    /// <summary>
    /// 发送队列与网络传输的数据单元（BinaryFormatter 序列化后补零到 10000 字节发送）
    /// </summary>
    [Serializable]
    public class SendData
    {
        private string currentID;
        private SendDataType types;
        private string source;
        private string desc;
        private Cmd commands;
        private string sid;
        private int totalNum;
        private int remainNum;

        /// <summary>
        /// 命令数据
        /// </summary>
        public SendData(string currentId, Cmd cmd)
            : this(currentId, SendDataType.Cmd, null, null, cmd)
        {
        }

        /// <summary>
        /// 文件或命令数据
        /// </summary>
        /// <param name="currentId">任务ID</param>
        /// <param name="types">数据类型</param>
        /// <param name="source">本地源文件（或命令的内容）</param>
        /// <param name="desc">目标文件（或命令的内容）</param>
        /// <param name="cmd">命令</param>
        public SendData(string currentId, SendDataType types, string source, string desc, Cmd cmd)
        {
            this.currentID = currentId;
            this.types = types;
            this.source = source;
            this.desc = desc;
            this.commands = cmd;
        }

        /// <summary>
        /// 增量数据，sid 为数据所属的库
        /// </summary>
        public SendData(string currentId, SendDataType types, string source, string desc, string sid)
            : this(currentId, types, source, desc, default(Cmd))
        {
            this.sid = sid;
        }

        /// <summary>
        /// 任务ID
        /// </summary>
        public string CurrentID
        {
            get { return currentID; }
        }

        public SendDataType Types
        {
            get { return types; }
        }

        public Cmd Commands
        {
            get { return commands; }
            set { commands = value; }
        }

        public string Source
        {
            get { return source; }
            set { source = value; }
        }

        public string Desc
        {
            get { return desc; }
            set { desc = value; }
        }

        /// <summary>
        /// 数据所属的库（SID）
        /// </summary>
        public string SID
        {
            get { return sid; }
        }

        public int TotalNum
        {
            get { return totalNum; }
            set { totalNum = value; }
        }

        public int RemainNum
        {
            get { return remainNum; }
            set { remainNum = value; }
        }
    }
}
