/*
 * Checks the object search plug-in's human and vehicle search agents against recorded metadata on
 * a test site, and checks its metadata parser and matching helpers directly. Each search test lays
 * tracks of metadata frames on the site's devices. RunSearches then loads the site, sets the
 * environment to the smart client, initialises the plug-in definition and takes the agent with the
 * given id. It runs the listed searches in parallel and closes the definition afterwards. Results
 * keep the order in which the searches were listed and are compared as sorted id strings.
 */
extern alias objsearch;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using objsearch::ObjectSearch;
using objsearch::ObjectSearch.Human.SearchAgent;
using objsearch::ObjectSearch.SearchCommon.Metadata;
using objsearch::ObjectSearch.Vehicle.SearchAgent;
using objsearch::CameraLPR.SearchUserControl;
using VideoOS.Platform;
using VideoOS.Platform.Data;
using VideoOS.Platform.Search;
using VideoOS.Platform.Search.FilterValues;
using VideoOS.Platform.StandIn;
using Xunit;
using static Plugins.Tests.Part003.SearchSite;

namespace Plugins.Tests.Part003
{
    public class ObjectSearchTests
    {
        /// <summary>
        /// Fixed ids let the assertions name the expected tracks; their strings sort by the last
        /// digit, which matches the order of the expected arrays.
        /// </summary>
        private const string P1 = "11111111-0000-4000-8000-000000000001", P2 = "11111111-0000-4000-8000-000000000002",
            P3 = "11111111-0000-4000-8000-000000000003", P4 = "11111111-0000-4000-8000-000000000004";
        private const string V1 = "22222222-0000-4000-8000-000000000001", V2 = "22222222-0000-4000-8000-000000000002",
            V3 = "22222222-0000-4000-8000-000000000003", V4 = "22222222-0000-4000-8000-000000000004";

        /// <summary>
        /// Result ids as sorted strings, so that comparisons ignore the order in which results
        /// arrive.
        /// </summary>
        private static string[] Ids(List<SearchResultData> results) => results.Select(r => r.Id.ToString()).OrderBy(i => i).ToArray();

        /// <summary>Starts the plug-in as the smart client does and runs the searches side by side.</summary>
        private static List<SearchResultData>[] RunSearches(SearchSite site, Guid agentId, Func<List<Item>, SearchAgentPlugin, Func<List<SearchResultData>>[]> searches)
        {
            site.Load();
            EnvironmentManager.Instance.EnvironmentType = EnvironmentType.SmartClient;
            var definition = new ObjectSearchPluginDef();
            definition.Init();
            try
            {
                var agent = definition.SearchAgentPlugins.Single(a => a.Id == agentId);
                var cameras = new[] { site.Cam1, site.Cam2, site.Cam3 }.Select(Camera).ToList();
                // Each search runs on its own pool thread. Task.WaitAll rethrows any failure as an
                // AggregateException, and the results keep the order in which the searches were
                // listed.
                var runs = searches(cameras, agent).Select(s => Task.Run(s)).ToArray();
                Task.WaitAll(runs);
                return runs.Select(r => r.Result).ToArray();
            }
            finally
            {
                // The definition is closed even when finding the agent or a search throws.
                definition.Close();
            }
        }

