/*
 * Builds a site model in memory with one recording server and three hardware units, each pairing a
 * camera with a metadata device that the camera lists in its Related ids. Load then writes the
 * model to a temporary JSON file for Configuration.Instance.LoadSite, so any Track calls must come
 * before Load to be included. The static helpers build ONVIF metadata frame XML (empty, human or
 * vehicle). Search runs a search agent's definition end to end and gathers every result batch it
 * raises.
 */
extern alias objsearch;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Newtonsoft.Json;
using VideoOS.Platform;
using VideoOS.Platform.Search;
using VideoOS.Platform.Search.FilterValues;
using VideoOS.Platform.StandIn;
using static System.FormattableString;

namespace Plugins.Tests.Part003
{
    /// <summary>
    /// Site with three cameras, each with a metadata device holding a recording: two of this
    /// maker's cameras and one of another maker. Packets are ONVIF metadata frames with one object.
    /// </summary>
    internal class SearchSite
    {
        /// <summary>
        /// Fixed UTC base for every packet time, so searches can use exact ranges and the
        /// round-trip "o" format ends in Z.
        /// </summary>
        public static readonly DateTime T0 = new DateTime(2026, 1, 1, 10, 0, 0, DateTimeKind.Utc);
        public readonly SiteDevice Cam1, Cam2, Cam3, Meta1, Meta2, Meta3;
        /// <summary>
        /// Load serializes this whole model; any change made after Load is not seen by the
        /// configuration.
        /// </summary>
        private readonly SiteFile _site = new SiteFile();

        public SearchSite()
        {
            var rs = new SiteRecordingServer();
            _site.RecordingServers.Add(rs);
            // Metadata devices are made first so each camera can take its metadata device's Id in
            // Related.
            Meta1 = Device("Meta 1"); Meta2 = Device("Meta 2"); Meta3 = Device("Meta 3");
            Cam1 = Device("Cam 1", Meta1); Cam2 = Device("Cam 2", Meta2); Cam3 = Device("Cam 3", Meta3);
            rs.Hardware.Add(Hardware("Torvonix TN-200", Cam1, Meta1));
            rs.Hardware.Add(Hardware("Torvonix TN-300", Cam2, Meta2));
            rs.Hardware.Add(Hardware("Acme A-1", Cam3, Meta3));
        }

        /// <summary>
        /// Only cameras pass a related device, so metadata devices end up with an empty Related
        /// list.
        /// </summary>
        private static SiteDevice Device(string name, SiteDevice related = null)
        {
            var d = new SiteDevice { Name = name };
            if (related != null) d.Related.Add(related.Id);
            return d;
        }

        private static SiteHardware Hardware(string model, SiteDevice cam, SiteDevice meta)
        {
            // Name and Model both take the model string, and each unit holds exactly one camera
            // and one metadata device.
            var hw = new SiteHardware { Name = model, Model = model, Address = "http://127.0.0.1:1/" };
            hw.Cameras.Add(cam);
            hw.Metadata.Add(meta);
            return hw;
        }

        /// <summary>One object seen in three frames a second apart, moving right by 0.02 a frame.</summary>
        public static void Track(SiteDevice meta, int startSec, Func<DateTime, double, string> frame)
        {
            // For startSec 10 this adds packets at T0+10s, +11s and +12s, passing offsets 0, 0.02
            // and 0.04 as frame's second argument.
            for (int i = 0; i < 3; i++)
            {
                var t = T0.AddSeconds(startSec + i);
                meta.Recording.Add(new SitePacket { Time = t, Xml = frame(t, 0.02 * i) });
            }
        }

        public void Load()
        {
            // A fresh GUID in the name keeps parallel loads from sharing a file; the file exists
            // only for the LoadSite call.
            var path = Path.Combine(Path.GetTempPath(), "p003-site-" + Guid.NewGuid() + ".json");
            File.WriteAllText(path, JsonConvert.SerializeObject(_site));
            Configuration.Instance.LoadSite(path);
            File.Delete(path);
        }

        /// <summary>
        /// Looks the camera up by the device's Id as Kind.Camera, so it finds it only after Load.
        /// </summary>
        public static Item Camera(SiteDevice cam) => Configuration.Instance.GetItem(cam.Id, Kind.Camera);

        private const string Head = "<tt:MetadataStream xmlns:tt=\"http://www.onvif.org/ver10/schema\" xmlns:fc=\"http://www.onvif.org/ver20/analytics/humanface\" xmlns:bd=\"http://www.onvif.org/ver20/analytics/humanbody\"><tt:VideoAnalytics>";
        /// <summary>
        /// Closes Appearance, Object and Frame as well, so it must follow Frame plus the appearance
        /// content.
        /// </summary>
        private const string Tail = "</tt:Appearance></tt:Object></tt:Frame></tt:VideoAnalytics></tt:MetadataStream>";

