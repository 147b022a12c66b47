/*
 * Drives the shared logger end to end: each test logs text tagged with a fresh GUID, then polls
 * today's folder until the writer thread has put it in a file, and checks the line format, level
 * filtering, console echo, flushing on close and file rolling. The tests change process-wide state
 * (the singleton, FloggerCFG.xml, LogManager.SINGLE_LOG_FILE_SIZE, Console.Out), so they must not
 * run in parallel. Reads go through readShared and waitUntil, which retry while the writer still
 * has a file locked.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using FLogger4net;
using FLogger4net.Constant;
using FLogger4net.strategy;
using FLogger4net.utils;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FLogger4net.Tests
{
    /// <summary>
    /// Drives the shared logger as a caller does and reads the files that its writer thread leaves
    /// under LOG_PATH/yyyy-MM-dd/.
    /// </summary>
    public class FLoggerTests
    {
        /// <summary>
        /// Expected timestamp: date, then time with a colon, not a dot, before the three
        /// millisecond digits.
        /// </summary>
        private const String TIME = "\\d{4}-\\d{2}-\\d{2} \\d{2}:\\d{2}:\\d{2}:\\d{3}";

        private static String dayFolder()
        {
            return Path.Combine(ConstantCLS.CFG_LOG_PATH, TimeUtil.getPCDate('-'));
        }

        private static String readShared(String fileName)
        {
            // Sharing ReadWrite and Delete keeps this read from denying the writer further writes
            // or a rename while the file is open here.
            using (var reader = new StreamReader(new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete)))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// Polls with a bounded timeout until the condition holds.
        /// </summary>
        private static void waitUntil(Func<bool> condition, String what)
        {
            // The 20-second limit is checked only after a failed attempt, so the condition always
            // runs at least once.
            Stopwatch watch = Stopwatch.StartNew();
            while (true)
            {
                // An IOException, such as a file still locked by the writer, counts as "not yet"
                // and is retried; any other exception fails the test.
                try
                {
                    if (condition())
                    {
                        return;
                    }
                }
                catch (IOException)
                {
                }
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(20), "timed out waiting for " + what);
                Thread.Sleep(50);
            }
        }

        /// <summary>
        /// Waits until the category's current file holds the text and returns its content.
        /// </summary>
        private static String waitForText(String category, String text)
        {
            String fileName = Path.Combine(dayFolder(), category + ".log");
            String content = "";
            // content is assigned inside the lambda, so the read that satisfied the condition is
            // the one returned; File.Exists short-circuits before any read.
            waitUntil(() => File.Exists(fileName) && (content = readShared(fileName)).Contains(text), text + " in " + fileName);
            return content;
        }

        [Fact]
        public void levelMethodsWriteTheirLineToTheCategoryOfTheirName()
        {
            FLogger logger = FLogger.getInstance();
            // Both calls must return the same object.
            Assert.Same(logger, FLogger.getInstance());
            var levels = new (String name, Action<String> log)[]
            {
                ("debug", logger.debug), ("info", logger.info), ("warn", logger.warn), ("error", logger.error), ("fatal", logger.fatal)
            };
            foreach (var (name, log) in levels)
            {
                String message = name + "-" + Guid.NewGuid();
                log(message);
                // A test thread without a name yields the pattern "\[\]". Multiline lets ^ and $
                // match each line of the file.
                String line = "^\\[" + name.ToUpper() + "\\] " + TIME + " \\[" + Regex.Escape(Thread.CurrentThread.Name ?? "") + "\\] " + message + "$";
                Assert.Matches(new Regex(line, RegexOptions.Multiline), waitForText(name, message));
            }
        }

        [Fact]
        public void writeLogWritesToItsCategoryAndDropsANullMessage()
        {
            String category = "category-" + Guid.NewGuid();
            // A null message is expected to add no line to the file.
            FLogger.getInstance().writeLog(category, ConstantCLS.INFO, null);
            FLogger.getInstance().writeLog(category, ConstantCLS.INFO, "after null");

            String content = waitForText(category, "after null");
            // The category is new, so exactly one non-empty line proves the null call wrote
            // nothing.
            Assert.Single(content.Split('\n'), line => line.Length > 0);
            Assert.StartsWith("[INFO] ", content);
        }

        [Fact]
        public void writeLogWithoutCategoryWritesToTheLevelsFileAndDropsAnUnknownLevel()
        {
            String unknown = "unknown-" + Guid.NewGuid();
            String message = "warn-" + Guid.NewGuid();
            // 99 names no category; the test expects it to reach no file at all.
            FLogger.getInstance().writeLog(99, unknown);
            FLogger.getInstance().writeLog(ConstantCLS.WARN, message);

            Assert.Matches(new Regex("^\\[WARN\\] " + TIME + " \\[[^\\]]*\\] " + message + "$", RegexOptions.Multiline), waitForText("warn", message));
            // Scans every file in today's folder, including other tests' files.
            Assert.DoesNotContain(Directory.GetFiles(dayFolder()), f => readShared(f).Contains(unknown));
        }

        [Fact]
        public void logLevelInTheSettingsFileDropsTheLevelsItDoesNotList()
        {
            FLogger logger = FLogger.getInstance();
            String category = "settings-" + Guid.NewGuid();
            // The logger is expected to pick up this file by itself, hence the wait on
            // CFG_LOG_LEVEL rather than any reload call. With only "2" listed, WARN must be kept
            // and DEBUG dropped.
            File.WriteAllText("FloggerCFG.xml", "<Root LOG_LEVEL=\"2\" />");
            try
            {
                waitUntil(() => ConstantCLS.CFG_LOG_LEVEL == "2", "LOG_LEVEL to be read from FloggerCFG.xml");
                logger.writeLog(category, ConstantCLS.DEBUG, "dropped");
                logger.writeLog(category, ConstantCLS.WARN, "kept");
            }
            finally
            {
                File.Delete("FloggerCFG.xml");
                // Removing the file must restore the default list before other tests run, since
                // the setting is process-wide.
                waitUntil(() => ConstantCLS.CFG_LOG_LEVEL == "0,1,2,3,4", "LOG_LEVEL to fall back to its default");
            }

            // Waiting for "kept" first ensures the file has been written before checking "dropped"
            // is absent.
            Assert.DoesNotContain("dropped", waitForText(category, "kept"));
        }

        [Fact]
        public void errorAndFatalLinesAreEchoedToTheConsoleAtOnce()
        {
            FLogger logger = FLogger.getInstance();
            String id = Guid.NewGuid().ToString();
            // Console.Out is restored in finally so a failure cannot leave later tests writing
            // into this StringWriter.
            TextWriter original = Console.Out;
            StringWriter console = new StringWriter();
            Console.SetOut(console);
            try
            {
                logger.error("error " + id);
                logger.fatal("fatal " + id);
                logger.debug("debug " + id);
                logger.info("info " + id);
            }
            finally
            {
                Console.SetOut(original);
            }

            // Read right after the calls, with no waiting, so ERROR and FATAL must reach the
            // console in the caller's thread while DEBUG and INFO must not appear there.
            String echoed = console.ToString();
            Assert.Matches("\\[ERROR\\] " + TIME + " \\[[^\\]]*\\] error " + id, echoed);
            Assert.Contains("[FATAL] ", echoed);
            Assert.Contains("fatal " + id, echoed);
            Assert.DoesNotContain("debug " + id, echoed);
            Assert.DoesNotContain("info " + id, echoed);
        }

        [Fact]
        public void linesBelowTheCacheSizeReachTheFileOnceTheWriteIntervalHasPassed()
        {
            String category = "timed-" + Guid.NewGuid();
            FLogger.getInstance().writeLog(category, ConstantCLS.INFO, "one");
            // Waiting for "one" first leaves "two" alone and below the cache size, so it can only
            // reach the file once the write interval has passed.
            waitForText(category, "one");
            FLogger.getInstance().writeLog(category, ConstantCLS.INFO, "two");

            waitForText(category, "two");
        }

        [Fact]
        public void closeWritesWhatIsBufferedAndEndsTheRunLoop()
        {
            // A separate LogManager with its own run thread, so close() does not stop the
            // singleton's writer.
            LogManager manager = new LogManager();
            Thread writer = new Thread(manager.run);
            writer.Start();
            String category = "close-" + Guid.NewGuid();
            manager.addLog(category, new StringBuilder("first\n"));
            waitForText(category, "first");
            // Logged without waiting, so it is still buffered when close() is called.
            manager.addLog(category, new StringBuilder("buffered\n"));

            manager.close();

            // Read straight after close(), so close() must have written the buffer before
            // returning.
            Assert.Contains("buffered", readShared(Path.Combine(dayFolder(), category + ".log")));
            Assert.True(writer.Join(TimeSpan.FromSeconds(20)), "run() did not return after close()");
        }

        [Fact]
        public void aFullFileIsRenamedWithDateAndTimeAndANewOneBegins()
        {
            FLogger logger = FLogger.getInstance();
            String category = "roll-" + Guid.NewGuid();
            long fileSize = LogManager.SINGLE_LOG_FILE_SIZE;
            // A one-byte limit makes the file full after "first", forcing a roll on the next
            // write; the static value is restored in finally.
            LogManager.SINGLE_LOG_FILE_SIZE = 1;
            try
            {
                logger.writeLog(category, ConstantCLS.INFO, "first");
                waitForText(category, "first");
                logger.writeLog(category, ConstantCLS.INFO, "second");

                // Rolled name: the category, then eight date digits and six time digits, e.g.
                // "roll-x_" plus "yyyyMMdd_HHmmss.log".
                Regex rolledName = new Regex("^" + Regex.Escape(category) + "_\\d{8}_\\d{6}\\.log$");
                waitUntil(() =>
                {
                    String[] files = Directory.GetFiles(dayFolder(), category + "*.log");
                    String[] rolled = files.Where(f => rolledName.IsMatch(Path.GetFileName(f))).ToArray();
                    // Passes once a fresh current file exists, a rolled file holds "first", and
                    // some file holds "second" without "first".
                    return files.Contains(Path.Combine(dayFolder(), category + ".log"))
                        && rolled.Any(f => readShared(f).Contains("first"))
                        && files.Any(f => readShared(f).Contains("second") && !readShared(f).Contains("first"));
                }, "the first line in a rolled file and the second in a new one");
            }
            finally
            {
                LogManager.SINGLE_LOG_FILE_SIZE = fileSize;
            }
        }
    }
}