        [Fact]
        public void HumanSearch_ReturnsOnePersonPerTrackPassingTheFilters()
        {
            var site = new SearchSite();
            // The arguments after the id are x, top colour, bottom colour, hat, mask, gender and
            // age. A track with offset 5 starts five seconds after T0.
            Track(site.Meta1, 0, (t, dx) => Human(t, P1, 0.10 + dx, "Red", "Blue", true, false, "Male", 30));
            Track(site.Meta1, 5, (t, dx) => Human(t, P2, 0.60 + dx, "Blue", "Black", false, true, "Female", 65));
            Track(site.Meta2, 0, (t, dx) => Human(t, P3, 0.30 + dx, "Red", "Gray", true, true, "Female", 10));
            Track(site.Meta3, 0, (t, dx) => Human(t, P4, 0.30 + dx, "Red", "Gray", true, false, "Male", 30));
            // The searches cover one minute either side of T0, which holds every track.
            DateTime from = T0.AddMinutes(-1), to = T0.AddMinutes(1);

            var results = RunSearches(site, ObjectSearchPluginDef.HumanSearchPluginId, (cameras, agent) =>
            {
                // The left half of camera 1.
                var region = (RegionSelectionFilterValue)HumanSearchDefinition.RegionFilter.CreateValue();
                // A 2-by-1 grid with mask "10" selects only the first cell.
                region.AddSelection(new RegionSelection(cameras[0], new System.Drawing.Size(2, 1), "10"));
                return new Func<List<SearchResultData>>[]
                {
                    () => Search(agent, from, to, cameras, Check(HumanSearchDefinition.TopClothFilter, "Red"), Check(HumanSearchDefinition.HatFilter, "Present")),
                    () => Search(agent, from, to, cameras, Check(HumanSearchDefinition.GenderFilter, "Female"), Check(HumanSearchDefinition.AgeFilter, "Senior")),
                    () => Search(agent, from, to, cameras, (HumanSearchDefinition.RegionFilter, region)),
                    () => Search(agent, T0.AddHours(-2), T0.AddHours(-1), cameras),
                };
            });

            // P4 matches too, but its camera is of another maker.
            Assert.Equal(new[] { P1, P3 }, Ids(results[0]));
            // P1 starts at x 0.10, and its result box has x 0.14 and height 0.4. The track runs
            // from T0 to T0 plus 2 seconds, with one path point for each of its three frames.
            var p1 = (HumanSearchResultData)results[0].Single(r => r.Id == new Guid(P1));
            Assert.Equal(site.Cam1.Id, p1.Item.FQID.ObjectId);
            Assert.Equal(T0, p1.BeginTime);
            Assert.Equal(T0.AddSeconds(2), p1.EndTime);
            Assert.Equal(0.14, p1.Box.X, 6);
            Assert.Equal(0.4, p1.Box.Height, 6);
            Assert.Equal(3, p1.PathPoints.Count);
            // Only P2 is a female aged 65; P3 is female but aged 10.
            Assert.Equal(new[] { P2 }, Ids(results[1]));
            // The region applies to camera 1 only: P2 at x 0.60 falls outside its left half, while
            // P3 on camera 2 is not held to it.
            Assert.Equal(new[] { P1, P3 }, Ids(results[2]));
            // No frames lie in the window from two hours to one hour before T0.
            Assert.Empty(results[3]);
        }

        [Fact]
        public void VehicleSearch_ReturnsOneVehiclePerTrackPassingTheFilters()
        {
            var site = new SearchSite();
            // The arguments after x are plate, type, colour, direction and speed.
            Track(site.Meta1, 0, (t, dx) => Vehicle(t, V1, 0.1 + dx, "AB1234", "Car", "White", "Approach", "72"));
            Track(site.Meta1, 5, (t, dx) => Vehicle(t, V2, 0.5 + dx, "XY9876", "Truck", "Red", "Away", "45"));
            Track(site.Meta2, 0, (t, dx) => Vehicle(t, V3, 0.3 + dx, "AC5678", "Truck", "Blue", "Approach", "88"));
            Track(site.Meta2, 5, (t, dx) => Vehicle(t, V4, 0.3 + dx, "AD4321", "Car", "Blue", "Approach", "95"));
            DateTime from = T0.AddMinutes(-1), to = T0.AddMinutes(1);

            var results = RunSearches(site, ObjectSearchPluginDef.VehicleSearchPluginId, (cameras, agent) => new Func<List<SearchResultData>>[]
            {
                () => Search(agent, from, to, cameras, Text(VehicleSearchDefinition.LicensePlateFilter, "b12")),
                () => Search(agent, from, to, cameras, Speed(">=", "60")),
                () => Search(agent, from, to, cameras, Speed(">=", "60"), Check(VehicleSearchDefinition.DirectionFilter, "Approach"), Check(VehicleSearchDefinition.VehicleTypeFilter, "Truck")),
                () => Search(agent, from, to, cameras, Text(VehicleSearchDefinition.LicensePlateFilter, "ZZ9")),
            });

            // "b12" matches AB1234 as an in-order subsequence that ignores case; no other plate
            // has those characters in that order.
            Assert.Equal(new[] { V1 }, Ids(results[0]));
            var v1 = (VehicleSearchResultData)results[0][0];
            Assert.Equal("AB1234", v1.LicensePlate);
            Assert.Equal(T0, v1.BeginTime);
            Assert.Equal(T0.AddSeconds(2), v1.EndTime);
            // Speeds 72, 88 and 95 pass ">= 60"; V2 at 45 does not.
            Assert.Equal(new[] { V1, V3, V4 }, Ids(results[1]));
            // Adding Approach and Truck leaves V3 alone: V4 is a car.
            Assert.Equal(new[] { V3 }, Ids(results[2]));
            Assert.Empty(results[3]);
        }

