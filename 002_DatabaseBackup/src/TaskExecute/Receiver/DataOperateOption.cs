/*
 * Says whether a data operation is a backup (0) or a restore (1).
 */
namespace DatabaseBackup.TaskExecute.Receiver
{
	public enum DataOperateOption{
		Backup=0, //备份
		Restore=1,//恢复
	}
}
