/*
 * Shows one search result, human or vehicle, as an image with its bounding box and tracking path
 * drawn over it. Init must run first: it stores the result, picks the path color, keeps the box
 * and path points as fractions of the image, and builds the duration and time text. When the image
 * grid is resized, the handler asks ImageDownloader for pictures sized to the grid, tagged with
 * this control's _guid. It also scales the box and path into pixel positions. The download
 * callback moves onto the UI thread to set the images, end loading and show the overlay. Close
 * passes the same _guid to the downloader.
 */
using ObjectSearch.Human.SearchAgent;
using ObjectSearch.SearchCommon.ImageDownload;
using ObjectSearch.Vehicle.SearchAgent;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using VideoOS.Platform;
using VideoOS.Platform.Client;
using VideoOS.Platform.Search;
using Size = System.Windows.Size;

namespace ObjectSearch.SearchCommon
{
  public partial class SearchResultControl : SearchResultUserControl
  {
    private Guid _guid;
    private SearchResultData _searchResultData;
    private string _eventTime;
    private string _duration;
    private double _textBlockWidth;
    public double LineWidth { get; set; }
    public Point TrackingBoxPoint { get; set; }
    public Size TrackingBoxSize { get; set; }
    public PointCollection TrackingLinePoints { get; set; }
    public string DurationAndEventTime { get; set; }
    public double DurationAndEventTimeFontSize { get; set; }
    public double TrackingLinePointWidth { get; set; }

    public double TrackingLineInnerPointWidth { get; set; }
    public Point TrackingLineBeginPoint { get; set; }
    public Point TrackingLineEndPoint { get; set; }
    public Point TrackingLineBeginInnerPoint { get; set; }
    public Point TrackingLineEndInnerPoint { get; set; }
    public SolidColorBrush TrackingLineColor { get; set; }
    private Rect trackingBox { get; set; }
    private List<Point> trackingLines { get; set; }
    /// <summary>
    /// DataContext is the control itself, so the XAML binds to the properties above. The _guid is
    /// unique per instance.
    /// </summary>
    public SearchResultControl()
    {
      InitializeComponent();
      DataContext = this;

      this._guid = Guid.NewGuid();
    }

    /// <summary>
    /// Each request carries _guid and ImageDownloadCallback, which ties the downloaded bitmaps back
    /// to this control.
    /// </summary>
    private void RequestImage(Item item, DateTime time, Rect box, int width, int height, bool reqSmallImg)
    {
      ImageDownloader.ImageDownloadParams para =
        new ImageDownloader.ImageDownloadParams()
        {
          item = item,
          dateTime = time,
          rect = box,
          width = width,
          height = height,
          guid=_guid,
          reqSmallImg = reqSmallImg,
          callback = ImageDownloadCallback
      };

      ImageDownloader.Instance.PushImageRequest(para);
    }

    /// <summary>
    /// This runs through CallOnUiThread because it touches UI elements. A null bitmap keeps the
    /// current source. Loading ends and the overlay appears even when both bitmaps are null.
    /// </summary>
    private void ImageDownloadCallback(BitmapSource imgBitmap, BitmapSource objBitmap)
    {
      ClientControl.Instance.CallOnUiThread(new Action(delegate()
      {
        if (imgBitmap != null)
        {
          OriginalImage.Source = imgBitmap;
        }
        if (objBitmap != null)
        {
          ObjectImage.Source = objBitmap;
        }

        IsLoading = false;
        OverlayCanvas.Visibility = Visibility.Visible;
      }));
    }

    /// <summary>
    /// One second is added, so the span counts both ends. From 10:00:00 to 10:00:05 this gives
    /// 00:00:06. Hours come from TotalHours, so a 25-hour span shows 25 and does not wrap to 01.
    /// </summary>
    private string getDuration(DateTime beginTime, DateTime endTime)
    {
      TimeSpan ts = endTime - beginTime + TimeSpan.FromSeconds(1);
      return $"{(int)ts.TotalHours:D2}:{ts.Minutes:D2}:{ts.Seconds:D2}";
    }

    public override void Close()
    {
      ImageDownloader.Instance.RemoveImageRequest(_guid, new ImageDownloader.ImageDownloadParams(), true);
    }

    private void Control_PropertyChanged(object sender,
                                            PropertyChangedEventArgs e)
    {
    }

