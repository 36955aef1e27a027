/*
 * Writes timestamped, level-filtered lines to one log file per day under the configured storage
 * path. The constructor opens the file for appending and writes assembly, runtime and image
 * details as its first entries. Log formats each line, then writes and flushes it under a lock.
 * Dispose writes a separator line and closes the writer, after which Log writes nothing. Failures
 * while opening or writing are swallowed and only call Debugger.Break.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using dorviVo.App.Properties;
using dorviVo.Base;

namespace dorviVo.App.Utils.Logging
{
    public sealed class Logger : ILogger, IDisposable
    {
        /// <summary>
        /// Null when opening the file failed or after Dispose; every write goes through the
        /// null-conditional operator, so logging then does nothing.
        /// </summary>
        private StreamWriter mStreamWriter;
        private readonly object mLock = new object();
        public LogLevel ActiveLevel { get; set; } = LogLevel.Debug;

        public Logger()
        {
            ActiveLevel = LogLevel.Debug;
            try
            {
                var lTimeStamp = DateTime.Now.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
                // The name is split on dots and only the first two parts are used, so "base.ext"
                // becomes "base", then the eight-digit day stamp, then ".ext"; a name without a
                // dot throws here and leaves the writer null.
                var lSplit     = Settings.Default.LogFileName.Split('.');
                var lFileName  = $"{lSplit[0]}{lTimeStamp}.{lSplit[1]}";

                var pPath     = Settings.Default.StoragePath;
                var lLogPath  = Path.Combine(pPath, lFileName);
                
                if (!Directory.Exists(pPath))
                {
                    Directory.CreateDirectory(pPath);
                }
                
                // Append mode makes every run on the same day add to one file.
                mStreamWriter = new StreamWriter(lLogPath, true);
                Log($"Assembly version: {Assembly.GetExecutingAssembly().GetName().Version}", LogTag.General);
                Log($"Runtime: {Environment.Version}", LogTag.General);
                Log("Build type: Release", LogTag.General);
                Log("Image info: " + getImgType(), LogTag.General);
                Log("Executeable location: " + Assembly.GetExecutingAssembly().Location, LogTag.General);
                Log("Working directory: " + Directory.GetCurrentDirectory(), LogTag.General);
            }
            catch
            {
                Debugger.Break();
            }
        }

        public void Log(string message, LogTag tag)
        {
            Log(message, tag, LogLevel.Debug);
        }

        public void Log(string message, LogTag tag, LogLevel level)
        {
            // Entries whose level value is greater than ActiveLevel are dropped; the header lines
            // use Debug, which equals the default and so passes.
            if (level > ActiveLevel)
            {
                return;
            }
            try
            {
                // Fields are separated by single spaces in this order: time to hundredths of a
                // second, managed thread id, level, tag, message.
                var fullMessage = string.Format("{0} {1} {2} {3} {4}", DateTime.Now.ToString("yyyy.MM.dd HH:mm:ss.ff", CultureInfo.InvariantCulture), Thread.CurrentThread.ManagedThreadId, level, tag, message);
                lock (mLock)
                {
                    // The lock keeps lines from concurrent threads whole and stops Dispose from
                    // closing the writer during a write; the flush puts each line on disk at once.
                    mStreamWriter?.WriteLine(fullMessage);
                    mStreamWriter?.Flush();
                }
            }
            catch
            {
                Debugger.Break();
            }
        }

        public void Dispose()
        {
            lock (mLock)
            {
                mStreamWriter?.WriteLine("#################################################################################################");
                mStreamWriter?.Dispose();
                mStreamWriter = null;
            }
            GC.SuppressFinalize(this);
        }

        private string getGitVersion()
        {
            try
            {
                var lAssembly = Assembly.GetExecutingAssembly();
                // Single throws unless exactly one embedded resource ends in "version.txt"; the
                // catch then returns the error text instead of a version.
                var lName = lAssembly.GetManifestResourceNames().Single(name => name.EndsWith("version.txt", StringComparison.InvariantCulture));
                using (var lStream = lAssembly.GetManifestResourceStream(lName))
                using (var lReader = new StreamReader(lStream))
                    return lReader.ReadLine();
            }
            catch (Exception e)
            {
                return "Could not read version: " + e.Message;
            }
        }

        private string getImgType()
        {
            PortableExecutableKinds lKind;
            ImageFileMachine lTarget;
            Assembly.GetExecutingAssembly().ManifestModule.GetPEKind(out lKind, out lTarget);

            var result = new StringBuilder();
            result.Append("PE-types={");
            var first = true;
            foreach (PortableExecutableKinds lType in Enum.GetValues(typeof(PortableExecutableKinds)))
            {
                var str = lType.ToString();
                // The zero-valued flag can never pass this test, so the result is, for example,
                // "PE-types={ILOnly, Required32Bit}, target=I386".
                if ((lKind & lType) != 0)
                {
                    if (!first) result.Append(", ");
                    first = false;
                    result.Append(str);
                }
            }

            result.Append("}");

            result.Append($", target={lTarget}");
            return result.ToString();
        }
    }
}
