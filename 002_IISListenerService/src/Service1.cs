/*
 * Stops IIS sites that have gone unused for maxHours and restarts them when someone requests them.
 * OnStart gathers the local IP addresses, reads maxHours and starts one shared HttpListener, then
 * launches two loops. SetListener stops idle sites, adds each stopped site's binding URLs as
 * listener prefixes and stops unused application pools. GetListener hands each incoming request to
 * Receive, which returns a self-reloading page and calls StartIIS; StartIIS removes that site's
 * prefixes, starts its pools and the site, and records the access in accessSize.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.ServiceProcess;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using WebAdmin = Microsoft.Web.Administration;

namespace IISListenerService
{
    public partial class Service1 : ServiceBase
    {

        public Service1()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 数据休眠时间
        /// </summary>
        static int maxHours = 5;//几小时未访问自动停止
        /// <summary>
        /// Milliseconds slept between passes of the monitoring loop.
        /// </summary>
        static int SleepMilliseconds = 10000;

        /// <summary>
        /// Records the last on-demand start of each site, keyed by site name. StartIIS adds or
        /// refreshes an entry, and SetListener keeps a site running while its entry is newer than
        /// maxHours. The code here only adds or updates entries and never removes them.
        /// </summary>
        public class AccessSize {
            public string name;
            public DateTime accessTime;

        }
        /// <summary>
        /// Shared by the monitor task and the thread-pool request handlers, which lock it while
        /// they go through it.
        /// </summary>
        static List<AccessSize> accessSize = new List<AccessSize>();

        /// <summary>
        /// One listener serves every stopped site. SetListener adds prefixes and StartIIS removes
        /// them, both inside lock (Listener).
        /// </summary>
        static readonly HttpListener Listener = new HttpListener();
        static List<string> ips = new List<string>();
        Task processingTask_GetListener;
        Task processingTask_SetListener;
        static bool runninglock = false;

        CancellationTokenSource cancelTokenSource = new CancellationTokenSource();
        /// <summary>
        /// Computed once when the type initializes: the log folder sits under the directory of the
        /// registered IISListener executable, and Logs creates it when it is missing.
        /// </summary>
        private static string logPath = GetWindowsServiceInstallPath("IISListener") + "\\log";

        /// <summary>
        /// 获取本地ips
        /// </summary>
        /// <returns></returns>
        List<string> GetIpAddresses()
        {
            string hostName = Dns.GetHostName();   //获取本机名
            IPHostEntry localhost = Dns.GetHostByName(hostName);    //方法已过期，可以获取IPv4的地址
            IPAddress localaddr = localhost.AddressList[0];

            List<string> ips = new List<string>();
            // The addresses keep DNS order, so ips[0] is the first address resolved for the host
            // name.
            foreach (IPAddress ip in localhost.AddressList)
            {
                ips.Add(ip.ToString());
            }
            // Logs the addresses, so the log shows which URLs GetSiteUrl will generate for
            // all-address bindings.
            Logs("本地IP：" + String.Join(",", ips));
            return ips;

        }
        protected override void OnStart(string[] args)
        {
            ips = GetIpAddresses();
            // TryParse sets maxHours to 0 when it fails, so the fallback is needed; for "abc"
            // TryParse returns false and maxHours ends up as 5. A valid "12" is kept as 12.
            if (ConfigurationSettings.AppSettings["maxHours"] == null || !int.TryParse( ConfigurationSettings.AppSettings["maxHours"], out maxHours))
                maxHours = 5;
            Listener.AuthenticationSchemes = AuthenticationSchemes.Anonymous;
            // The listener starts with no prefixes; SetListener adds them only for stopped sites.
            Listener.Start();
            // Runs the accept loop on a dedicated long-running thread so that it does not occupy a
            // pool thread.
            processingTask_GetListener = Task.Factory.StartNew(async () => await GetListener(), TaskCreationOptions.LongRunning);
            // Starts the monitoring loop, which ends only when an exception breaks out of it.
            processingTask_SetListener = Task.Factory.StartNew(SetListener, cancelTokenSource.Token);
            Logs("启动服务");
        }
        /// <summary>
        /// The midnight at which the duplicate-binding list is next rebuilt.
        /// </summary>
        public static DateTime lastAutoTime ;
        /// <summary>
        /// Monitoring loop. Rebuilds the duplicate-binding list once a day, then every
        /// SleepMilliseconds stops idle sites, listens on the addresses of stopped sites and stops
        /// pools that no running site uses.
        /// </summary>
        void SetListener(Object arg)
        {
            lastAutoTime = DateTime.Now;
            // Truncating to today's midnight makes the first pass rebuild the list. For a start at
            // 14:30, lastAutoTime becomes 00:00 that day, Now is later, and after the rebuild it
            // moves to the next midnight.
            lastAutoTime = new DateTime(lastAutoTime.Year, lastAutoTime.Month, lastAutoTime.Day);//每天执行一次
            // One ServerManager is reused for every pass; site and pool states and Stop calls all
            // go through it.
            WebAdmin.ServerManager serverManager = new WebAdmin.ServerManager();
            List<string> excludedSiteName = new List<string>();
            while (true)
            {
                if (DateTime.Now > lastAutoTime)
                {

                    lastAutoTime = lastAutoTime.AddDays(1);
                    //查出站点绑定信息 不能出现重复绑定
                    List<WebUrl> webUrls = new List<WebUrl>();
                    foreach (WebAdmin.Site site in serverManager.Sites)
                    {

                        // The URLs come in the same lowercased form that is added as listener
                        // prefixes, so identical bindings compare equal here.
                        List<string> listener = GetSiteUrl(site);


                        foreach (string url in listener)
                        {
                            bool isaddurl = true;
                            // Linear search for an existing entry. A matching URL increments count
                            // and appends the site name, comma-separated.
                            foreach (WebUrl web in webUrls) {
                                if (web.url.Equals(url))
                                {
                                    web.count += 1;
                                    web.name += "," + site.Name;
                                    isaddurl = false;
                                    break;
                                }
                            }
                            if (isaddurl)
                            {
                                webUrls.Add(new WebUrl() {
                                    name = site.Name,
                                    url = url,
                                    count = 1
                                });
                            }
                        }
                    }
                    //关闭重复代理的站点
                    excludedSiteName = new List<string>();
                    // Only URLs bound by more than one site matter. If sites A and B both bind
                    // port 80 with no host name, each expanded URL gets count 2 and name "A,B",
                    // and both sites are excluded until the next daily rebuild.
                    foreach (WebUrl url in webUrls) {
                        if (url.count > 1) {
                            Logs(url.url + " 出现了" + url.count + @"次 将取消代理监听");
                            Logs("    ->相关站点有" + url.name);
                            // Splitting the joined names may add a site more than once; IndexOf at
                            // 318 only checks presence, so repeats are harmless.
                            excludedSiteName.AddRange(url.name.Split(new char[] {','} ));
                        }
                    }
                }
                try
                {
                    //获取监听的站点
                    List<string> appPoolName = new List<string>();
                    foreach (WebAdmin.Site site in serverManager.Sites)
                    {
                        // Excluded sites are never stopped for idleness and are never listened
                        // for; only their running pools are protected.
                        if ( excludedSiteName.IndexOf(site.Name) > -1)
                        {
                            //该站点被取消监听; while it runs, its pools are kept like those of the
                            // other running sites.
                            if (site.State != WebAdmin.ObjectState.Stopped)
                                appPoolName.AddRange(site.Applications.Select(a => a.ApplicationPoolName));
                        }
                        else {
                            if (site.State != WebAdmin.ObjectState.Stopped)
                            {
                                // A site is stopped only if both checks below find no activity
                                // within maxHours.
                                bool isstop = true;
                                lock (accessSize)
                                foreach (AccessSize item in accessSize) {
                                    if (item.name.Equals(site.Name))
                                    {
                                        // With maxHours 5 at 12:00, an access at 08:00 is after
                                        // 07:00, so the site stays up. An access at 06:00 lets the
                                        // log check decide.
                                        if (DateTime.Now.AddHours(-maxHours) < item.accessTime)
                                        {
                                            isstop = false;
                                        }
                                        break;
                                    }
                                }
                                if (isstop) {
                                    //通过文件目录判断
                                    string LogFile = site.LogFile.Directory+ "\\W3SVC"+ site.Id;
                                    LogFile = System.Environment.ExpandEnvironmentVariables(LogFile);
                                    // A missing or empty log folder gives no evidence of idleness,
                                    // so the site is kept running.
                                    if( !Directory.Exists(LogFile))
                                        isstop = false;
                                    else
                                    {
                                        DirectoryInfo TheFolder = new DirectoryInfo( LogFile);
                                        FileInfo[] Files=TheFolder.GetFiles();
                                        if (Files.Count() < 1)
                                            isstop = false;
                                        //遍历文件  文件的创建时间 或者修改时间是否是maxHours以 往前
                                        else {
                                            foreach (FileInfo item in Files)
                                            {
                                                // Any log file written within maxHours keeps the
                                                // site running; the site is stopped only when every
                                                // file is older.
                                                if (DateTime.Now.AddHours(-maxHours) < item.LastWriteTime) {
                                                    isstop = false;
                                                    break;
                                                }

                                            }
                                        }


                                    }

                                }
                                if(isstop)
                                {
                                    Logs("关闭" +  maxHours + "小时未用站点:" + site.Name);
                                    // Once stopped, the site falls into the stopped branch below
                                    // in this same pass, so its URLs are listened on without
                                    // waiting for another cycle.
                                    site.Stop();

                                }
                                    
                            }
                            //站点关闭检查绑定的url将其监听起来; under the lock that StartIIS holds
                            // from removing a site's prefixes until the site has started.
                            lock (Listener)
                            if (site.State == WebAdmin.ObjectState.Stopped)
                            {
                                List<string> listener = GetSiteUrl(site);
                                // GetSiteUrl returns an empty list rather than null, including
                                // when reading the bindings failed, so this only logs and the loop
                                // adds nothing.
                                if (listener == null || listener.Count<1)
                                    Logs("无绑定站点:" + site.Name);
                                foreach (string url in listener)
                                {
                                    //判断是否被监听了
                                    List<string> prefixes = Listener.Prefixes.ToList();
                                    // Compares against the current prefixes so the same URL is not
                                    // added twice, since repeated passes see the same stopped
                                    // site.
                                    if (prefixes.IndexOf (url ) <0)
                                    {
                                        Logs("代理:" + site.Name + " 监听:" + url);
                                        try
                                        {
                                            // A failure is caught per URL, so an invalid or
                                            // conflicting prefix does not keep the site's other
                                            // URLs from being added.
                                            Listener.Prefixes.Add(url);
                                            Logs("          -->OK [" + Listener.Prefixes.Count() + "]");
                                        }
                                        catch (Exception ex)
                                        {
                                            Logs("          -->Error:" + ex.Message);

                                        }


                                    }
                                }

                            }
                            else {
                                //站点在启动中 将其使用的应用程序池取出来
                                foreach (WebAdmin.Application applications in site.Applications)
                                {
                                    // Pools of running sites are collected so the sweep below
                                    // keeps them.
                                    appPoolName.Add(applications.ApplicationPoolName);
                                }
                            }

                        }

                    }
                    //回收并关闭没有使用的站点线程池
                    foreach (WebAdmin.ApplicationPool pool in serverManager.ApplicationPools)
                    {
                        // Started pools that no running site uses are stopped. A pool shared by a
                        // running site and a stopped one stays up; a pool used only by stopped
                        // sites is recycled and stopped.
                        if (appPoolName.IndexOf(pool.Name) == -1 && pool.State == WebAdmin.ObjectState.Started)
                        {
                            Logs("回收并关闭线程池:" + pool.Name);
                            pool.Recycle();
                            pool.Stop();
                        }
                    }


                }
                catch (Exception ex)
                {
                    // Any exception during a pass ends the monitoring loop for good. The accept
                    // loop keeps running, but idle sites are no longer stopped and no new prefixes
                    // are added.
                    Logs("服务出错停止运行:" + ex.Message);
                    Logs("停止运行");
                    break;
                }
                // Waits SleepMilliseconds (10 seconds by default) between passes.
                Thread.Sleep(SleepMilliseconds);
            }

        }

        private async Task GetListener()
        {
            while (true)
            {
                // This call is not guarded, so an exception from it, such as after OnStop aborts
                // the listener, ends the accept loop.
                var context = await Listener.GetContextAsync();
                Logs("检测到访问:" + context.Request.Url);
                // Each request is handled on the thread pool so that writing the reply and
                // starting the site do not hold up accepting the next request.
                ThreadPool.QueueUserWorkItem(Receive, context);
            }
        }
        protected override void OnStop()
        {
            try
            {
                // Abort closes the listener at once and drops any requests still queued.
                Listener.Abort();
                this.cancelTokenSource.Cancel();
                this.cancelTokenSource.Dispose();
            }
            catch (Exception ex) {
                Logs(ex.Message);
            }

            Logs("停止服务");

        }
        private static void Receive(object o)
        {
            runninglock = true;//不能同时启动多个站点
            try
            {
                try
                {
                    HttpListenerContext context = (HttpListenerContext)o;
                    string url = context.Request.Url.Scheme + "://" + context.Request.Url.Host + ":" + context.Request.Url.Port + "/";
                    url = url.Replace("0.0.0.0", ips[0]);
                    url = url.Replace("localhost",  ips[0]); //此处获取会出现错误
                                                                                   //输出信息到网页上
                    try
                    {
                        context.Response.StatusCode = 200;
                        // Reads the request body to the end before writing the reply; the content
                        // itself is not used.
                        Stream stream = context.Request.InputStream;
                        StreamReader sr = new StreamReader(stream, Encoding.UTF8);
                        String s = sr.ReadToEnd();
                        context.Response.AddHeader("Content-type", "text/html");
                        using (StreamWriter swrite = new StreamWriter(context.Response.OutputStream, Encoding.UTF8))
                        {
                            // The page counts down from 5 once a second and then reloads; by then
                            // the site has usually started and answers the reload itself.
                            swrite.WriteLine("<html><head><meta http-equiv=\"Content-Type\" content=\"text/html; charset=utf-8\"/><title>正在试图启动站点，请重新访问</title></head><body>");
                            swrite.WriteLine("<div style=\"height:20px;color:blue;text-align:center;\"></div>");
                            swrite.WriteLine("<p>正在试图启动站点，<a id ='sec'>5</a> 秒后 <a href =''>刷新</a></p>");
                            swrite.WriteLine("</div>");
                            swrite.WriteLine("<script>");
                            swrite.WriteLine(@"
var sec=5;
function ChangeTime(){
	document.getElementById('sec').innerHTML=sec;
    sec--;
    if (sec < 0)
    {
        location.reload();
    }
    else
    {
        setTimeout(ChangeTime, 1000);
    }
}
ChangeTime(); ");
                            swrite.WriteLine("</script>");
                            swrite.WriteLine("</body></html>");
                        }
                        // The reply is closed before StartIIS runs, so the browser is not kept
                        // waiting while the pools and site start.
                        context.Response.Close();
                        Logs(  "响应成功");
                    }
                    catch (Exception ex)
                    {
                        Logs( "响应失败:" + ex.Message);
                    }
                    // Lowercasing matches the URLs GetSiteUrl produces, which are all lowercased.
                    StartIIS(url.ToLower());
                }
                catch (Exception ex) {
                    Logs("处理数据错误:" + ex.Message);
                }

            }
            finally
            {
                runninglock = false;

            }
        }
        private static List<string>  GetSiteUrl(WebAdmin.Site site) {
            //http://*:8888/  http://managers:880/
            List<string> arr = new List<string>();
            try
            {
                foreach (WebAdmin.Binding binding in site.Bindings)
                {
                    // Only protocols that start with "http" are kept, so both http and https
                    // bindings count.
                    if (binding.Protocol.ToLower().IndexOf("http") == 0)
                    {
                        if (String.IsNullOrEmpty(binding.Host))
                        {
                            // A binding with no host name on all addresses or on loopback becomes
                            // one URL per local address: with two local addresses, port 8888 gives
                            // two URLs that differ only in the address.
                            if (binding.EndPoint.Address == null || binding.EndPoint.Address.ToString().Equals("0.0.0.0") || binding.EndPoint.Address.ToString().Equals("127.0.0.1"))
                            {
                                foreach (var item in ips)
                                {
                                    arr.Add((binding.Protocol + @"://" + item + ":" + binding.EndPoint.Port + "/").ToLower());
                                }
                            }
                            else
                            {
                                arr.Add((binding.Protocol + @"://" + binding.EndPoint.Address + ":" + binding.EndPoint.Port + "/").ToLower());
                            }
                        }
                        else
                        {
                            // A host-name binding uses the host name instead of an address, so
                            // requests must use that name to match.
                            arr.Add((binding.Protocol + @"://" + binding.Host + ":" + binding.EndPoint.Port + "/").ToLower());
                        }




                    }
                }


            }
            catch (Exception ex) {
                // On an exception it logs the error and returns the URLs gathered so far.
                Logs("GetSiteUrl:"+site.Name + ex.Message);
            }
            return arr;

        }
        /// <summary>
        /// 根据url启动IIS
        /// </summary>
        /// <param name="url"></param>
        private static void StartIIS(String url)
        {
            try
            {
                //计算启动的IIS

                WebAdmin.ServerManager serverManager = new WebAdmin.ServerManager();
                //站点
                foreach (WebAdmin.Site site in serverManager.Sites)
                {
                    if (site.State == WebAdmin.ObjectState.Stopped)
                    {
                        List<string> arr = GetSiteUrl(site);
                        if (arr.IndexOf(url) > -1)
                        {
                            //修改最近访问时间
                            bool isadd = true;
                            // Refreshing the access time under the lock resets the idle clock, so
                            // SetListener's first check will not stop this site for maxHours.
                            lock (accessSize)
                            {
                                foreach (AccessSize item in accessSize)
                                {
                                    if (item.name.Equals(site.Name))
                                    {
                                        isadd = false;
                                        item.accessTime = DateTime.Now;
                                    }
                                }
                                if (isadd) accessSize.Add(new AccessSize() { name = site.Name, accessTime = DateTime.Now });
                            }
                            //移除监听
                            Logs("关闭监听并启动:" + site.Name);
                            try
                            {
                                lock (Listener)
                                {
                                    // Removing the prefixes means the listener no longer answers
                                    // this site's addresses. Remove is called for each generated
                                    // URL, even those that were never added at 393.
                                    foreach (string stmp in arr)
                                    {
                                        Listener.Prefixes.Remove(stmp);
                                    }
                                    foreach (WebAdmin.Application webapp in site.Applications)
                                    {
                                        //先启动 线程池
                                        if (serverManager.ApplicationPools[webapp.ApplicationPoolName].State != WebAdmin.ObjectState.Started && serverManager.ApplicationPools[webapp.ApplicationPoolName].State != WebAdmin.ObjectState.Starting)
                                        {
                                            serverManager.ApplicationPools[webapp.ApplicationPoolName].Start();
                                        }

                                    }
                                    site.Start();
                                }
                                Logs("          -->OK");
                            }
                            catch (Exception ex) {
                                Logs("          -->Error:" + ex.Message);
                            }
                            break;

                        }
                    }


                }
            }
            catch (Exception ex)
            {
                Logs("启动失败:"+ex.Message);
            }
            finally {
            }
        }
		#region 日志相关
        /// <summary>
        /// 写日志
        /// </summary>
        /// <param name="str"></param>
        private static void Logs(string str)
        {
            try
            {

                string date = DateTime.Now.ToString("yyyy-MM-dd");

                string logFilepath = logPath;
                if (!Directory.Exists(logFilepath))
                {
                    Directory.CreateDirectory(logFilepath);

                }
                logFilepath = logFilepath + @"\" + date + @".log";
                if (!File.Exists(logFilepath))
                {
                    FileStream fs = new FileStream(logFilepath, FileMode.Create, FileAccess.Write);
                    StreamWriter m_streamWriter = new StreamWriter(fs, Encoding.GetEncoding("GB2312"));
                    long pos = fs.Length;
                    // The file was just created and is empty, so this seek leaves the position at
                    // 0.
                    fs.Seek(pos, SeekOrigin.End);

                    m_streamWriter.WriteLine("[" + DateTime.Now.ToString("F") + "]：" + str);
                    m_streamWriter.Close();
                    fs.Close();
                }
                else
                {
                    FileStream fs = new FileStream(logFilepath, FileMode.Open, FileAccess.Write);
                    StreamWriter m_streamWriter = new StreamWriter(fs, Encoding.GetEncoding("GB2312"));
                    long pos = fs.Length;
                    // Seeking to the current length appends to the day's existing file instead of
                    // overwriting it.
                    fs.Seek(pos, SeekOrigin.Begin);

                    m_streamWriter.WriteLine("[" + DateTime.Now.ToString("F") + "]：" + str);
                    m_streamWriter.Close();
                    fs.Close();
                }
            }
            catch (Exception)
            {
            }

        }
        /// <summary>
        /// 通过服务名获取安装路径
        /// </summary>
        /// <param name="ServiceName"></param>
        /// <returns></returns>
        public static string GetWindowsServiceInstallPath(string ServiceName)
        {
            // Reads the service's ImagePath from the registry, strips the quotes and returns the
            // executable's directory. The same lookup is used by Program and by logPath.
            string sPath = @"SYSTEM\CurrentControlSet\Services\" + ServiceName;
            string servicePath = Registry.LocalMachine.OpenSubKey(sPath).GetValue("ImagePath").ToString();
            servicePath = servicePath.Replace("\"", string.Empty); //替换路径去掉字符串中的引号
            System.IO.FileInfo file = new System.IO.FileInfo(servicePath);
            return file.Directory.ToString();
        }
		#endregion
    }

}