    /// <summary>
    /// Size changes reach here only after Init, which sets _searchResultData, trackingBox and
    /// trackingLines. The new size is truncated to whole pixels.
    /// </summary>
    private void OriginalImgGrid_SizeChanged(object sender, SizeChangedEventArgs e)
    {
      int width = (int)e.NewSize.Width;
      int height = (int)e.NewSize.Height;


      HumanSearchResultData humanSearchResultData = _searchResultData as HumanSearchResultData;
      if (humanSearchResultData != null)
      {
        string image = humanSearchResultData.Image;
        // With no embedded image, the small image is requested from the downloader and shown with
        // Uniform. With one, the image is decoded from base64 and shown at once with
        // UniformToFill.
        ObjectImage.Stretch = image == string.Empty ? Stretch.Uniform : Stretch.UniformToFill;
        RequestImage(humanSearchResultData.Item, humanSearchResultData.TriggerTime, trackingBox, width, height, image == string.Empty);
        if (image != string.Empty)
        {
          ObjectImage.Source = GetImageSourceByBase64(image);
        }
      }
      else
      {
        VehicleSearchResultData vehicleSearchResultData = _searchResultData as VehicleSearchResultData;
        if (vehicleSearchResultData != null)
        {
          string image = vehicleSearchResultData.Image;
          ObjectImage.Stretch = image == string.Empty ? Stretch.Uniform : Stretch.UniformToFill;
          RequestImage(vehicleSearchResultData.Item, vehicleSearchResultData.TriggerTime, trackingBox, width, height, image == string.Empty);
          if (image != string.Empty)
          {
            ObjectImage.Source = GetImageSourceByBase64(image);
          }
        }
      }

      // The box is stored as fractions of the image. X 0.25 with width 0.5 on a 400-pixel-wide
      // image gives a left edge of 100 and a width of 200.
      if (Rect.Empty != this.trackingBox)
      {
        TrackingBoxPoint = new Point(trackingBox.X * OriginImg.ActualWidth, trackingBox.Y * OriginImg.ActualHeight);
        TrackingBoxSize = new Size(trackingBox.Width * OriginImg.ActualWidth, trackingBox.Height * OriginImg.ActualHeight);
        OnPropertyChanged("TrackingBoxPoint");
        OnPropertyChanged("TrackingBoxSize");
        // The clip removes the box area from the whole image, so the track line is not drawn
        // inside the box.
        var clipGeo = new CombinedGeometry(GeometryCombineMode.Exclude, new RectangleGeometry(new Rect(0, 0, OriginImg.ActualWidth, OriginImg.ActualHeight)), new RectangleGeometry(new Rect(TrackingBoxPoint.X, TrackingBoxPoint.Y, TrackingBoxSize.Width, TrackingBoxSize.Height)));
        TrackLine.Clip = clipGeo;
      }

      // The points keep the path order, repeated points included.
      var pointSet = new List<Point>();
      foreach (var p in this.trackingLines)
      {
        pointSet.Add(new Point(p.X * OriginImg.ActualWidth, p.Y * OriginImg.ActualHeight));
      }

      TrackingLinePoints = new PointCollection(pointSet);
      OnPropertyChanged("TrackingLinePoints");

      if (pointSet.Count > 0)
      {
        // The markers are positioned by their top-left corner, so half the width is subtracted to
        // center them. A start at (100,50) puts the 8-wide outer marker at (96,46) and the 4-wide
        // inner one at (98,48).
        TrackingLinePointWidth = 8;
        TrackingLineInnerPointWidth = TrackingLinePointWidth / 2; 
        var begin = trackingLines.First();
        var end = trackingLines.Last();
        var realBegin = new Point(begin.X * OriginImg.ActualWidth, begin.Y * OriginImg.ActualHeight);
        var realEnd = new Point(end.X * OriginImg.ActualWidth, end.Y * OriginImg.ActualHeight);
        TrackingLineBeginPoint = new Point(realBegin.X - TrackingLinePointWidth / 2, realBegin.Y - TrackingLinePointWidth / 2);
        TrackingLineEndPoint = new Point(realEnd.X - TrackingLinePointWidth / 2, realEnd.Y - TrackingLinePointWidth / 2);

        TrackingLineBeginInnerPoint = new Point(realBegin.X - TrackingLineInnerPointWidth / 2, realBegin.Y - TrackingLineInnerPointWidth / 2);
        TrackingLineEndInnerPoint = new Point(realEnd.X - TrackingLineInnerPointWidth / 2, realEnd.Y - TrackingLineInnerPointWidth / 2);
        OnPropertyChanged("TrackingLinePointWidth");
        OnPropertyChanged("TrackingLineBeginPoint");
        OnPropertyChanged("TrackingLineEndPoint");

        var trackingArea = new Rect(TrackingBoxPoint.X, TrackingBoxPoint.Y, TrackingBoxSize.Width, TrackingBoxSize.Height);

        // A start or end marker that falls inside the scaled box is hidden. Otherwise it stays
        // visible.
        var startPointVisibility = trackingArea.Contains(realBegin) ? Visibility.Hidden : Visibility.Visible;
        var endPointVisibility = trackingArea.Contains(realEnd) ? Visibility.Hidden : Visibility.Visible;

        StartPoint.Visibility = startPointVisibility;
        EndPoint.Visibility = endPointVisibility;
      }
    }