        /// <summary>
        /// guid needs at least four characters for ObjectId. The box is 0.2 wide and 0.4 tall,
        /// written with invariant culture so doubles use a dot; left 0, top 0.5 gives right 0.2,
        /// bottom 0.9.
        /// </summary>
        private static string Frame(DateTime t, string guid, double left, double top) => Invariant(
            $"<tt:Frame UtcTime=\"{t:o}\"><tt:Transformation><tt:Scale x=\"2\" y=\"2\"/></tt:Transformation><tt:Object ObjectId=\"{guid.Substring(0, 4)}\" GUID=\"{guid}\"><tt:Appearance>") +
            Invariant($"<tt:Shape><tt:BoundingBox left=\"{left}\" top=\"{top}\" right=\"{left + 0.2}\" bottom=\"{top + 0.4}\"/></tt:Shape>");

        /// <summary>
        /// No object or appearance is opened, so the stream is closed here instead of with Tail.
        /// </summary>
        public static string EmptyFrame(DateTime t) => Head + Invariant($"<tt:Frame UtcTime=\"{t:o}\"/></tt:VideoAnalytics></tt:MetadataStream>");

        /// <summary>
        /// Top is fixed at 0.2. The hat and mask bools are written by ToString as True or False,
        /// and the top and bottom colors get fixed likelihoods of 0.8 and 0.7.
        /// </summary>
        public static string Human(DateTime t, string guid, double left, string top, string bottom, bool hat, bool mask, string gender, int ageMin) =>
            Head + Frame(t, guid, left, 0.2) + "<tt:Class><tt:Type Likelihood=\"90\">Human</tt:Type></tt:Class>" +
            $"<tt:HumanFace><fc:Gender>{gender}</fc:Gender><fc:Age><tt:Min>{ageMin}</tt:Min></fc:Age><fc:Accessory>" +
            $"<fc:Hat><fc:Wear>{hat}</fc:Wear></fc:Hat><fc:Mask><fc:Wear>{mask}</fc:Wear></fc:Mask></fc:Accessory></tt:HumanFace>" +
            $"<tt:HumanBody><bd:Clothing><bd:Tops><tt:Color><tt:ColorCluster><tt:Color ColorName=\"{top}\" Likelihood=\"0.8\"/></tt:ColorCluster></tt:Color></bd:Tops>" +
            $"<bd:Bottoms><tt:Color><tt:ColorCluster><tt:Color ColorName=\"{bottom}\" Likelihood=\"0.7\"/></tt:ColorCluster></tt:Color></bd:Bottoms></bd:Clothing></tt:HumanBody>" + Tail;

        /// <summary>
        /// Top is fixed at 0.5. The brand, plate type and country are constant, and the direction
        /// and speed go in as Data simple items.
        /// </summary>
        public static string Vehicle(DateTime t, string guid, double left, string plate, string type, string color, string direction, string speed) =>
            Head + Frame(t, guid, left, 0.5) + "<tt:Class><tt:Type Likelihood=\"90\">Vehicle</tt:Type></tt:Class>" +
            $"<tt:VehicleInfo><tt:Type>{type}</tt:Type><tt:Brand>Brandy</tt:Brand><tt:Color><tt:ColorCluster><tt:Color ColorName=\"{color}\" Likelihood=\"0.8\"/></tt:ColorCluster></tt:Color></tt:VehicleInfo>" +
            $"<tt:LicensePlateInfo><tt:PlateNumber>{plate}</tt:PlateNumber><tt:PlateType>Black List</tt:PlateType><tt:CountryCode>USA</tt:CountryCode></tt:LicensePlateInfo>" +
            $"<tt:Data><tt:SimpleItem Name=\"VehicleDirection\" Value=\"{direction}\"/><tt:SimpleItem Name=\"VehicleSpeed\" Value=\"{speed}\"/></tt:Data>" + Tail;

        /// <summary>Runs one search the way the host does: a new definition, the filter values, Init, Search, Close.</summary>
        public static List<SearchResultData> Search(SearchAgentPlugin agent, DateTime from, DateTime to, IEnumerable<Item> cameras, params (SearchFilter filter, FilterValueBase value)[] values)
        {
            // Every call uses a new definition with an empty scope, and filter values are added
            // before Init.
            var definition = agent.CreateSearchDefinition(new SearchScope());
            foreach (var v in values)
                definition.SearchCriteria.AddFilterValue(v.filter, v.value);
            var results = new List<SearchResultData>();
            // The lock guards the list in case batches are raised on other threads.
            definition.SearchResultsReady += (s, e) => { lock (results) results.AddRange(e.Results); };
            definition.Init();
            // Uses a new search id and no cancellation; the results list holds what the handler
            // gathered by the time Close returns.
            definition.RunSearch(Guid.NewGuid(), from, to, cameras, CancellationToken.None);
            definition.Close();
            return results;
        }

        public static (SearchFilter, FilterValueBase) Check(SearchFilter filter, params string[] labels)
        {
            // The cast requires the filter to create a SelectionFilterValue.
            var value = (SelectionFilterValue)filter.CreateValue();
            // Each label is turned into an id by the plug-in assembly's GuidPool.guid, and those
            // ids become the selection.
            value.SetSelectedIds(Array.ConvertAll(labels, objsearch::ObjectSearch.SearchUserControl.GuidPool.guid));
            return (filter, value);
        }
    }
}
