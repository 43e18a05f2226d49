/*
 * Supplies the application log's settings to the shared log-file logic in LogFileManagerBase. It
 * is a single shared instance with the file prefix "app", and it reads the output folder, on/off
 * switch and retention years from ConfigManager each time they are requested.
 */
namespace RenvaRen.Manager {
    internal class AppLogManager : LogFileManagerBase
    {
        private static AppLogManager sManager = new AppLogManager();

        private AppLogManager()
        {
        }

        public static AppLogManager SharedManager()
        {
            return sManager;
        }

        internal override string GetFileName()
        {
            return "app";
        }

        internal override string GetLogDirName()
        {
            return ConfigManager.GetStringValue("LOG_OUTPUT_PATH");
        }

        internal override bool GetLogOutputEnabled()
        {
            // Only the value 1 enables output and any other integer disables it. A value that is
            // not an integer throws from int.Parse.
            return ConfigManager.GetIntValue("LOG_OUTPUT_ENABLED") == 1;
        }

        internal override int GetStorageTermYear()
        {
            return ConfigManager.GetIntValue("LOG_OUTPUT_STORAGE_TERM_YEAR");
        }
    }
}
