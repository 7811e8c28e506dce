/*
 * Runs Service1 in-process against a generated applicationHost.config of five loopback sites, then
 * checks the IIS state it leaves and the replies it gives. ServiceFixture writes the config, log
 * files with chosen ages and the service's registry image path, starts the service once for all
 * tests, and waits until its log names the unused pool. The tests read site and pool states
 * through ServerManager and request stopped sites' ports, expecting the wait page and a later
 * start. Disposing the fixture stops the service.
 */
using Microsoft.Web.Administration;
using Microsoft.Win32;
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Xunit;

namespace IISListenerService.Tests
{
    /// <summary>
    /// Service1 started as mono-service starts it, over a stand-in config of sites on loopback:
    /// A stopped; B with old logs; C and D sharing a binding; F with a recent log; PoolE unused.
    /// </summary>
    public class ServiceFixture : IDisposable
    {
        /// <summary>
        /// Wraps OnStart and OnStop as public calls; Start passes an empty argument array.
        /// </summary>
        class Service : Service1
        {
            public void Start() => OnStart(new string[0]);
            public void End() => OnStop();
        }

        static readonly string Dir = AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>
        /// Today's service log, in the log folder beside the test binaries.
        /// </summary>
        static readonly string LogFile = Path.Combine(Dir, "log", DateTime.Now.ToString("yyyy-MM-dd") + ".log");
        readonly Service _service;

        public ServiceFixture()
        {
            // Deleting it first means Log sees only lines from this run.
            if (File.Exists(LogFile))
                File.Delete(LogFile);
            // Writing under HKEY_LOCAL_MACHINE needs administrator rights; the image path points
            // at the test output folder.
            Registry.SetValue(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services\IISListener", "ImagePath", Path.Combine(Dir, "IISListenerService.exe"));
            // Sites B, C and D get a log last written ten hours ago; F gets one written now, which
            // keeps it running.
            foreach (var id in new[] { 2, 3, 4 })
                WriteLog(id, DateTime.Now.AddHours(-10));
            WriteLog(5, DateTime.Now);
            File.WriteAllText(Path.Combine(Dir, "applicationHost.config"), "<configuration><system.applicationHost><applicationPools>"
                + "<add name='PoolA' state='Stopped'/><add name='PoolB'/><add name='PoolC'/><add name='PoolF'/><add name='PoolE'/></applicationPools><sites>"
                + Site("A", 1, "Stopped", 18081, "PoolA") + Site("B", 2, "Started", 18082, "PoolB") + Site("C", 3, "Started", 18083, "PoolC")
                + Site("D", 4, "Started", 18083, "PoolC") + Site("F", 5, "Started", 18085, "PoolF")
                + "</sites></system.applicationHost></configuration>");
            _service = new Service();
            _service.Start();
            // Blocks until the log names PoolE, which the tests take as the end of the service's
            // first pass.
            WaitFor(() => Log().Contains("回收并关闭线程池:PoolE"));
        }

        static string Site(string name, int id, string state, int port, string pool)
        {
            return $"<site name='{name}' id='{id}' state='{state}'><application path='/' applicationPool='{pool}'/>"
                + $"<bindings><binding protocol='http' bindingInformation='127.0.0.1:{port}:'/></bindings><logFile directory='logs'/></site>";
        }

        static void WriteLog(int siteId, DateTime written)
        {
            // Follows the IIS per-site folder name, W3SVC followed by the site id, under that logs
            // folder.
            var file = Path.Combine(Dir, "logs", "W3SVC" + siteId, "u_ex.log");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, "GET /");
            // The last write time is set after writing, because writing would otherwise reset it
            // to now.
            File.SetLastWriteTime(file, written);
        }

        public static string Log()
        {
            // The service log is read as GB2312; a missing file reads as empty, so WaitFor can
            // poll before the file exists.
            return File.Exists(LogFile) ? File.ReadAllText(LogFile, Encoding.GetEncoding("GB2312")) : "";
        }

        /// <summary>Waits up to 20 s, a little more than two passes of the monitor loop.</summary>
        public static void WaitFor(Func<bool> condition)
        {
            // Up to forty checks, half a second apart; the final assert fails the test if the
            // condition never held.
            for (int i = 0; i < 40 && !condition(); i++)
                Thread.Sleep(500);
            Assert.True(condition());
        }

        public void Dispose()
        {
            _service.End();
        }
    }

    public class ServiceTests : IClassFixture<ServiceFixture>
    {
        /// <summary>
        /// A new ServerManager for each call, so every state is read fresh and not from an earlier
        /// snapshot.
        /// </summary>
        static ObjectState SiteState(string name) => new ServerManager().Sites.Find(site => site.Name == name).State;
        static ObjectState PoolState(string name) => new ServerManager().ApplicationPools[name].State;

        static string Get(int port)
        {
            using (var client = new WebClient { Encoding = Encoding.UTF8 })
                return client.DownloadString($"http://127.0.0.1:{port}/");
        }

        [Fact]
        public void Request_to_a_stopped_site_answers_the_wait_page_and_starts_the_site_and_its_pool()
        {
            // The wait page comes back at once while the site and its pool start, so WaitFor polls
            // until both report Started.
            Assert.Contains("正在试图启动站点", Get(18081));
            ServiceFixture.WaitFor(() => SiteState("A") == ObjectState.Started && PoolState("PoolA") == ObjectState.Started);
        }

        [Fact]
        public void Site_with_only_old_log_files_is_stopped_and_listened_for_while_a_recent_one_runs()
        {
            // The first pass stopped B, whose logs are ten hours old, and kept F, whose log is
            // fresh; a request on B's port then starts B again.
            Assert.Equal(ObjectState.Stopped, SiteState("B"));
            Assert.Equal(ObjectState.Started, SiteState("F"));
            Assert.Contains("正在试图启动站点", Get(18082));
            ServiceFixture.WaitFor(() => SiteState("B") == ObjectState.Started);
        }

        [Fact]
        public void Sites_sharing_a_binding_are_left_running_with_their_pool()
        {
            // C and D share a binding and are left started despite their old logs, and so is their
            // pool.
            Assert.Equal(ObjectState.Started, SiteState("C"));
            Assert.Equal(ObjectState.Started, SiteState("D"));
            Assert.Equal(ObjectState.Started, PoolState("PoolC"));
        }

        [Fact]
        public void Started_pool_that_no_running_site_uses_is_stopped_and_logged()
        {
            // PoolE is polled until it stops, while PoolF, used by the running site F, stays
            // started.
            ServiceFixture.WaitFor(() => PoolState("PoolE") == ObjectState.Stopped);
            Assert.Equal(ObjectState.Started, PoolState("PoolF"));
            Assert.Contains("启动服务", ServiceFixture.Log());
        }
    }
}
