// 只在 using 中出现、其中的类型都没有被用到的命名空间
namespace DatabaseBackup.TaskExecute.Config { }
namespace DatabaseBackup.TaskExecute.Sender { }
namespace DatabaseBackup.TaskExecute.Timer { }
namespace DatabaseBackup.BackupRecord { }
namespace DatabaseBackup.Addins { }
namespace DatabaseBackup.Utilities.Remote { }
namespace Oracle.DataAccess.Types { }
