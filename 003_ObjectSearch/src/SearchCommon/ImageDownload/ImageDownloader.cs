/*
 * Serves still-frame requests one at a time from a single shared instance driven by a 50 ms timer.
 * Callers queue requests with PushImageRequest under a guid; the newest push goes to the front,
 * and a repeat push for the same guid replaces its parameters, so the latest requests are served
 * first. Each tick takes the front request, reuses or creates a JPEG source per camera item, and
 * fetches the frame nearest the requested time, plus optionally a crop around the object. It
 * passes both to the callback and removes the request. Close stops the timer and releases all
 * cached sources.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;
using VideoOS.Platform;
using VideoOS.Platform.ConfigurationItems;
using VideoOS.Platform.Data;

namespace ObjectSearch.SearchCommon.ImageDownload
{
    internal class ImageDownloader
    {
        /// <summary>
        /// The instance, and with it the running timer, is created on first access to Instance.
        /// </summary>
        private readonly static Lazy<ImageDownloader> _lazy = new Lazy<ImageDownloader>(() => { return new ImageDownloader(); });
        public delegate void DownloadImageResponse(BitmapSource imgBitmap, BitmapSource objBitmap);

        /// <summary>
        /// rect is read as fractions of the frame, since the full-frame crop is 0,0,1,1.
        /// </summary>
        public struct ImageDownloadParams
        {
            public VideoOS.Platform.Item item;
            public DateTime dateTime;
            public Guid guid;
            public Rect rect;
            public int width;
            public int height;
            public bool reqSmallImg;
            public DownloadImageResponse callback;

            public override int GetHashCode()
            {
                return base.GetHashCode();
            }

            public override bool Equals(object obj)
            {
                return base.Equals(obj);
            }

            /// <summary>
            /// Compares every field except reqSmallImg and callback, so requests that differ only
            /// in those count as equal when RemoveImageRequest matches them.
            /// </summary>
            public static bool operator ==(ImageDownloadParams pre, ImageDownloadParams next)
            {
                return pre.item == next.item && pre.dateTime == next.dateTime && pre.guid == next.guid && pre.rect == next.rect
                    && pre.width == next.width && pre.height == next.height;
            }

            public static bool operator !=(ImageDownloadParams pre, ImageDownloadParams next)
            {
                return !(pre == next);
            }
        }

        /// <summary>
        /// One source per camera item, kept across requests and closed only in Close.
        /// </summary>
        private ConcurrentDictionary<VideoOS.Platform.Item, JPEGVideoSource> _videoSources = new ConcurrentDictionary<VideoOS.Platform.Item, JPEGVideoSource>();
        private ConcurrentDictionary<Guid, ImageDownloadParams> _downloadParams = new ConcurrentDictionary<Guid, ImageDownloadParams>();
        /// <summary>
        /// Queue order of guids, with the front served next; every access locks on the list itself.
        /// </summary>
        private List<Guid> _sortGuids = new List<Guid>();

        System.Timers.Timer _downloadTimer = new System.Timers.Timer();

        private ImageDownloader()
        {
            _downloadTimer.Elapsed += onPoolTimer;
            _downloadTimer.Interval = 50;
            _downloadTimer.AutoReset = true;
            _downloadTimer.Start();
        }

        public static ImageDownloader Instance
        {
            get { return _lazy.Value; }
        }

        private void onPoolTimer(object sender, System.Timers.ElapsedEventArgs e)
        {
            if(_sortGuids.Count == 0)
            {
                return;
            }

            // Stopping the timer keeps ticks from overlapping while a download runs; it is started
            // again once the request is handled or dropped.
            _downloadTimer.Stop();

            // The front of the list is the most recently pushed request; the list is read under its
            // lock. A request removed meanwhile has no parameters: its guid is dropped and the
            // timer goes on.
            Guid guid;
            ImageDownloadParams args;
            lock (_sortGuids)
            {
                guid = _sortGuids.FirstOrDefault();
                if (!_downloadParams.TryGetValue(guid, out args))
                {
                    _sortGuids.Remove(guid);
                    _downloadTimer.Start();
                    return;
                }
            }
            BitmapSource imgBitmap = null;
            BitmapSource objBitmap = null;

            try
            {
                if(!_videoSources.TryGetValue(args.item, out JPEGVideoSource jpegVideo))
                {
                    jpegVideo = new JPEGVideoSource(args.item);
                    jpegVideo.SetKeepAspectRatio(false, true);
                    jpegVideo.Init(args.width, args.height);
                    _videoSources.TryAdd(args.item, jpegVideo);
                }

                // Size and crop are set on each use because a cached source may still hold the
                // values of an earlier request.
                jpegVideo.Width = args.width;
                jpegVideo.Height = args.height;
                jpegVideo.SetWidthHeight();
                jpegVideo.SetCropRectangle(0, 0, 1, 1);
                JPEGData jpegData = jpegVideo.GetNearest(args.dateTime) as JPEGData;
                // When no frame is found nearest the time, the next frame is tried.
                if (jpegData == null)
                {
                    jpegData = jpegVideo.GetNext() as JPEGData;
                }
                    
                if (jpegData != null)
                {
                    imgBitmap = jpegData.ConvertToBitmapSource();
                }

                // Widens the box by 20% of its size on each side, clamping the origin at 0 and the
                // size at 1. Example: x 0.5, y 0.4, width 0.1, height 0.2 gives a crop at 0.48,
                // 0.36 of size 0.14 by 0.28.
                if (Rect.Empty != args.rect && args.reqSmallImg)
                {
                    double x = Math.Max(args.rect.X - args.rect.Width * 0.2, 0);
                    double y = Math.Max(args.rect.Y - args.rect.Height * 0.2, 0);
                    double width = Math.Min(args.rect.Width * 1.4, 1);
                    double height = Math.Min(args.rect.Height * 1.4, 1);
                    jpegVideo.SetCropRectangle(x, y, width, height);
                    JPEGData cropData = jpegVideo.GetNearest(args.dateTime) as JPEGData;
                    if (cropData == null)
                    {
                        cropData = jpegVideo.GetNext() as JPEGData;
                    }
                        
                    if ( cropData != null)
                    {
                        objBitmap = cropData.ConvertToBitmapSource();
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure is only logged; the callback still runs with whatever bitmaps were
                // obtained, and either may be null.
                EnvironmentManager.Instance.Log(true, "onPoolTimer", ex.Message);
            }

            // Runs on the timer's thread pool thread, not the thread that pushed the request.
            args.callback(imgBitmap, objBitmap);
            // Passing the served parameters means that a newer push for the same guid, made during
            // the download, does not match, so that request stays queued.
            RemoveImageRequest(guid, args);
            _downloadTimer.Start();
        }

        public void PushImageRequest(ImageDownloadParams para)
        {
            _downloadParams.AddOrUpdate(para.guid,para, (key, value) => para);

            lock (_sortGuids)
            {
                // Dropping any earlier entry for the guid before inserting at the front keeps each
                // guid in the list only once.
                _sortGuids.RemoveAll((tmpGuid) => tmpGuid == para.guid);
                _sortGuids.Insert(0, para.guid);
            }
        }

        /// <summary>
        /// Removes only when the stored parameters equal the given ones under ==, so a request
        /// replaced meanwhile is not dropped by a caller holding the old parameters.
        /// </summary>
        public void RemoveImageRequest(Guid guid, ImageDownloadParams item, bool force=false)
        {
            // With force set, the request is removed even when the stored parameters differ.
            if(_downloadParams.TryGetValue(guid, out ImageDownloadParams storedParams) && item == storedParams || force)
            {
                _downloadParams.TryRemove(guid, out ImageDownloadParams removedParam);

                lock (_sortGuids)
                {
                    _sortGuids.RemoveAll((tmpGuid) => tmpGuid == guid);
                }
            }
        }
        
        /// <summary>
        /// Stops and disposes the timer, closes every cached source and empties both the parameters
        /// and the queue.
        /// </summary>
        public void Close()
        {
            _downloadTimer.Stop();
            _downloadTimer.Elapsed -= onPoolTimer;
            _downloadTimer.Dispose();


            foreach(var item in _videoSources)
            {
                item.Value.Close();
            }
            _videoSources.Clear();

            _downloadParams.Clear();
            lock (_sortGuids)
            {
                _sortGuids.Clear();
            }
        }
    }
}
