/*
 * Buffers log lines per category in memory and writes them to dated files from one background
 * loop. addLog creates a LogFileItem for a new category and appends each message to that item's
 * active list. run calls flush over and over, and flush writes a category when its buffered bytes
 * reach SINGLE_LOG_CACHE_SIZE, its due time passes, or close forces it. Each write first swaps the
 * active list under the item's lock, so producers keep appending to the other list while the
 * drained one goes to disk. createLogFile picks the target path before each write, starting a new
 * file per day and renaming a file once it reaches SINGLE_LOG_FILE_SIZE.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Text;
using FLogger4net.utils;
using FLogger4net.Constant;
using System.IO;


namespace FLogger4net.strategy
{
    /// <summary>
    /// 日志文件  
    /// </summary>
    public class LogFileItem
    {
        /// <summary>
        /// Category name, used as the key in logFileMap and as the base name of its .log files.
        /// </summary>
        public String logFileName = "";

        /// <summary>
        /// Path currently written to; an empty value makes createLogFile choose a new one.
        /// </summary>
        public String fullLogFileName = "";

        /// <summary>
        /// Running size of the current file, taken from the file's length when an existing file is
        /// reopened and raised by writeToFile's count after each write; compared with
        /// SINGLE_LOG_FILE_SIZE to decide rotation.
        /// </summary>
        public long currLogSize = 0L;

        /// <summary>
        /// 'A' or 'B' names the list that addLog appends to; flush flips it when it takes the other
        /// list to drain.
        /// </summary>
        public char currLogBuff = 'A';

        public List<StringBuilder> alLogBufA = new List<StringBuilder>();

        public List<StringBuilder> alLogBufB = new List<StringBuilder>();

        /// <summary>
        /// Milliseconds since 1970 UTC, set when the item is created and moved on by
        /// WRITE_LOG_INV_TIME at each write.
        /// </summary>
        public long nextWriteTime = 1000L;

        /// <summary>
        /// Day string of the folder holding the current file; a different day makes createLogFile
        /// open a new file.
        /// </summary>
        public string lastPCDate = "";

        /// <summary>
        /// UTF-8 bytes buffered since the last swap. It starts at 10 * 1024, which already meets
        /// the default SINGLE_LOG_CACHE_SIZE of 10240, so a new category is written on the next
        /// flush pass.
        /// </summary>
        public long currCacheSize = 10 * 1024L;
    }

    public class LogManager
    {
        /// <summary>
        /// 日志文件映射MAP
        /// </summary>
        ConcurrentDictionary<String, LogFileItem> logFileMap = new ConcurrentDictionary<String, LogFileItem>();
        /// <summary>
        /// 实例
        /// </summary>
        private static volatile LogManager instance = null;
        private static string strInstanceName = "";
        /// <summary>
        /// Milliseconds between timed writes of a category; the default is 1000.
        /// </summary>
        public static long WRITE_LOG_INV_TIME = CommUtil.getConfigByLong("WRITE_LOG_INV_TIME", 1 * 1000L);
        /// <summary>
        /// Size at which a file is renamed and a new one started; the default is 1048576.
        /// </summary>
        public static long SINGLE_LOG_FILE_SIZE = CommUtil.getConfigByLong("SINGLE_LOG_FILE_SIZE", 1024 * 1024L);
        /// <summary>
        /// Buffered bytes that make a category be written before its due time; the default is
        /// 10240.
        /// </summary>
        public static long SINGLE_LOG_CACHE_SIZE = CommUtil.getConfigByLong("SINGLE_LOG_CACHE_SIZE", 10 * 1024L);
        /// <summary>
        /// Ticks of 1970-01-01 UTC; subtract it from UTC ticks and divide by 10000 to get epoch
        /// milliseconds.
        /// </summary>
        static long Jan1st1970Ticks = new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc).Ticks;
        private static readonly object syncRoot = new object();
        bool bIsRun = true;

        /// <summary>
        /// 日志缓存管理者
        /// </summary>
        public LogManager()
        {
            
        }

        public static LogManager Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        // The second check under syncRoot stops two threads from each building an
                        // instance; the field is volatile, so a thread that skips the lock sees a
                        // fully built object.
                        if (instance == null)
                            instance = new LogManager();
                    }
                }

                return instance;
            }
        }

        /// <summary>
        /// The builder is stored as passed, not copied, until writeToFile drains it.
        /// </summary>
        public void addLog(String logFileName, StringBuilder logMsg)
        {
            LogFileItem logFileItem = null;
            //try sync get
            if (false == logFileMap.ContainsKey(logFileName))
            {
                // Creation is checked again under lock(this), so two threads adding the same new
                // name share one item.
                lock (this)
                {
                    if (false == logFileMap.ContainsKey(logFileName))
                    {
                        logFileItem = new LogFileItem();
                        logFileItem.logFileName = logFileName;
                        // The first timed write is one interval after creation: an item created at
                        // epoch millisecond T is due at T + 1000 by default.
                        logFileItem.nextWriteTime = (System.DateTime.UtcNow.Ticks - Jan1st1970Ticks) / 10000L + WRITE_LOG_INV_TIME;
                        logFileMap.TryAdd(logFileName, logFileItem);
                    }
                    else
                    {
                        logFileItem =  logFileMap[logFileName];
                    }
                }
            }
            else
            {
                logFileItem =  logFileMap[logFileName];
            }

            //cache log msg
            lock (logFileItem)
            {
                // The item's lock keeps this append and the byte count from interleaving with
                // flush's swap, so each message lands in the list that is still active.
                if (logFileItem.currLogBuff == 'A')
                {
                    logFileItem.alLogBufA.Add(logMsg);
                }
                else
                {
                    logFileItem.alLogBufB.Add(logMsg);
                }
                // Counts UTF-8 bytes rather than chars: a line of 20 ASCII characters adds 20, and
                // a line of 20 CJK characters adds 60.
                logFileItem.currCacheSize += Encoding.UTF8.GetBytes(logMsg.ToString()).Length;
            }

        }

        /// <summary>
        /// flush calls this right before each write, so the path follows the current day and size.
        /// </summary>
        private void createLogFile(LogFileItem lfi)
        {
            String pcDate = TimeUtil.getPCDate('-');

            //处理大小文件
            if (Directory.Exists(ConstantCLS.CFG_LOG_PATH))
            {
                if (Directory.Exists(ConstantCLS.CFG_LOG_PATH))
                {
                    Directory.CreateDirectory(ConstantCLS.CFG_LOG_PATH);
                }
            }

            // Rotation needs a known path and a size at or above the limit; with the default of
            // 1048576, a file counted at 1048600 is renamed on the next write.
            if (lfi.fullLogFileName != null && lfi.fullLogFileName.Length > 0 && lfi.currLogSize >= SINGLE_LOG_FILE_SIZE)
            {
                if (File.Exists(lfi.fullLogFileName))
                {
                    // The old file moves to name_yyyyMMdd_HHmmss.log in the folder of the day it
                    // was opened.
                    String tmpLogName = ConstantCLS.CFG_LOG_PATH + "/" + lfi.lastPCDate + "/" + lfi.logFileName + "_" + TimeUtil.getPCDate() + "_" + TimeUtil.getCurrTime() + ".log";
                    try
                    {
                        File.Move(lfi.fullLogFileName, tmpLogName);
                        MessageBox("日志已自动备份为 " + tmpLogName + "成功!");
                        // Clearing the path makes the block below open a fresh name.log. If Move
                        // throws, the path and size stay, so writing continues into the same file
                        // and rotation is tried again on the next pass.
                        lfi.fullLogFileName = "";
                        lfi.currLogSize = 0;
                    }
                    catch (Exception e)
                    {
                        MessageBox("日志已自动备份为 " + tmpLogName + "失败!"+e.ToString());
                    }
                }
            }

            //处理跨天
            if ( (lfi.fullLogFileName == null || lfi.fullLogFileName.Length <= 0 || !lfi.lastPCDate.Equals(pcDate)) )//only cross day
            {
                // A new path is set when none is known or the day has changed, in the form
                // CFG_LOG_PATH/day/name.log.
                String tmpDateOfDay = ConstantCLS.CFG_LOG_PATH + "/" + pcDate;
                if (!Directory.Exists(tmpDateOfDay))
                {
                    // CreateDirectory also creates CFG_LOG_PATH when that folder is missing.
                    Directory.CreateDirectory(tmpDateOfDay);
                }

                lfi.fullLogFileName = tmpDateOfDay + "/" + lfi.logFileName + ".log";

                lfi.lastPCDate = pcDate;

                if (File.Exists(lfi.fullLogFileName))
                {
                    FileInfo fi = new System.IO.FileInfo(lfi.fullLogFileName);
                    // Reusing an existing file, as after a restart on the same day, starts the
                    // size at the file's length, so rotation counts the earlier content.
                    lfi.currLogSize = fi.Length;
                }
                else
                {
                    // Creates the empty file and releases its handle before the writer opens it.
                    File.Create(lfi.fullLogFileName).Close();
                    lfi.currLogSize = 0;
                }
            }
        }

        private void MessageBox(object message)
        {
        }

        /// <summary>
        /// Appends each message with WriteLine and returns the sum of their StringBuilder lengths
        /// in chars, without line terminators.
        /// </summary>
        private int writeToFile(String sFullFileName, List<StringBuilder> sbLogMsg)
        {
            int sizeOfLog = 0;
            StreamWriter writer = new StreamWriter(sFullFileName, true);
            try
            {
                for (int i = 0; i < sbLogMsg.Count; i++)
                {
                    StringBuilder item = sbLogMsg[i];

                    writer.WriteLine(item.ToString());
                    sizeOfLog += item.Length;
                }
                writer.Close();
                // The list is emptied only after a successful write. After a failure its messages
                // stay and go out with the next batch drained from that list.
                sbLogMsg.Clear();
            }
            catch (Exception ioe)
            {
                throw new Exception("写日志出错" + ioe.ToString());
            }
            finally
            {
                if (writer != null)
                {
                    writer.Close();
                }
            }
            return sizeOfLog;
        }

        /// <summary>
        /// 关闭日志管理器
        /// </summary>
        public void close()
        {
            // The loop is stopped first, then a forced flush writes every category whatever its
            // size or due time.
            bIsRun = false;
            try
            {
                flush(true);
            }
            catch (Exception e)
            {
                Console.WriteLine("关闭日志服务错误..." + e.ToString());
                Console.WriteLine(Environment.StackTrace);
            }
        }

        /// <summary>
        /// 线程运行日志服务器
        /// </summary>
        public void run()
        {
            int loopIndex = 0;
            // Loops with no pause until close clears bIsRun; an exception in one pass does not end
            // the loop.
            while (bIsRun)
            {
                try
                {
                    flush(false);
                    //每100次循环读取一次配置
                    if (loopIndex++ % 100 == 0)
                    {
                        // Index 0 reloads on the first pass; resetting to 1 puts the next reload
                        // at index 100, which is 100 passes later, and keeps the counter small.
                        ConstantCLS.CFG_LOG_LEVEL = CommUtil.getConfigByString("LOG_LEVEL", "0,1,2,3,4");
                        loopIndex = 1;
                    }
                }
                catch (Exception e)
                {
                    MessageBox("开启日志服务错误..." + e.ToString());
                }
            }
        }

        private void flush(bool bIsForce)
        {
            // One pass at a time: the final flush of close() must not overlap the writer thread's
            // pass, or both could create and write the same file.
            lock (logFileMap)
            {
                // 要计算时，先将初始时间以世界协调时间 (UTC) 表示:  
                Int64 now = (System.DateTime.UtcNow.Ticks - Jan1st1970Ticks) / 10000L;
                // Enumerating the ConcurrentDictionary tolerates addLog inserting new categories
                // during the pass.
                foreach (KeyValuePair<String, LogFileItem> kv in logFileMap)
                {
                    LogFileItem lfi = kv.Value;
                    //缓存满、到时或强制时写入

                    if (SINGLE_LOG_CACHE_SIZE <= lfi.currCacheSize || lfi.nextWriteTime <= now || bIsForce)
                    {
                        // A category is written when its buffered bytes reach
                        // SINGLE_LOG_CACHE_SIZE, its due time has passed, or the call is forced;
                        // the next due time counts from this pass.
                        lfi.nextWriteTime = now + WRITE_LOG_INV_TIME;
                        List<StringBuilder> alLogBuf = null;
                        lock (lfi)
                        {
                            // Flipping currLogBuff and zeroing the byte count under the same lock
                            // that addLog takes sends new messages to the other list and counts
                            // them there.
                            if (lfi.currLogBuff == 'A')
                            {
                                alLogBuf = lfi.alLogBufA;
                                lfi.currLogBuff = 'B';
                            }
                            else
                            {
                                alLogBuf = lfi.alLogBufB;
                                lfi.currLogBuff = 'A';
                            }
                            lfi.currCacheSize = 0;
                        }
                        // Choosing the file and writing happen outside the item's lock, so addLog
                        // is not held up by disk work.
                        createLogFile(lfi);
                        int nWriteSize = writeToFile(lfi.fullLogFileName, alLogBuf);

                        // The added count feeds the next rotation check in createLogFile.
                        lfi.currLogSize += nWriteSize;
                    }

                }
            }
        }
    }
}
