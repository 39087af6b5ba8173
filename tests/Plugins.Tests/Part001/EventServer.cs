// Test host for 001: a site with two camera stand-ins (Basic and Digest), the event server's
// plug-in started from its definition as the host does, and a bus client as the admin side sends.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using CameraStandIn;
using Newtonsoft.Json;
using ObjectBackground;
using RalvaRio;
using VideoOS.Platform;
using VideoOS.Platform.Messaging;
using VideoOS.Platform.StandIn;

namespace Plugins.Tests.Part001
{
    internal sealed class EventServer : IDisposable
    {
        // Mono reads its registry root once, on first use: the master key goes to a folder of the test run.
        static EventServer()
        {
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Path.GetTempPath(), "p001-registry-" + Guid.NewGuid().ToString("N")));
        }

        public readonly Camera[] Cams;
        public readonly Guid[] CameraIds;
        public ObjectBackgroundPluginDef Def;

        public EventServer()
        {
            Cams = new[]
            {
                new Camera { Name = "Cam1", UserName = "admin", Password = "pw1", Mac = "00:11:22:33:44:01" }.Start(),
                new Camera { Name = "Cam2", UserName = "root", Password = "pw2", Mac = "00:11:22:33:44:02", AuthScheme = "Digest" }.Start()
            };
            var rs = new SiteRecordingServer();
            foreach (var c in Cams)
                rs.Hardware.Add(new SiteHardware { Name = c.Name, Address = c.Address, UserName = c.UserName, Password = c.Password, Mac = c.Mac, Cameras = { new SiteDevice { Name = c.Name } } });
            var site = new SiteFile { RecordingServers = { rs }, AnalyticsEvents = { new SiteAnalyticsEvent { Name = "Watch A" }, new SiteAnalyticsEvent { Name = "Watch B" } } };
            CameraIds = rs.Hardware.Select(h => h.Cameras[0].Id).ToArray();
            string path = Path.Combine(Path.GetTempPath(), "p001-site-" + Guid.NewGuid().ToString("N") + ".json");
            File.WriteAllText(path, JsonConvert.SerializeObject(site));
            Configuration.Instance.LoadSite(path);
            Start();
        }

        public void Start()
        {
            EnvironmentManager.Instance.EnvironmentType = EnvironmentType.Service;
            Def = new ObjectBackgroundPluginDef();
            Def.Init();
            foreach (var bp in Def.BackgroundPlugins.Where(b => b.TargetEnvironments.Contains(EnvironmentType.Service)))
                bp.Init();
        }

        public void Stop()
        {
            foreach (var bp in Def.BackgroundPlugins.Where(b => b.TargetEnvironments.Contains(EnvironmentType.Service)))
                bp.Close();
            Def.Close();
        }

        public void Dispose()
        {
            Stop();
            foreach (var c in Cams) c.Dispose();
        }

        /// <summary>The camera items as the admin side saves them, once the event server has taken them.</summary>
        public void SaveCameras()
        {
            for (int i = 0; i < Cams.Length; i++)
            {
                var item = Common.MsCamItem.NewItem(Cams[i].Name);
                item.CameraId = CameraIds[i];
                item.Address = Cams[i].Address;
                item.Username = Cams[i].UserName;
                item.Password = Cams[i].Password;
                item.Mac = Cams[i].Mac;
                item.MsType = Common.TypeLPR;
                item.Save();
            }
            Delivered();
        }

        /// <summary>
        /// Waits until the host has delivered what it posted so far (it posts in order), such as its
        /// configuration-changed message after each save, which the event server reloads on.
        /// </summary>
        public static void Delivered()
        {
            var done = new ManualResetEventSlim();
            var mark = EnvironmentManager.Instance.RegisterReceiver((m, d, s) => { done.Set(); return null; }, new MessageIdFilter("Tests.Delivered"));
            EnvironmentManager.Instance.PostMessage(new Message("Tests.Delivered"));
            done.Wait(20000);
            EnvironmentManager.Instance.UnRegisterReceiver(mark);
        }

        public static Common.MsActionItem SaveAction(string name, string isRule, string url2 = null)
        {
            var a = Common.MsActionItem.NewItem(name);
            a.IsRule = isRule;
            a.Method = "POST";
            a.Url = "/cgi-bin/test.cgi?do=" + name;
            a.Body = "{\"run\":\"" + name + "\"}";
            a.Expected = "OK";
            if (url2 != null) { a.Method2 = "GET"; a.Url2 = url2; a.Expected2 = "OK"; }
            a.Save();
            return a;
        }

        /// <summary>A request over the bus from an end point of the given environment (ServerTransport's client side).</summary>
        public static ServerTransport.ServerResponse Send(string service, string body, EnvironmentType from = EnvironmentType.Administration)
        {
            var env = EnvironmentManager.Instance;
            var mine = env.EnvironmentType;
            env.EnvironmentType = from;
            var mc = MessageCommunicationManager.Get(env.MasterSite.ServerId);
            env.EnvironmentType = mine;
            ServerTransport.StartMessageHandler(mc);
            try { return ServerTransport.Send(new ServerTransport.ServerRequest { Service = service, Body = body }, 20000); }
            finally { ServerTransport.Close(); mc.Dispose(); }
        }

        /// <summary>The calls a camera answered (challenged ones left out), waiting up to 10 s for count of them.</summary>
        public static List<CameraCall> Answered(Camera cam, int count)
        {
            for (int i = 0; i < 100 && cam.Calls.Count(c => c.Status == 200) < count; i++)
                Thread.Sleep(100);
            return cam.Calls.Where(c => c.Status == 200).ToList();
        }
    }
}
