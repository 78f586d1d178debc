// Stand-in for the Adjust attribution SDK (com.adjust.sdk): keeps and prints what it is told, sends nothing.

namespace com.adjust.sdk
{
    public enum AdjustEnvironment { Sandbox, Production }

    public enum AdjustLogLevel { Verbose, Debug, Info, Warn, Error, Assert, Suppress }

    public class AdjustConfig
    {
        public string AppToken { get; }
        public AdjustEnvironment Environment { get; }
        public bool StartAutomatically { get; private set; }
        public AdjustLogLevel LogLevel { get; private set; } = AdjustLogLevel.Info;

        public AdjustConfig(string appToken, AdjustEnvironment environment)
        {
            AppToken = appToken;
            Environment = environment;
        }

        public void setStartAutomatically(bool startAutomatically) => StartAutomatically = startAutomatically;

        /// <summary>
        /// The level is only kept and printed by start; it filters no log output here.
        /// </summary>
        public void setLogLevel(AdjustLogLevel logLevel) => LogLevel = logLevel;
    }

    public static class Adjust
    {
        /// <summary>The config last given to start.</summary>
        public static AdjustConfig Config { get; private set; }

        public static void start(AdjustConfig config)
        {
            Config = config;
            UnityEngine.Debug.Log("Adjust.start: appToken=" + config.AppToken + ", environment=" + config.Environment
                + ", startAutomatically=" + config.StartAutomatically + ", logLevel=" + config.LogLevel);
        }
    }
}
