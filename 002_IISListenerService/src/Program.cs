/*
 * Runs the IISListener Windows service by passing a single Service1 instance to ServiceBase.Run.
 * If start-up throws, it appends the exception message with a timestamp to log\error.log. That log
 * folder sits beside the executable that the registry lists for the IISListener service, which
 * GetWindowsServiceInstallPath looks up.
 */
using System;
using System.IO;
using System.ServiceProcess;
using System.Text;

namespace IISListenerService
{
    static class Program
    {
        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        static void Main()
        {
            try
            {
                ServiceBase[] ServicesToRun;
                ServicesToRun = new ServiceBase[]
                {
                new Service1()
                };
                // Blocks while the service runs and returns once the service control manager has
                // stopped it.
                ServiceBase.Run(ServicesToRun);


            }
            catch (Exception ex)
            {
                // Each start-up failure is appended to error.log; this throws if the log folder
                // does not yet exist.
                FileStream fs = new FileStream( GetWindowsServiceInstallPath("IISListener") +"\\log\\error.log", FileMode.OpenOrCreate, FileAccess.Write);
                StreamWriter m_streamWriter = new StreamWriter(fs, Encoding.GetEncoding("GB2312"));
                // OpenOrCreate leaves the position at 0, so seeking to the current length appends
                // instead of overwriting older entries.
                long pos = fs.Length;
                fs.Seek(pos, SeekOrigin.Begin);

                m_streamWriter.WriteLine("[" + DateTime.Now.ToString("F") + "]：" + ex.Message);
                m_streamWriter.Close();
                fs.Close();

            }
        }
        /// <summary>
        /// 通过服务名获取安装路径
        /// </summary>
        /// <param name="ServiceName"></param>
        /// <returns></returns>
        public static string GetWindowsServiceInstallPath(string ServiceName)
        {
            string sPath = @"SYSTEM\CurrentControlSet\Services\" + ServiceName;
            // ImagePath holds the service executable's command line. After the quotes are
            // stripped, its directory is returned, so "C:\Svc\App.exe" in quotes gives C:\Svc.
            string servicePath = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(sPath).GetValue("ImagePath").ToString();
            servicePath = servicePath.Replace("\"", string.Empty); //替换路径去掉字符串中的引号
            System.IO.FileInfo file = new System.IO.FileInfo(servicePath);
            return file.Directory.ToString();
        }
    }
}
