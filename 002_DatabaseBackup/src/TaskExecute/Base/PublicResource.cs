/*
 * Marker strings that split nested configuration text. Restore tasks split SourceData by level 0,
 * then by level 1.
 */
namespace DatabaseBackup.TaskExecute.Base
{
    public class PublicResource
    {
        public const string SplitLevel0 = "[*0sp0*]";
        public const string SplitLevel1 = "[*1sp1*]";
        public const string SplitLevel3 = "[*3sp3*]";
        public const string SplitLevel2 = "[*2sp2*]";
    }
}