    /// <summary>
    /// Only a Grid sender is handled. If the measured text plus a 20-pixel margin is wider than the
    /// grid, only the event time is shown. With text 150 wide and a grid 160 wide, 170 &gt; 160, so
    /// the duration is dropped.
    /// </summary>
    private void TextBlock_SizeChanged(object sender, SizeChangedEventArgs e)
    {
      int width = (int)e.NewSize.Width;
      if (sender is Grid)
      {
        if (_textBlockWidth + 20 > width)
        {
          DurationAndEventTime = _eventTime.ToString();
        }
        else
        {
          DurationAndEventTime = _duration + "    " + _eventTime;
        }
        OnPropertyChanged("DurationAndEventTime");
      }
    }

    public override void Init(SearchResultData searchResultData)
    {
      #region Set tracking line information

      // The font size must be set before GetTextWidth runs, because the measurement uses it.
      LineWidth = 2;
      DurationAndEventTimeFontSize = 10;
      _searchResultData = searchResultData;
      // The overlay stays hidden until ImageDownloadCallback shows it.
      IsLoading = true;
      OverlayCanvas.Visibility = Visibility.Hidden;
      // If the data is neither human nor vehicle, the text stays empty and the box, path and times
      // are left unset.
      string durationAndEventTime = "";
      
      if (searchResultData is HumanSearchResultData humanInfo)
      {
        TrackingLineColor = new SolidColorBrush(Color.FromRgb(245, 227, 9));
        this.trackingBox = humanInfo.Box;
        this.trackingLines = humanInfo.PathPoints;
        _eventTime = humanInfo.TriggerTime.ToLocalTime().ToString();
        _duration = getDuration(humanInfo.BeginTime, humanInfo.EndTime);
        durationAndEventTime = _duration + "    " + _eventTime;
      }
      else
      {
        VehicleSearchResultData vehicleInfo = searchResultData as VehicleSearchResultData;
        if (vehicleInfo != null)
        {
          TrackingLineColor = new SolidColorBrush(Color.FromRgb(50, 139, 236));
          this.trackingBox = vehicleInfo.Box;
          this.trackingLines = vehicleInfo.PathPoints;
          _eventTime = vehicleInfo.TriggerTime.ToLocalTime().ToString();
          _duration = getDuration(vehicleInfo.BeginTime, vehicleInfo.EndTime);
          durationAndEventTime = _duration + "    " + _eventTime;
        }
      }

      // The full duration-plus-time string is measured once here. TextBlock_SizeChanged later
      // compares each new grid width against it.
      _textBlockWidth = GetTextWidth(durationAndEventTime);
      DurationAndEventTime = durationAndEventTime;
      #endregion
    }

    /// <summary>
    /// The text is measured in Segoe UI at DurationAndEventTimeFontSize, using this control's DPI
    /// scale.
    /// </summary>
    private double GetTextWidth(string text)
    {
      FormattedText formattedText = new FormattedText(
                                                      text,
                                                      CultureInfo.CurrentCulture,
                                                      FlowDirection.LeftToRight,
                                                      new Typeface("Segoe UI"),
                                                      DurationAndEventTimeFontSize,
                                                      Brushes.Black,
                                                      VisualTreeHelper.GetDpi(this).PixelsPerDip
                                                      );
      return formattedText.Width;
    }
    private ImageSource GetImageSourceByBase64(string img)
    {
      // Null, empty and "-" mean there is no image.
      if (string.IsNullOrEmpty(img) || img == "-")
      {
        return null;
      }
      try
      {
        // Whitespace is removed before the base64 decode.
        string s = new string(img.Where(c => !char.IsWhiteSpace(c)).ToArray());
        using (var stream = new MemoryStream(Convert.FromBase64String(s)))
        {
          BitmapImage image = new BitmapImage();
          image.BeginInit();
          // OnLoad reads the whole stream during EndInit, so the image still works after the using
          // block disposes the stream. Freeze makes the image immutable.
          image.CacheOption = BitmapCacheOption.OnLoad;
          image.StreamSource = stream;
          image.EndInit();
          image.Freeze();
          return image;
        }
      }
      catch (Exception)
      {
        // Any decode or load failure gives null, which leaves ObjectImage without a source.
        return null;
      }
    }
  }
}
