// Stands in for the host SDK's video sources (VideoOS.Platform.Live, VideoOS.Platform.Data) and the
// smart client's playback messages. The site file holds no video, so a live source reports nothing
// and a playback source finds no frame.
using System;
using VideoOS.Platform.Client;
using VideoOS.Platform.Data;
using VideoOS.Platform.Messaging;

namespace VideoOS.Platform
{
    /// <summary>The host's "connection to the server lost"; nothing here loses its connection.</summary>
    public class CommunicationMIPException : Exception
    {
    }

    public partial class FQID
    {
        public string ObjectIdString { get; set; }

        public bool EqualGuids(FQID other)
        {
            return other != null && ObjectId == other.ObjectId;
        }
    }

    public partial class Configuration
    {
        /// <summary>A camera of the site by its id; null when the site has none with that id.</summary>
        public Item GetItem(FQID fqid)
        {
            foreach (var rs in Site.RecordingServers)
                foreach (var hw in rs.Hardware)
                    foreach (var cam in hw.Cameras)
                        if (cam.Id == fqid.ObjectId)
                            return new Item(new FQID(EnvironmentManager.Instance.MasterSite.ServerId, hw.Id, cam.Id, FolderType.No, Kind.Camera), cam.Name);
            return null;
        }
    }

    public partial class EnvironmentManager
    {
        public void ExceptionHandler(string where, Exception ex)
        {
            Log("Host", true, where, ex.ToString());
        }

        public void ExceptionDialog(string where, Exception ex)
        {
            Log("Host", true, where, ex.ToString());
        }
    }
}

namespace VideoOS.Platform.Data
{
    public enum BitmapFormat
    {
    }

    public class BitmapData : IDisposable
    {
        public DateTime DateTime { get; set; }
        public DateTime NextDateTime { get; set; }
        public DateTime PreviousDateTime { get; set; }
        public bool IsPreviousAvailable { get; set; }

        public int GetPlaneWidth(int plane) { return 0; }
        public int GetPlaneHeight(int plane) { return 0; }
        public int GetPlaneStride(int plane) { return 0; }
        public IntPtr GetPlanePointer(int plane) { return IntPtr.Zero; }

        public void Dispose()
        {
        }
    }

    public class BitmapVideoSource
    {
        public BitmapVideoSource(Item item)
        {
            Item = item;
        }

        public Item Item { get; }
        public int Width { get; set; }
        public int Height { get; set; }

        public void SetKeepAspectRatio(bool keepAspectRatio, bool fillWithBlack) { }
        public void SetWidthHeight() { }
        public void Init(int width, int height, BitmapFormat format) { }
        public void Close() { }
        public void GoTo(DateTime dateTime, string direction) { }

        public BitmapData GetBegin() { return null; }
        public BitmapData GetEnd() { return null; }
        public BitmapData GetPrevious() { return null; }
        public BitmapData GetPreviousSequence() { return null; }
        public BitmapData GetNextSequence() { return null; }
        public object GetNext() { return null; }
        public object GetAtOrBefore(DateTime dateTime) { return null; }
    }
}

namespace VideoOS.Platform.Live
{
    [Flags]
    public enum LiveStatusFlags
    {
        CameraConnectionLost = 1,
    }

    public class LiveSourceBitmapContent : BitmapData
    {
    }

    public class LiveContentEventArgs : EventArgs
    {
        public object LiveContent { get; set; }
        public Exception Exception { get; set; }
    }

    public class LiveStatusEventArgs : EventArgs
    {
        public LiveStatusFlags CurrentStatusFlags { get; set; }
    }

    public class BitmapLiveSource
    {
        public event EventHandler LiveContentEvent;
        public event EventHandler LiveStatusEvent;

        public BitmapLiveSource(Item item, BitmapFormat format)
        {
            Item = item;
        }

        public Item Item { get; }
        public int Width { get; set; }
        public int Height { get; set; }
        public bool LiveModeStart { get; set; }
        public bool SingleFrameQueue { get; set; }

        public void Init() { }
        public void SetWidthHeight() { }
        public void Close() { }
    }
}

namespace VideoOS.Platform.Messaging
{
    public class PlaybackCommandData
    {
        public string Command { get; set; }
        public DateTime DateTime { get; set; }
    }

    public class PlaybackTimeInformationData
    {
        public FQID Item { get; set; }
        public DateTime CurrentTime { get; set; }
        public DateTime NextTime { get; set; }
        public DateTime PreviousTime { get; set; }
    }

    /// <summary>
    /// Messages of the window's playback controller. The host keeps one per window; the in-process
    /// bus here has one window, so it matches by message id.
    /// </summary>
    public class PlaybackControllerFilter : MessageIdFilter
    {
        public PlaybackControllerFilter(string messageId, WindowInformation windowInformation) : base(messageId)
        {
            WindowInformation = windowInformation;
        }

        public WindowInformation WindowInformation { get; }
    }

    /// <summary>Messages of one window; matched by message id on the one-window bus here.</summary>
    public class WindowFilter : MessageIdFilter
    {
        public WindowFilter(string messageId, WindowInformation windowInformation) : base(messageId)
        {
            WindowInformation = windowInformation;
        }

        public WindowInformation WindowInformation { get; }
    }
}