        /// <summary>One person in frames a second apart from T0, with these class likelihoods.</summary>
        private static void Likelihoods(SiteDevice meta, string guid, params string[] likelihoods)
        {
            // Each value replaces the default Likelihood="90" attribute in frame i, which sits at
            // T0 plus i seconds; the parser reads that default as 0.9.
            for (int i = 0; i < likelihoods.Length; i++)
                meta.Recording.Add(new SitePacket { Time = T0.AddSeconds(i), Xml = Human(T0.AddSeconds(i), guid, 0.1, "Red", "Blue", true, false, "Male", 30)
                    .Replace("Likelihood=\"90\"", "Likelihood=\"" + likelihoods[i] + "\"") });
        }

        [Fact]
        public void HumanSearch_TriggersOnTheMostLikelyFrame()
        {
            var site = new SearchSite();
            Likelihoods(site.Meta1, P1, "0.9", "1", "0.9");
            Likelihoods(site.Meta2, P2, "0.9", "0.85", "0.8");
            DateTime from = T0.AddMinutes(-1), to = T0.AddMinutes(1);

            var results = RunSearches(site, ObjectSearchPluginDef.HumanSearchPluginId, (cameras, agent) => new Func<List<SearchResultData>>[]
            {
                () => Search(agent, from, to, new[] { cameras[0] }),
                // On a machine whose decimal mark is a comma.
                () =>
                {
                    var culture = Thread.CurrentThread.CurrentCulture;
                    // The culture is changed only on the pool thread that runs this search, and it
                    // is restored afterwards because pool threads are reused. "0.85" and "0.8"
                    // must still read as less than "0.9", so the trigger stays on the first frame.
                    Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
                    try { return Search(agent, from, to, new[] { cameras[1] }); }
                    finally { Thread.CurrentThread.CurrentCulture = culture; }
                },
            });

            // A likelihood of 1 is full confidence.
            Assert.Equal(T0.AddSeconds(1), results[0].Single().TriggerTime);
            Assert.Equal(T0, results[1].Single().TriggerTime);
        }

        [Fact]
        public void HumanSearch_StopsReadingAtTheFirstFrameBeforeTheStart()
        {
            var site = new SearchSite();
            Track(site.Meta1, 0, (t, dx) => Human(t, P1, 0.1 + dx, "Red", "Blue", true, false, "Male", 30));
            // Frames without objects before the start, and a person an hour before.
            foreach (var t in new[] { T0.AddMinutes(-2), T0.AddMinutes(-3) })
                site.Meta1.Recording.Add(new SitePacket { Time = t, Xml = EmptyFrame(t) });
            // An offset of -3600 places P2 an hour before T0, beyond the empty frames at two and
            // three minutes before T0.
            Track(site.Meta1, -3600, (t, dx) => Human(t, P2, 0.1 + dx, "Red", "Blue", true, false, "Male", 30));

            var results = RunSearches(site, ObjectSearchPluginDef.HumanSearchPluginId, (cameras, agent) => new Func<List<SearchResultData>>[]
            {
                () => Search(agent, T0.AddMinutes(-1), T0.AddMinutes(1), new[] { cameras[0] }),
            });

            Assert.Equal(new[] { P1 }, Ids(results[0]));
            // The last frame read on Meta1 is the empty one two minutes before T0. Reading stops
            // at the first frame before the search start, so the older empty frame and P2 are
            // never reached.
            Assert.Equal(T0.AddMinutes(-2), MetadataPlaybackSource.LastRead[site.Meta1.Id]);
        }

