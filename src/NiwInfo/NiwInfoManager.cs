using System.IO;

namespace HAUtility.NiwInfo
{
    /// <summary>
    /// Where the device DLLs of NiwInfoSp lie: the folder of the running program.
    /// </summary>
    public class NiwInfoManager
    {
        public static readonly string SystemPath = HAEnvironment.HA_HOME_PATH.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
    }
}
