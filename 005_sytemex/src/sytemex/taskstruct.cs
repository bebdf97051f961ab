namespace sytemex
{
    /// <summary>
    /// 任务结构：CommClass.getTaskStruct 从 Task_&lt;id&gt;.ini 读出，loadTaskDgList 显示到任务列表
    /// </summary>
    public struct taskstruct
    {
        public string taskname;     //任务名称 [task] TaskName
        public string data;         //数据类型 [task] Datatype
        public string tasktype;     //任务类型 [task] Tasktype
        public string _tasktype;    //显示用任务类型 [task] _Tasktype
        public string taskstate;    //任务状态
        public string starttime;    //开始执行时间
        public string ID;           //任务ID
    }
}
