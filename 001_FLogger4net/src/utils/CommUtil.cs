/*
 * Reads settings and converts text for the logger. getConfig reads the attribute keyName of the
 * Root element in FloggerCFG.xml, resolved from the working directory, when that file exists, and
 * reads the appSettings entry otherwise. The file is loaded again on every call, so later reloads
 * see its edits. getConfigByString and getConfigByLong trim the value and fall back to the default
 * when it is null or empty.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Xml;
using System.Collections;
using System.Configuration;
using FLogger4net.Constant;

namespace FLogger4net.utils
{
    public class CommUtil
    {
        public static String getConfigByString(String keyName, String defaultValue)
        {
            String tmp = getConfig(keyName);
            if (tmp != null && tmp.Length > 0)
            {
                return tmp.Trim();
            }

            return defaultValue;
        }
        public static System.Byte[] StringToBytes(System.String str)
        {
            if ((str == null) || (str.Length == 0))
                return new byte[0];
            try
            {
                // Encodes with CFG_CHARSET_NAME; the method returns an empty array for null or
                // empty input, and null when encoding fails.
                return System.Text.Encoding.GetEncoding(ConstantCLS.CFG_CHARSET_NAME).GetBytes(str);
            }
            catch (System.Exception se)
            {
                MessageBox("字符串转换为字节数组错误..." + se.ToString());
            }
            return null;
        }
        /// <summary>
        /// 根源字符串获取字节并转换为字符
        /// </summary>
        public static string GetBytesOfString(string sType, string strSource)
        {
            Byte[] bytes = null;
            // Only UTF8, UTF-8 and ASCII are handled; any other name leaves bytes null, and
            // GetString then throws, which the caller catches.
            switch (sType)
            {
                case "UTF8":
                case "UTF-8":
                    bytes = Encoding.UTF8.GetBytes(strSource);
                    break;
                case "ASCII":
                    bytes = Encoding.ASCII.GetBytes(strSource);
                    break;
            }
            // Decodes with the platform default encoding; for ASCII, characters outside that range
            // have already become '?'.
            return Encoding.Default.GetString(bytes);
        }

        private static void MessageBox(string message)
        {
        }

        public static long getConfigByLong(String keyName, long defaultValue)
        {
            String tmp = getConfig(keyName);
            if (tmp != null && tmp.Length > 0)
            {
                // A value that is not a whole number makes long.Parse throw a FormatException.
                return long.Parse(tmp.Trim());
            }
            return defaultValue;
        }
        private static Hashtable propsMap = new Hashtable();
        private static String getConfig(String keyName) {
            String configFile = "FloggerCFG.xml";
            if (File.Exists(configFile))
            {
                XmlDocument xml = new XmlDocument();
                xml.XmlResolver = null;
                xml.Load(configFile);
                XmlNode root = xml.SelectSingleNode("Root");
                // GetAttribute gives an empty string for a missing attribute, which the callers
                // treat as unset; while the file exists, AppSettings is not consulted.
                return ((XmlElement)root).GetAttribute(keyName);
            }
            return ConfigurationManager.AppSettings[keyName];
        }
        public static String getExpStack(Exception e)
        {
            MemoryStream ms = new MemoryStream();
            StreamWriter sw = new StreamWriter(ms);

            sw.Write(e.ToString());
            sw.Flush();
            // Flush pushes the writer's buffered text into the stream before its bytes are read
            // back.
            return Encoding.UTF8.GetString(ms.ToArray());
        }
    }
}
