/*
 * Appends timestamped lines to the file named by the LogFile app setting, lets one writer at a
 * time in through a shared lock, and swallows every error so logging never breaks its caller.
 */
using System;
using System.Configuration;
using System.IO;
using System.Web.Hosting;

public class LogWriter
{
    private static object objLock = new object();

    public static void WriteLog(string message)
    {
        try
        {
            string strPath = HostingEnvironment.MapPath(ConfigurationManager.AppSettings["LogFile"]);
            lock (objLock)
            {
                File.AppendAllText(strPath, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "  " + message + Environment.NewLine);
            }
        }
        catch
        {
        }
    }
}
