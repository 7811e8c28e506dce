// Stand-in for IIS's Microsoft.Web.Administration, a host these machines lack: the members the IIS
// listener calls, over an applicationHost.config-style XML file whose path the appSetting
// "applicationHostConfig" gives; it and the sites' log folders are relative to the program's
// folder. It serves no site: Start and Stop only write the new state to the file at once, and
// State is read from it each time, so every ServerManager, and whoever reads the file, sees the
// same state.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml.Linq;

namespace Microsoft.Web.Administration
{
    public enum ObjectState
    {
        Starting,
        Started,
        Stopping,
        Stopped,
        Unknown
    }

    public class ServerManager
    {
        static readonly object FileLock = new object();
        static readonly string ConfigPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigurationManager.AppSettings["applicationHostConfig"]);

        public ServerManager()
        {
            var host = Load().Root.Element("system.applicationHost");
            Sites = host.Element("sites").Elements("site").Select(e => new Site(e)).ToList();
            ApplicationPools = new ApplicationPoolCollection();
            ApplicationPools.AddRange(host.Element("applicationPools").Elements("add").Select(e => new ApplicationPool((string)e.Attribute("name"))));
        }

        public List<Site> Sites { get; }
        public ApplicationPoolCollection ApplicationPools { get; }

        static XDocument Load()
        {
            lock (FileLock)
                return XDocument.Load(ConfigPath);
        }

        /// <summary>The element named name in the collection (sites, applicationPools) of the file.</summary>
        static XElement Find(XDocument config, string collection, string name)
        {
            return config.Root.Element("system.applicationHost").Element(collection).Elements().First(e => (string)e.Attribute("name") == name);
        }

        internal static ObjectState GetState(string collection, string name)
        {
            return (ObjectState)Enum.Parse(typeof(ObjectState), (string)Find(Load(), collection, name).Attribute("state") ?? "Started");
        }

        internal static ObjectState SetState(string collection, string name, ObjectState state)
        {
            lock (FileLock)
            {
                var config = XDocument.Load(ConfigPath);
                Find(config, collection, name).SetAttributeValue("state", state);
                config.Save(ConfigPath);
            }
            return state;
        }
    }

    /// <summary>A site or an application pool: a named element of the file with a state.</summary>
    public abstract class StatefulElement
    {
        readonly string _collection;

        protected StatefulElement(string collection, string name)
        {
            _collection = collection;
            Name = name;
        }

        public string Name { get; }
        public ObjectState State => ServerManager.GetState(_collection, Name);
        public ObjectState Start() => ServerManager.SetState(_collection, Name, ObjectState.Started);
        public ObjectState Stop() => ServerManager.SetState(_collection, Name, ObjectState.Stopped);
    }

    public class Site : StatefulElement
    {
        internal Site(XElement site) : base("sites", (string)site.Attribute("name"))
        {
            Id = (long)site.Attribute("id");
            Bindings = site.Element("bindings").Elements("binding").Select(b => new Binding((string)b.Attribute("protocol"), (string)b.Attribute("bindingInformation"))).ToList();
            Applications = site.Elements("application").Select(a => new Application { ApplicationPoolName = (string)a.Attribute("applicationPool") }).ToList();
            var logDirectory = (string)site.Element("logFile")?.Attribute("directory");
            LogFile = new SiteLogFile { Directory = logDirectory == null ? null : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, logDirectory) };
        }

        public long Id { get; }
        public List<Binding> Bindings { get; }
        public List<Application> Applications { get; }
        public SiteLogFile LogFile { get; }
    }

    public class Binding
    {
        /// <summary>bindingInformation is "ip:port:host"; ip * stands for every address.</summary>
        internal Binding(string protocol, string bindingInformation)
        {
            var parts = bindingInformation.Split(':');
            Protocol = protocol;
            EndPoint = new IPEndPoint(parts[0] == "*" ? IPAddress.Any : IPAddress.Parse(parts[0]), int.Parse(parts[1]));
            Host = parts[2];
        }

        public string Protocol { get; }
        public string Host { get; }
        public IPEndPoint EndPoint { get; }
    }

    public class Application
    {
        public string ApplicationPoolName { get; set; }
    }

    public class SiteLogFile
    {
        public string Directory { get; set; }
    }

    public class ApplicationPool : StatefulElement
    {
        internal ApplicationPool(string name) : base("applicationPools", name)
        {
        }

        /// <summary>There is no worker process to let go: the pool keeps its state.</summary>
        public ObjectState Recycle() => State;
    }

    public class ApplicationPoolCollection : List<ApplicationPool>
    {
        public ApplicationPool this[string name] => Find(pool => pool.Name == name);
    }
}
