namespace HAUtility.DataDefinition
{
    /// <summary>
    /// Values the recovery configuration is repaired with; each lies inside the ranges that
    /// RecoveryConfigurationHandler checks.
    /// </summary>
    public class DefaultRecoveryConfig
    {
        public const int SCHEDULER_CYCLE = 60;
        public const long MIN_HARD_SPACE = 2000L;
        public const string RECFILE_EXTENSION = ".rec";
        public const string RECVERY_FOLDER_NAME = "Recovery";
        public const string RECID = "HARecovery";
    }
}
