/*
 * Searches recorded camera metadata for objects of one type and reports each tracked object as a
 * search result. Search walks each qualifying camera's metadata backward from "to", and
 * DealObjectData merges each frame's objects into _searchResults by object guid. A background loop
 * emits an object once it has gone 10 s without updates and reading has moved far enough from it.
 * The loop builds a human or vehicle result, applies the optional filter and passes the result to
 * the result delegate. Init must run before Search.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using VideoOS.Platform;
using VideoOS.Platform.ConfigurationItems;
using VideoOS.Platform.Data;
using VideoOS.Platform.Messaging;
using VideoOS.Platform.Search;
using VideoOS.Platform.Search.FilterValues;
using VideoOS.Platform.Search.Results;

namespace ObjectSearch.SearchCommon.Metadata
{
    public class MetadataSearch
    {
        public delegate void DealSearchResult(Guid sessionId, IEnumerable<SearchResultData> searchResults);
        public delegate bool SearchFilterMethod(SearchMetadata metadata);

        /// <summary>
        /// Chosen at construction; decides which objects DealObjectData keeps and which result
        /// class is built.
        /// </summary>
        ObjType _searchType = ObjType.ObjType_None;
        /// <summary>
        /// True while Search is reading; keeps the background loop alive even when no object is
        /// waiting.
        /// </summary>
        bool _metadataParsing = false;
        /// <summary>
        /// Time of the metadata frame being read, in ticks, written and read through Interlocked
        /// because Search and the loop run on different threads.
        /// </summary>
        long _metadataDataTimeTicks = 0;
        MetadataParser _metadataParser = null;
        /// <summary>
        /// Counts only results that pass the filter; reaching it ends both the reading and the
        /// emitting loop and shows a warning.
        /// </summary>
        readonly int MAX_COUNT = 2000;//搜索结果的最大数量
        /// <summary>
        /// Milliseconds of wall time an object must go without updates before it can be emitted;
        /// MAX_WAIT_SEC is instead compared with metadata time.
        /// </summary>
        readonly int MAX_WAIT_TIME = 10000;//10秒
        readonly int MAX_WAIT_SEC = 10;//10秒
        /// <summary>
        /// Objects still being tracked, keyed by object guid; an entry leaves only when it is
        /// emitted, rejected by the filter or cleared.
        /// </summary>
        ConcurrentDictionary<string, SearchMetadata> _searchResults = null;
        DealSearchResult _dealSearchResult = null;
        SearchFilterMethod _searchFilterMethod = null;
        /// <summary>
        /// Stored by Search so the background loop can also see cancellation.
        /// </summary>
        CancellationToken _cancellationToken;

        /// <summary>
        /// Created in Init with a 5 second timeout and disposed in Close.
        /// </summary>
        private HttpClient _httpClient = null;
        private bool _closed = false;  // 标记是否已关闭
        private Task _prepareTask = null;  // 保存后台任务

        public MetadataSearch(ObjType type)
        {
            _searchType = type;
        }

        /// <summary>
        /// Must run before Search, which clears _searchResults and would fail while it is still
        /// null.
        /// </summary>
        public void Init()
        {
            _metadataParser = new MetadataParser();
            _searchResults = new ConcurrentDictionary<string, SearchMetadata>();
            _httpClient = new HttpClient();
            _httpClient.Timeout = new TimeSpan(0, 0, 5);

        }

        /// <summary>
        /// Search's reading loop also checks _closed, so calling Close from another thread ends the
        /// read as well as the emitting loop.
        /// </summary>
        public void Close()
        {
            // 1. 设置关闭标志
            _closed = true;

            // 2. 等待后台任务完成（最多等待3秒）
            if (_prepareTask != null && !_prepareTask.IsCompleted)
            {
                try
                {
                    // 最多等待3秒让后台任务完成
                    if (!_prepareTask.Wait(TimeSpan.FromSeconds(3)))
                    {
                        EnvironmentManager.Instance.Log(false, "MetadataSearch", "Warning: PrepareSearchResultData task did not complete within timeout");
                    }
                }
                catch (Exception ex)
                {
                    EnvironmentManager.Instance.Log(true, "MetadataSearch", "Error waiting for PrepareSearchResultData task: " + ex.Message);
                }
            }

            // 释放资源（现在可以安全释放了）
            _httpClient?.Dispose();
            // Objects not yet emitted are dropped.
            _searchResults?.Clear();
        }

        public void SetSearchResultMethod(DealSearchResult method)
        {
            // The delegate is called on the background loop's thread, once per result.
            _dealSearchResult = method;
        }

        public void SetSearchFilterMethod(SearchFilterMethod method)
        {
            // With no filter set, every object becomes a result.
            _searchFilterMethod = method;
        }

        /// <summary>
        /// Polls every 100 ms until reading has finished and no object is waiting, or until closed
        /// or cancelled. An object is emitted when its last update is older than 10 s and its
        /// earliest frame lies either more than 10 s after the current read time or before it.
        /// Example: reading at 12:00:00, an object beginning at 12:00:15 is 15 s ahead and goes
        /// out. One beginning at 12:00:05 is held, because it may still extend further back.
        /// </summary>
        private async Task PrepareSearchResultData()
        {
            int searchCnt = 0;

            // 使用 _closed 标志代替 CancellationToken（CancellationToken 的引用可能失效）
            while ((_metadataParsing || _searchResults.Count != 0) && !_closed)
            {
                // 检查 CancellationToken 的有效性
                if (_cancellationToken.IsCancellationRequested)
                {
                    break;
                }

                long timestamp = DateTimeOffset.Now.ToUnixTimeMilliseconds();
                // ConcurrentDictionary allows enumeration while entries are removed here or added
                // by Search.
                foreach (var item in _searchResults)
                {
                    if (timestamp - item.Value.updateTime > MAX_WAIT_TIME)
                    {
                        DateTime timeMetadata = new DateTime(Interlocked.Read(ref _metadataDataTimeTicks));
                        double diffSec = item.Value.beginTime.Subtract(timeMetadata).TotalSeconds;
                        if (diffSec < 0 || diffSec > MAX_WAIT_SEC)
                        {
                            // TryRemove makes each object leave once; an object the filter rejects
                            // is removed too and is not offered again.
                            if (_searchResults.TryRemove(item.Key, out SearchMetadata searchMetadata))
                            {
                                if (_searchFilterMethod == null || _searchFilterMethod(searchMetadata))
                                {
                                    SearchResultData searchResult = CreateSearchResultData(searchMetadata);
                                    searchCnt++;

                                    // Each result is delivered alone, under the session id stored
                                    // with the object.
                                    _dealSearchResult?.Invoke(searchMetadata.sessionId, new SearchResultData[] { searchResult });
                                    
                                    if (searchCnt >= MAX_COUNT)
                                    {
                                        // Setting _closed ends Search's reading and, through the
                                        // while condition, this loop; the break only leaves the
                                        // foreach.
                                        _closed = true;
                                        SmartClientMessageData data = new SmartClientMessageData
                                        {
                                            MessageId = ObjectSearchPluginDef.MaxSearchCountGuid,
                                            Message = "The maximum number of search results is 2000. Please modify your search conditions and try again.",
                                            MessageType = SmartClientMessageDataType.Warning,
                                            IsClosable = true
                                        };
                                        EnvironmentManager.Instance.SendMessage(new global::VideoOS.Platform.Messaging.Message("SmartClient.SmartClientMessageCommand", data));
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }

                // Task.Delay gets no token, so a cancel is noticed at most one delay later.
                await Task.Delay(100);
            }
        }

        /// <summary>
        /// A single-frame object gets a 10 s window centered on its trigger time, and a trigger
        /// time earlier than the begin time is moved up to it. Example: begin 12:00:03, end
        /// 12:00:08 and trigger 12:00:02.6 keep their window, and the trigger becomes 12:00:03.
        /// </summary>
        private SearchResultData CreateSearchResultData(SearchMetadata searchMetadata)
        {
            bool isSingleFrame = searchMetadata.beginTime == searchMetadata.endTime;
            DateTime newBeginTime = isSingleFrame ? searchMetadata.triggerTime.AddSeconds(-5) : searchMetadata.beginTime;
            DateTime newEndtime = isSingleFrame ? searchMetadata.triggerTime.AddSeconds(5) : searchMetadata.endTime;
            DateTime newTriggerTime = searchMetadata.triggerTime < newBeginTime ? newBeginTime : searchMetadata.triggerTime ;

            if (_searchType == ObjType.ObjType_Human)
            {
                ObjectSearch.Human.SearchAgent.HumanSearchResultData result = new ObjectSearch.Human.SearchAgent.HumanSearchResultData(new Guid(searchMetadata.objData.guid));
                result.Title = "Human(#" + searchMetadata.objData.objectId + ")";
                result.Item = searchMetadata.cameraItem;
                result.PathPoints = searchMetadata.pathPoints;
                result.TrackBoxs = searchMetadata.trackBoxs;
                result.Box = searchMetadata.box;
                result.RelatedItems = null;
                result.BeginTime = newBeginTime;
                result.TriggerTime = newTriggerTime;
                result.EndTime = newEndtime;
                // Leading and trailing commas are trimmed from each merged attribute string; a
                // null attribute stays null and is left out of the properties.
                result.TopClothingColor = searchMetadata.objData.human.topColorName?.Trim(',');
                result.BottomClothingColor = searchMetadata.objData.human.bottomColorName?.Trim(',');
                result.Hat = searchMetadata.objData.human.hat?.Trim(',');
                result.Helmet = searchMetadata.objData.human.helmet?.Trim(',');
                result.Glasses = searchMetadata.objData.human.glasses?.Trim(',');
                result.FaceMask = searchMetadata.objData.human.mask?.Trim(',');
                result.Vest = searchMetadata.objData.human.vest?.Trim(',');
                result.Gender = searchMetadata.objData.human.gender?.Trim(',');
                result.Age = searchMetadata.objData.human.age?.Trim(',');
                result.Image = ObjectData.GetObjectImage(searchMetadata.objData);
                return result;
            }
            else if (_searchType == ObjType.ObjType_Vehicle)
            {
                ObjectSearch.Vehicle.SearchAgent.VehicleSearchResultData result = new ObjectSearch.Vehicle.SearchAgent.VehicleSearchResultData(new Guid(searchMetadata.objData.guid));
                result.Title = "Vehicle(#" + searchMetadata.objData.objectId + ")";
                result.Item = searchMetadata.cameraItem;
                result.PathPoints = searchMetadata.pathPoints;
                result.TrackBoxs = searchMetadata.trackBoxs;
                result.Box = searchMetadata.box;
                result.RelatedItems = null;
                result.BeginTime = newBeginTime;
                result.TriggerTime = newTriggerTime;
                result.EndTime = newEndtime;
                result.CountryRegion = searchMetadata.objData.vehicle.countryCode?.Trim(',');
                result.DetectionRegion = searchMetadata.objData.vehicle.region?.Trim(',');
                result.Direction = searchMetadata.objData.vehicle.direction?.Trim(',');
                result.LicensePlate = searchMetadata.objData.vehicle.plateNumber?.Trim(',');
                result.AdrPlate = searchMetadata.objData.vehicle.plateAdr?.Trim(',');
                result.PlateColor = searchMetadata.objData.vehicle.plateColor?.Trim(',');
                result.PlateType = searchMetadata.objData.vehicle.plateType?.Trim(',');
                result.Speed = searchMetadata.objData.vehicle.speed?.Trim(',');
                result.VehicleBrand = searchMetadata.objData.vehicle.brand?.Trim(',');
                result.VehicleColor = searchMetadata.objData.vehicle.vehicleColor?.Trim(',');
                result.VehicleType = searchMetadata.objData.vehicle.vehicleType?.Trim(',');
                result.Image = ObjectData.GetObjectImage(searchMetadata.objData);
                return result;
            }
            // Any other search type yields a bare result with an empty guid.
            return new SearchResultData(Guid.Empty);
        }

        /// <summary>
        /// Blocks the caller until every camera is read and the background loop has ended. Shared
        /// state is reset at the start, so one instance handles one search at a time.
        /// </summary>
        public void Search(Guid sessionId, DateTime from, DateTime to, IEnumerable<Item> items, 
                        SearchSortOrder sortOrder, CancellationToken cancellationToken)
        {
            _cancellationToken = cancellationToken;
            _metadataParsing = true;   
            _searchResults.Clear();
            _closed = false;  // 重置关闭标志

            // 启动后台任务并保存引用
            _prepareTask = Task.Run(PrepareSearchResultData);

            foreach (var item in items)
            {
                if (_cancellationToken.IsCancellationRequested)
                {
                    break;
                }

                // 检查是否已关闭
                if (_closed)
                {
                    break;
                }

                // Cameras failing CheckIsCameraType are skipped without reading metadata.
                if (CheckIsCameraType(item))
                {
                    // Uses the first related item of kind Metadata; a camera without one is
                    // skipped.
                    var metaItem = item.GetRelated().Find(it => it.FQID.Kind == Kind.Metadata);
                    if (metaItem != null)
                    {
                        MetadataPlaybackSource metaSource = new MetadataPlaybackSource(metaItem);
                        try
                        {
                            metaSource.Init();
                            // Positions at "to" for reverse reading. If that fails, the camera is
                            // skipped, and finally still closes the source.
                            if (!metaSource.GoToWithResult(to, "Reverse"))
                            {
                                continue;
                            }

                            // GetPrevious walks back in time, so frames arrive newest first.
                            // DealObjectData relies on this when it moves beginTime back and
                            // inserts path points at the front.
                            var metaData = metaSource.GetPrevious();
                            while (metaData != null &&
                                    !_cancellationToken.IsCancellationRequested && !_closed)
                            {
                                string metaStr = metaData.Content.GetMetadataString();
                                if (_metadataParser != null)
                                {
                                    // Published before parsing, so the loop judges waiting objects
                                    // against the frame now being read.
                                    Interlocked.Exchange(ref _metadataDataTimeTicks, metaData.DateTime.Ticks);

                                    List<ObjectData> objectDatas = _metadataParser.ParseMetadata(metaStr);
                                    // A false result means this frame is older than "from", which
                                    // ends reading for this camera only.
                                    if (!DealObjectData(objectDatas, metaData.DateTime, from, sessionId, item, metaItem))
                                    {
                                        break;
                                    }
                                    metaData = metaSource.GetPrevious();
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failure on one camera is logged, and the next camera is still
                            // read.
                            EnvironmentManager.Instance.Log(true, "MetadataSearch", "Error reading metadata of " + item.Name + ": " + ex.Message);
                        }
                        finally
                        {
                            metaSource.Close();
                        }
                    }
                }
            }

            _metadataParsing = false;
            // Setting the read time to now lets objects beginning before now pass the loop's time
            // check, so they go out once their 10 s wait ends.
            Interlocked.Exchange(ref _metadataDataTimeTicks, DateTime.Now.Ticks);

            // 等待后台任务完成，确保所有结果都已返回
            if (_prepareTask != null)
            {
                // Waiting here means every remaining result has been delivered by the time Search
                // returns.
                _prepareTask.Wait();
            }
        }

        private bool DealObjectData(List<ObjectData> objectDatas, DateTime dateTime, DateTime from, Guid sessionId, Item camera, Item metadata)
        {
            // One wall-clock timestamp, in Unix milliseconds, marks every object updated from this
            // frame.
            long timestamp = DateTimeOffset.Now.ToUnixTimeMilliseconds();
            // Checked per frame, so a frame older than "from" stops reading even when it holds no
            // objects, and none of its objects are merged.
            if (dateTime < from)
            {
                return false;
            }

            foreach (var data in objectDatas)
            {
                if (data.objType == _searchType)
                {
                    // 将边界框转换到视频窗口坐标系统
                    Rect boundingBox = ObjectData.GetBoundingBox(data);

                    if (_searchResults.TryGetValue(data.guid, out SearchMetadata searchMetadata))
                    {
                        // Merges the new frame's data into the stored object with ObjectData's +
                        // operator.
                        searchMetadata.objData += data;

                        // Frames come newest first, so beginTime moves back to this older frame
                        // while endTime stays at the first frame seen.
                        searchMetadata.beginTime = dateTime;

                        bool isMoreLikely = data.likelihood > searchMetadata.objData.likelihood;
                        bool hasPlateImage = data.vehicle.plateNumber != null && (!String.IsNullOrEmpty(data.vehicle.plateImageUrl) || !String.IsNullOrEmpty(data.vehicle.plateImage));
                        // A more likely detection, or a plate number with a plate image, takes
                        // over likelihood and trigger time. Trigger time is frame time minus
                        // analyticsTime in milliseconds: 12:00:10.000 with 400 gives 12:00:09.600.
                        if (isMoreLikely || hasPlateImage)
                        {
                            searchMetadata.objData.likelihood = data.likelihood;
                            searchMetadata.triggerTime = dateTime.AddMilliseconds(-(long)data.analyticsTime);
                        }

                        // The stored box is replaced by a non-empty one when none is stored yet or
                        // when this detection takes over.
                        if (Rect.Empty != boundingBox && (Rect.Empty == searchMetadata.box || isMoreLikely || hasPlateImage))
                        {
                            searchMetadata.box = boundingBox;
                        }
                    }
                    else
                    {
                        // First sighting: begin, end and trigger time all come from this frame.
                        data.init();
                        searchMetadata = new SearchMetadata()
                        {
                            sessionId = sessionId,
                            cameraItem = camera,
                            metadataItem = metadata,
                            objData = data,
                            beginTime = dateTime,
                            endTime = dateTime,
                            triggerTime = dateTime.AddMilliseconds(-(long)data.analyticsTime),
                            box = boundingBox
                        };
                    }

                    // Refreshing updateTime restarts the 10 s wait, so an object is not emitted
                    // while updates keep coming within 10 s.
                    searchMetadata.updateTime = timestamp;

                    if (Rect.Empty != boundingBox)
                    {
                        if (boundingBox.Width > 0d && boundingBox.Height > 0d)
                        {
                            // The path point is the box center: x 0.2, y 0.3, width 0.1, height
                            // 0.2 gives (0.25, 0.4). Boxes without a positive size add no point.
                            Point pathPoint = new Point(boundingBox.X + boundingBox.Width / 2, boundingBox.Y + boundingBox.Height / 2);

                            if (Rect.Empty != boundingBox && !Double.IsNaN(pathPoint.X) && !Double.IsNaN(pathPoint.Y))
                            {
                                // Inserting at the front keeps the path oldest first, since frames
                                // arrive newest first; a track box for the same adjusted time
                                // overwrites the earlier one.
                                searchMetadata.pathPoints.Insert(0, pathPoint);
                                searchMetadata.trackBoxs[dateTime.AddMilliseconds(-(long)data.analyticsTime)] = boundingBox;
                            }
                        }
                    }

                    // Writes the entry back, which adds it on first sighting.
                    _searchResults[data.guid] = searchMetadata;
                }
            }

            return true;
        }

        /// <summary>
        /// Returns true only when the hardware model of the camera's parent contains the
        /// manufacturer name; any exception while looking it up gives false.
        /// </summary>
        private bool CheckIsCameraType(global::VideoOS.Platform.Item camera)
        {
            try
            {

                Camera curCamera = new Camera(camera.FQID);
                Hardware camHardware = new Hardware(EnvironmentManager.Instance.CurrentSite.ServerId, curCamera.ParentItemPath);
                if (!camHardware.Model.Contains(RalvaRio.Common.ManufacturerName))
                {
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Maps x and y, as fractions of the grid, to a cell of the region grid, clamps it into the
        /// grid and reads that row-major cell in selectRegion, where '1' means selected. Example: a
        /// 10 by 8 grid with x 0.55 and y 0.3 gives column 5, row 2 and index 25; x 1.0 is clamped
        /// to column 9. A null region accepts every point, and an index past the string's end
        /// rejects it.
        /// </summary>
        public bool RegionCheck(RegionSelection regionValue, string selectRegion, double x, double y)
        {
            if (regionValue == null)
            {
                return true;
            }

            int rx = (int)(x * regionValue.Size.Width);
            int ry = (int)(y * regionValue.Size.Height);
            rx = Math.Max(0, Math.Min(regionValue.Size.Width - 1, rx));
            ry = Math.Max(0, Math.Min(regionValue.Size.Height - 1, ry));
            int cellIndex = ry * regionValue.Size.Width + rx;
            return cellIndex < selectRegion.Length && selectRegion[cellIndex] == '1';
        }
    }
}