        /// <summary>
        /// Builds the filter and value pair that Search takes; Speed below does the same, with the
        /// condition and speed kept as strings.
        /// </summary>
        private static (SearchFilter, FilterValueBase) Text(SearchFilter filter, string text)
        {
            var value = (StringFilterValue)filter.CreateValue();
            value.Text = text;
            return (filter, value);
        }

        private static (SearchFilter, FilterValueBase) Speed(string condition, string speed)
        {
            var value = (CameraLPRFilterValueRange)VehicleSearchDefinition.SpeedFilter.CreateValue();
            value.Condition = condition;
            value.Speed = speed;
            return (VehicleSearchDefinition.SpeedFilter, value);
        }

        [Fact]
        public void MetadataParser_ReadsHumanAndVehicleAttributes()
        {
            var parser = new MetadataParser();
            var human = parser.ParseMetadata(Human(T0, P1, 0.1, "Red", "Blue", true, false, "Male", 45)).Single();
            Assert.Equal(ObjType.ObjType_Human, human.objType);
            Assert.Equal(0.9, human.likelihood, 6);
            Assert.Equal(new[] { "Red", "Blue", "Present", "Absent", "Male", "Middle-aged" },
                new[] { human.human.topColorName, human.human.bottomColorName, human.human.hat, human.human.mask, human.human.gender, human.human.age });
            var box = ObjectData.GetBoundingBox(human);
            // The box reads back as x 0.1, y 0.2, width 0.2 and height 0.4; the values are rounded
            // to six places to drop floating-point noise.
            Assert.Equal(new[] { 0.1, 0.2, 0.2, 0.4 }, new[] { box.X, box.Y, box.Width, box.Height }.Select(v => Math.Round(v, 6)));

            var vehicle = parser.ParseMetadata(Vehicle(T0, V1, 0.1, "AB1234", "SUV", "White", "Away", "72")).Single();
            Assert.Equal(ObjType.ObjType_Vehicle, vehicle.objType);
            // Plate type "Black List" and country "USA" come from the frame that Vehicle builds,
            // not from its arguments.
            Assert.Equal(new[] { "AB1234", "SUV", "White", "Away", "72", "Black List", "USA" },
                new[] { vehicle.vehicle.plateNumber, vehicle.vehicle.vehicleType, vehicle.vehicle.vehicleColor, vehicle.vehicle.direction, vehicle.vehicle.speed, vehicle.vehicle.plateType, vehicle.vehicle.countryCode });

            // Malformed XML yields an empty result rather than an exception.
            Assert.Empty(parser.ParseMetadata("<not xml"));
        }

        [Fact]
        public void ObjectData_MatchingRules()
        {
            // Merged values are comma lists; any item may match.
            Assert.True(ObjectData.ContainSpeed(">=", "60", ",45,72,"));
            // No item of ",45,72," reaches 80.
            Assert.False(ObjectData.ContainSpeed(">=", "80", ",45,72,"));
            // A unit after the number still parses. "==" gives false even for equal values, and a
            // threshold that is not a number gives false.
            Assert.True(ObjectData.ContainSpeed("<=", "45", "45km/h"));
            Assert.False(ObjectData.ContainSpeed("==", "45", "45"));
            Assert.False(ObjectData.ContainSpeed(">=", "fast", "45"));

            // "a14" finds A, 1 and 4 in that order within AB1234, ignoring case; "41" fails
            // because its characters come in the reverse order.
            Assert.True(ObjectData.ContainSubsequence(",XY9876,AB1234,", "a14"));
            Assert.False(ObjectData.ContainSubsequence("AB1234", "41"));
            // A null value matches the blank query but not "A".
            Assert.True(ObjectData.ContainSubsequence(null, " "));
            Assert.False(ObjectData.ContainSubsequence(null, "A"));

            var red = objsearch::ObjectSearch.SearchUserControl.GuidPool.guid("Red");
            // The "Red" GUID from GuidPool is found as an item of a comma list; neither the plain
            // value "Blue" nor null matches it.
            Assert.True(ObjectData.ContainValue(new[] { red }, ",Blue,Red,"));
            Assert.False(ObjectData.ContainValue(new[] { red }, "Blue"));
            Assert.False(ObjectData.ContainValue(new[] { red }, null));
        }
    }
}
