/*
 * Holds the numeric log levels 0 to 4, a table from each level's code as a string to its printed
 * name, and settings read from configuration when the class is first used.
 */
using System.Collections;
using FLogger4net.utils;

namespace FLogger4net.Constant
{
    public class ConstantCLS
    {
        public const int DEBUG = 0;

        public const int INFO = 1;

        public const int WARN = 2;

        public const int ERROR = 3;
        public const int FATAL = 4;

        /// <summary>
        /// Comma-separated enabled level codes; writeLog tests a level by substring, and
        /// LogManager.run reloads this value.
        /// </summary>
        public static string CFG_LOG_LEVEL = CommUtil.getConfigByString("LOG_LEVEL", "0,1,2,3,4");
        public static string CFG_CHARSET_NAME = CommUtil.getConfigByString("CHARSET_NAME", "UTF-8");
        public static string CFG_LOG_PATH = CommUtil.getConfigByString("LOG_PATH", "Log");
        public static Hashtable LOG_DESC_MAP = new Hashtable() { { "0", "DEBUG" }, { "1", "INFO" }, { "2", "WARN" }, { "3", "ERROR" }, { "4", "FATAL" } };
    }

}
