/*
 * Turns a backup-set management setting string into an enabled flag plus interval and type
 * objects. The string is split on the literal separator [*1sp1*]. The first field switches
 * management on, and only when it is on are the second and third fields handed to
 * SetManageInterval and SetManageType.
 */
using System;
using DatabaseBackup.TaskExecute.Base;

namespace DatabaseBackup.TaskExecute.Receiver.Clear
{
    /// <summary>
    /// 备份集管理策略
    /// </summary>
    public class BackupSetManagePattern
    {
        /// <summary>
        /// 管理时间间隔
        /// </summary>        
        private SetManageInterval _manageInterval;
        public SetManageInterval ManageInterval
        {
            get
            {
                return _manageInterval;
            }
            set
            {
                _manageInterval = value;
            }
        }
        /// <summary>
        /// 管理方式
        /// </summary>
        private SetManageType _setManageType;
        public SetManageType SetManageType
        {
            get { return _setManageType; }
            set { _setManageType = value; }
        }
        /// <summary>
        /// 是否使用备份集管理
        /// </summary>
        public bool SetManagerUsed
        {
            get
            {
                return _setManagerUsed;
            }
        }

        /// <summary>
        /// Defaults to false and is set only by the constructor; while it is false, ManageInterval
        /// and SetManageType keep their default null.
        /// </summary>
        private bool _setManagerUsed=false;

        /// <summary>
        /// 构造
        /// </summary>
        /// <param name="managerPattern">备份集管理策略</param>
        /// <exception cref="System.Data.DataException">任务备份集管理设置错误</exception>
        public BackupSetManagePattern(string managerPattern)
        {
            string[] pattern = managerPattern.Split(new string[] { "[*1sp1*]" }, StringSplitOptions.None);
            // Only a first field exactly equal to "1" enables management; "0", "true" or " 1" all
            // leave it off.
            _setManagerUsed = pattern[0].Equals("1");
            // Returning here leaves the other two settings unset, so a disabled string such as "0"
            // needs no further fields.
            if (!_setManagerUsed)
                return;
            // For example "1[*1sp1*]x" splits into two fields and throws, while
            // "1[*1sp1*]x[*1sp1*]y" gives three and passes.
            if (pattern.Length < 3)
                throw new System.Data.DataException("任务备份集管理设置错误");
            _manageInterval = new SetManageInterval(pattern[1]);
            _setManageType = new SetManageType(pattern[2]);
        }
    }

    /// <summary>
    /// 收集管理间隔设置
    /// </summary>
    public class SetManageInterval
    {
        public SetManageInterval(string managerInterval)
        { }
    }
}
