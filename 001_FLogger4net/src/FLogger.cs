using System;
using System.Linq;
using System.Text;
using FLogger4net.strategy;
using FLogger4net.utils;
using FLogger4net.Constant;

namespace FLogger4net
{
    /// <summary>
    /// 可以自动分割的C#日志工具：线程安全，日志缓存，单例用法；支持日志分类，根据日志大小自动分割
    /// </summary>
    public class FLogger
    {
        /// <summary>
        /// Lock object for the double-checked creation of the single FLogger instance.
        /// </summary>
        private static readonly object syncRoot = new object();
        private static FLogger instance;
        

        /// <summary>
        /// 获取Logger实例
        /// </summary>
        public static FLogger getInstance()
        {
             // Unlocked first check keeps the common path cheap; the second check under the lock
             // stops two threads that both saw null from each creating a logger.
             if (instance == null)
             {  
                lock (syncRoot)
                {
                    if (instance == null)
                    {
                        instance = new FLogger();
                    }   
                }  
            }  
            return instance; 
        }

        /// <summary>
        /// 启动日志服务
        /// </summary>
        public FLogger()
        {
            // Every FLogger construction starts another thread running the same shared LogManager
            // loop, so the singleton accessor is the way to keep to one writer thread.
            System.Threading.Thread t = new System.Threading.Thread(logManager.run);
            // A background thread lets the program end with its own threads; what is still
            // buffered then is written by close() as the process exits.
            t.IsBackground = true;
            t.Start();
            AppDomain.CurrentDomain.ProcessExit += (sender, e) => close();
        }

        /// <summary>
        /// Static and shared by all FLogger instances, so every logger feeds the same category
        /// buffers.
        /// </summary>
        static LogManager logManager = LogManager.Instance;
        #region 日志实时写接口
        /// <summary>
        /// 写debug日志
        /// </summary>
        /// <param name="logMsg"></param>
        public void debug(String logMsg)
        {
            // The first argument is the log category, which names the file the message goes to
            // (for example debug.log).
            writeLog("debug", ConstantCLS.DEBUG, logMsg);
        }

        /// <summary>
        /// 写info日志
        /// </summary>
        public void info(String logMsg)
        {
            writeLog("info", ConstantCLS.INFO, logMsg);
        }

        /// <summary>
        /// 写warn日志
        /// </summary>
        public void warn(String logMsg)
        {
            writeLog("warn", ConstantCLS.WARN, logMsg);
        }

        /// <summary>
        /// 写error日志
        /// </summary>
        public void error(String logMsg)
        {
            writeLog("error", ConstantCLS.ERROR, logMsg);
        }

        /// <summary>
        /// 写fatal日志
        /// </summary>
        public void fatal(String logMsg)
        {
            writeLog("fatal", ConstantCLS.FATAL, logMsg);
        }
        #endregion

        #region 日志缓存接口
        /// <summary>
        /// 写日志
        /// </summary>
        public void writeLog(int level, String logMsg)
        {
            // The category is the level's name in lower case, as the level methods use; a level
            // missing from LOG_DESC_MAP gives an empty name and is left to the LOG_LEVEL filter.
            writeLog(Convert.ToString(ConstantCLS.LOG_DESC_MAP[level.ToString()]).ToLower(), level, logMsg);
        }

        /// <summary>
        /// 写日志
        /// </summary>
        public void writeLog(String logFileName, int level, String logMsg)
        {
            // A null message is dropped silently rather than throwing.
            if (logMsg == null)
            {
                return;
            }

            // A substring test on the comma list: with LOG_LEVEL "1,3" level 1 passes and level 0
            // is dropped. It only holds while levels stay single digits.
            if (ConstantCLS.CFG_LOG_LEVEL.IndexOf(level + "") < 0)
            {
                return;
            }

            // Capacity is the message length plus 100 for the prefix, so appends rarely force a
            // resize.
            StringBuilder sbLogMsg = new StringBuilder(logMsg.Length + 100);
            sbLogMsg.Append("[");
            // The level must be a key in LOG_DESC_MAP; any other level yields a null lookup and an
            // empty tag.
            sbLogMsg.Append(ConstantCLS.LOG_DESC_MAP[level.ToString()]);
            sbLogMsg.Append("] ");
            sbLogMsg.Append(TimeUtil.getFullDateTime());
            sbLogMsg.Append(" [");
            // Thread.Name is null for unnamed threads, which leaves the brackets empty.
            sbLogMsg.Append(System.Threading.Thread.CurrentThread.Name);
            sbLogMsg.Append("] ");
            sbLogMsg.Append(logMsg);
            sbLogMsg.Append("\n");

            // Queued only; the background thread writes it to disk later, so a crash can lose
            // buffered lines.
            logManager.addLog(logFileName, sbLogMsg);

            // ERROR and FATAL lines are also echoed to the console right away, without waiting for
            // the buffer flush.
            if (ConstantCLS.ERROR == level || ConstantCLS.FATAL == level)
            {
                try
                {
                    Console.WriteLine(CommUtil.GetBytesOfString(ConstantCLS.CFG_CHARSET_NAME, sbLogMsg.ToString()));
                    
                }
                catch (Exception se)
                {
                    Console.WriteLine(CommUtil.getExpStack(se));
                }
            }
        }

        #endregion
        /// <summary>
        /// 关闭缓存，将缓存的日志落地写到磁盘
        /// </summary>
        private void close()
        {
            logManager.close();
        }
    }
}
