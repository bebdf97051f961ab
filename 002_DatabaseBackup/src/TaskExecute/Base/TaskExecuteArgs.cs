using System;

namespace DatabaseBackup.TaskExecute.Base
{
    /// <summary>
    /// 任务执行类参数
    /// </summary>
    public class TaskExecuteArgs
    {
        /// <summary>
        /// 消息
        /// </summary>
        private string msg;
        /// <summary>
        /// 任务操作通讯类的类型
        /// </summary>
        private Type _operatorCommType;
        /// <summary>
        /// Holds the type of the operation class that raised the event, so handlers can tell the
        /// sources apart.
        /// </summary>
        public Type OperatorCommType
        {
            get { return _operatorCommType; }
            set { _operatorCommType = value; }
        }
        /// <summary>
        /// 消息
        /// </summary>
        public string Msg
        {
            get { return msg; }
        }
        /// <summary>
        /// 构造
        /// </summary>
        /// <param name="msg">消息</param>
        /// <param name="type">任务在执行的时候，操作类的类型（通讯类的类型，实时状态处理还是所有状态处理）</param>
        public TaskExecuteArgs(string msg,Type type)
        {
            // The message is only set here; Msg has no setter.
            this.msg = msg;
            _operatorCommType = type;
        }
    }
}
