/*
 * Parses a clearing-policy string into a policy number, a keep count and, depending on the policy,
 * a path and a remote host. The constructor does all the work, so the read-only ManagerType and
 * KeepNumOf are fixed once an instance exists. The string is split twice: first on "[*2sp2*]",
 * then its second segment on "[*3sp3*]".
 */
using System;
using DatabaseBackup.Addins;

namespace DatabaseBackup.TaskExecute.Receiver.Clear
{
    public class SetManageType
    {
        private readonly Int32 _managerType = 0;
        /// <summary>
        /// 策略ID,0 保留最近几份,1 按时间删除,2 指定路径删除
        /// </summary>
        public Int32 ManagerType
        {
            get { return _managerType; }
        }

        /// <summary>
        /// The default of 3 is always replaced by the constructor, which assigns it from the parsed
        /// string or throws.
        /// </summary>
        private  Int32 _keepNumOf = 3;
       
        /// <summary>
        /// 保留备份文件的个数
        /// </summary>
        public Int32 KeepNumOf
        {
            get { return _keepNumOf; }
        }
        /// <summary>
        /// 删除日期之前的备份文件，留作备用
        /// </summary>
        private String _path;

        /// <summary>
        /// 删除日期之前的备份文件，留作备用
        /// </summary>
        public String Path
        {
            get { return _path; }
            set { _path = value; }
        }

        /// <summary>
        /// 指定IP的删除,留作备用
        /// </summary>
        private String _remoteIp;

        /// <summary>
        /// 指定IP的删除,留作备用
        /// </summary>
        public String RemoteIp
        {
            get { return _remoteIp; }
            set { _remoteIp = value; }
        }
        /// <param name="setManagerType">
        /// [*2sp2*]1[*2sp2*][*3sp3*]10[*3sp3*][*3sp3*][*3sp3*][*3sp3*]D:\备份00062[*3sp3*]\\10.9.144.62\备份5 10.9.144.62\备份5[*3sp3*]collect_qlbackup20080710114202
        /// </param>
        public SetManageType(String setManagerType)
        {
            // RemoveEmptyEntries drops the empty piece before the leading separator, so for the
            // documented example value1 is ["1", "[*3sp3*]10[*3sp3*]..."]. If there is no second
            // segment, value1[1] throws IndexOutOfRangeException.
            String[] value1 = setManagerType.Split(new String[] { "[*2sp2*]" }, StringSplitOptions.RemoveEmptyEntries);
            this._managerType=Convert.ToInt32(value1[0]);
            // Runs of consecutive "[*3sp3*]" collapse, so the example gives value2[0] = "10", the
            // keep count, followed by the path entries.
            String[] value2 = value1[1].Split(new String[] { "[*3sp3*]" }, StringSplitOptions.RemoveEmptyEntries);
            this._keepNumOf = Convert.ToInt32(value2[0]);
            // Policy 1 takes only a path from value2[1]. Policy 2 takes the host from value2[1]
            // and the path from value2[2]. Any other policy, including 0, leaves both null.
            if (this._managerType == 1)
            {
                this._path = value2[1];
            }
            else if (this._managerType == 2)
            {
                this._remoteIp = value2[1];
                this._path = value2[2];
            }
        }


    }
}
