/*
 * Loads and saves a whole configuration object of type T as text with ServiceStack's
 * TypeSerializer; loading reads the entire file at once and requires T to have a parameterless
 * constructor.
 */
using System.IO;
using ServiceStack.Text;
using log4net;
namespace HAUtility.Util
{
    /// <summary>
    /// 이 클래스는 File을 읽기/Update하는 역할을 합니다.
    /// </summary>
    public sealed class FileConfigurator
    {
        public static T LoadConfiguration<T>(string filePath) where T : new()
        {
            return TypeSerializer.DeserializeFromString<T>(File.ReadAllText(filePath));
        }

        public static void SaveConfiguration<T>(T configuration, string filePath)
        {
            File.WriteAllText(filePath, TypeSerializer.SerializeToString(configuration));
        }
    }
}
