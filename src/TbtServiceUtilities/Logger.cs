/*
 * Writes timestamped, level-filtered lines to a log file through System.Diagnostics.Trace. The
 * constructor sets up a TraceSwitch and a file listener; LogInfo, LogWarn and LogErr prefix their
 * level and pass the matching switch flag to _Log, which writes only when it is set.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;

namespace TbtServiceUtilities
{
    public class Logger
    {
        private readonly TraceSwitch logLevel;

        /// <summary>
        /// ToString("D") gives the level as its number, e.g. TraceLevel.Info becomes "3".
        /// </summary>
        public Logger(TraceLevel level, string appName)
        {
            // The switch level comes from the "LogLevelSWwitch" entry in the config file. Without
            // that entry it defaults to the given level.
            this.logLevel = new TraceSwitch("LogLevelSWwitch", "log level switch from config file", level.ToString("D"));
            this._PrepareTrace(appName);
        }

        public void LogInfo(string strMessage, [CallerFilePath] string filepath = "", [CallerLineNumber] int line = 0)
        {
            this._Log("Info " + strMessage, this.logLevel.TraceInfo, filepath, line);
        }

        public void LogWarn(string strMessage, [CallerFilePath] string filepath = "", [CallerLineNumber] int line = 0)
        {
            this._Log("Warning " + strMessage, this.logLevel.TraceWarning, filepath, line);
        }

        public void LogErr(string strMessage, [CallerFilePath] string filepath = "", [CallerLineNumber] int line = 0)
        {
            this._Log("Error " + strMessage, this.logLevel.TraceError, filepath ,line);
        }

        private void _Log(string strMessage, Boolean traceLevelFlag, string filepath, int line)
        {
            // Each line holds time, caller file path, caller line, then the message.
            Trace.WriteLineIf(traceLevelFlag, String.Format("{0} {1} line-{2}: {3}", DateTime.Now.ToLongTimeString(), filepath, line, strMessage));
        }

        private void _PrepareTrace(string name)
        {
            string logfilefolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), name);
            Directory.CreateDirectory(logfilefolder);
            string logfile = Path.Combine(logfilefolder, name + ".log");
            // Runs before the file listener is added, so this line misses the new log file.
            LogInfo("The log will be stored in : " + logfile);
            // Trace.Listeners is process-wide, so each Logger constructed adds another listener.
            Trace.Listeners.Add(new TextWriterTraceListener(logfile));
            Trace.AutoFlush = true;
        }
    }
}
