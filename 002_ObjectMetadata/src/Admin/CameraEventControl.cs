/*
 * Lists the hardware device events found on the camera, microphone, input and output devices of
 * every recording server, shows which devices have each event enabled, and lets the user change
 * that per event. FillContent resets state, gathers devices and their event states through
 * addCamEvent and addEvent into _dicCams and _events, fills one row per event name with
 * setRowValue, then calls SortDataEvent. An operation button or device link calls
 * ColOperation_ButtonClick. It either opens a device picker or asks to clear all devices, writes
 * the result through setCamEvent and setEvent, then updates the row's EventInfo entries in place.
 * Rows share their EventInfoArray objects with _events through Tag.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using ObjectMetadata.Background;
using ObjectMetadata.Common;
using VideoOS.Platform;
using VideoOS.Platform.ConfigurationItems;

namespace ObjectMetadata.Admin
{
  public partial class CameraEventControl : MsNodeControl
  {
    /// <summary>
    /// Indices follow the order the columns are added to dataEvent: Event, Device, Operation.
    /// </summary>
    private const int colEventIdx = 0;
    private const int colCameraIdx = 1;
    private const int colOperateIdx = 2;

    /// <summary>
    /// Maps an event display name to its device kind and per-device state. It is null until
    /// FillContent finds cameras, and row Tags point at these same objects.
    /// </summary>
    private Dictionary<string, EventInfoArray> _events;
    /// <summary>
    /// GUID to Item for the cameras from DeviceAssistant, plus the microphones, inputs and outputs
    /// that addCamEvent adds. setCamEvent uses it to pick which cameras to touch, and GetCamName
    /// uses it to resolve names.
    /// </summary>
    private Dictionary<Guid, Item> _dicCams;

    // Hidden events that are not really needed to be configured, to avoid confusing
    private readonly Dictionary<string, string> _eventInvalid = new()
    {
      {"(Dynamic) Device/IO/VirtualPort Falling", null},
      {"(Dynamic) Device/IO/VirtualPort Rising", null},
      {"(Dynamic) Device/Network/Lost Falling", null},
      {"(Dynamic) Device/Network/Lost Rising", null},
      {"(Dynamic) Monitoring/OperatingTime/LastClockSynchronization", null},
      {"(Dynamic) Monitoring/OperatingTime/LastReboot", null},
      {"(Dynamic) Monitoring/OperatingTime/LastReset", null},
      {"(Dynamic) Monitoring/ProcessorUsage", null},
      {"(Dynamic) RecordingConfig/JobState", null},
      {"(Dynamic) RecordingConfig/RecordingConfiguration", null},
      {"(Dynamic) RecordingConfig/RecordingJobConfiguration", null},
      {"(Dynamic) RecordingConfig/TrackConfiguration", null},
      {"(Dynamic) UserAlarm/Recurring/Interval Falling", null},
      {"(Dynamic) UserAlarm/Recurring/Interval Rising", null},
      {"(Dynamic) VideoSource/ImageTooBlurry/AnalyticsService Falling", null},
      {"(Dynamic) VideoSource/ImageTooBlurry/AnalyticsService Rising", null},
      {"Abandoned object event started", null},
      {"Abandoned object event stopped", null},
      {"Auto tracker event started", null},
      {"Auto tracker event stopped", null},
      {"Brute Force Attack", null},
      {"Crowd Detection Falling event", null},
      {"Crowd Detection Rising event", null},
      {"Cyber Attack", null},
      {"Defocus Start", null},
      {"Defocus Stop", null},
      {"Face Appearing", null},
      {"Face Disappearing", null},
      {"Fire Detection Started event", null},
      {"Fire Detection Stopped event", null},
      {"Illegal Access", null},
      {"IP conflict start event", null},
      {"IP conflict stop event", null},
      {"Loitering detection event started", null},
      {"Loitering detection event stopped", null},
      {"Object counting event started", null},
      {"Object removal event started", null},
      {"Object removal event stopped", null},
      {"Quarantine", null},
      {"Recordings Available Event", null},
      {"Running Detection Falling event", null},
      {"Running Detection Rising event", null},
      {"Scene change", null},
      {"Scene Change Stop", null},
      {"SD Card Error", null},
      {"SD Card Mounted", null},
      {"SD Card Removed", null},
      {"Stopped vehicle event started", null},
      {"Stopped vehicle event stopped", null},
      {"Tampering", null},
      {"Temperature Detection Started", null},
      {"Temperature Detection Stopped", null},
      {"Video Loss", null},
      {"Video Resumed", null},
    };

    /// <summary>
    /// A struct, so changing isEnabled on an entry taken from a list only takes effect once the
    /// copy is written back, as ColOperation_ButtonClick does.
    /// </summary>
    private struct EventInfo
    {
      public Guid devId;
      public bool isEnabled;
    }

    /// <summary>
    /// kind comes from whichever device first produced this event name in addEvent. It picks the
    /// noun in the device text and the item kind offered by the picker.
    /// </summary>
    private class EventInfoArray
    {
      public Guid kind;
      public List<EventInfo> devs;
    }

    /// <summary>
    /// Only these four kinds are present, and addEvent is only called with them, so indexing by
    /// EventInfoArray.kind finds an entry.
    /// </summary>
    private Dictionary<Guid, string> _dicDevName = new Dictionary<Guid, string>(); // Device GUID -> Device Name

    /// <summary>
    /// Camera has no entry, so the picker falls back to DeviceAssistant's server list for camera
    /// events. The values are the same list instances as the three fields below, so clearing and
    /// refilling them in addCamEvent shows up here.
    /// </summary>
    private Dictionary<Guid, List<Item>> _allDevSvrs = new Dictionary<Guid, List<Item>>(); // Device GUID -> Device list

    /// <summary>
    /// Each list holds one Item per recording server, and its children are that server's devices of
    /// the one kind.
    /// </summary>
    private List<Item> _allMics = new List<Item>();
    private List<Item> _allInputs = new List<Item>();
    private List<Item> _allOutputs = new List<Item>();

    public CameraEventControl()
    {
      InitializeComponent();

      // Close and Dispose both release this tooltip and set it to null, which is why the mouse
      // handlers use ?. on it.
      toolTip = new ToolTip();

      colOperation.LeftButtonToolTip = "Edit devices";
      colOperation.LeftButtonImage = MsImage.Png24Edit;
      colOperation.LeftButtonHoverImage = MsImage.Png24EditHover;
      colOperation.RightButtonToolTip = "Remove all devices";
      colOperation.RightButtonImage = MsImage.Png24Delete;
      colOperation.RightButtonHoverImage = MsImage.Png24DeleteHover;
      colOperation.SingleButtonToolTip = "Add devices";
      colOperation.SingleButtonImage = MsImage.Png24Add;
      colOperation.SingleButtonHoverImage = MsImage.Png24AddHover;
      // ColOperation_ButtonClick treats button index 0 as the add/edit path and any other index as
      // remove-all.
      colOperation.ButtonClick += (sender, e) =>
      {
        ColOperation_ButtonClick(e.RowIndex, e.ButtonIndex);
      };

      // Clicking the device text acts like the left edit button.
      colCamera.LinkTextClick += (sender, e) =>
      {
        // Open Edit page
        ColOperation_ButtonClick(e.RowIndex, 0);
      };

      _dicDevName.Add(Kind.Camera, "camera");
      _dicDevName.Add(Kind.Microphone, "microphone");
      _dicDevName.Add(Kind.InputEvent, "input");
      _dicDevName.Add(Kind.Output, "output");

      _allDevSvrs.Add(Kind.Microphone, _allMics);
      _allDevSvrs.Add(Kind.InputEvent, _allInputs);
      _allDevSvrs.Add(Kind.Output, _allOutputs);

      // Disable tooltips to avoid solidified tooltips when the mouse is too close
      dataEvent.ShowCellToolTips = false;

      // Manual binding of CellMouseEnter to intelligently display tooltips (truncate detection)
      dataEvent.CellMouseEnter += (s, e) =>
      {
        // Header cells have negative indices, and the operation column holds a button count rather
        // than text, so neither gets a tooltip.
        if (e.RowIndex < 0 || e.ColumnIndex < 0 || e.ColumnIndex == colOperateIdx)
        {
          return;
        }
        var cell = dataEvent[e.ColumnIndex, e.RowIndex];
        var value = cell.Value?.ToString();
        if (string.IsNullOrEmpty(value))
        {
          return;
        }

        // Padding is taken off the cell width before comparing. For a 200 px cell with 12 px
        // padding on each side, 176 px is available, so text measuring 190 px gets a tooltip and
        // 150 px text does not.
        var cellRect = dataEvent.GetCellDisplayRectangle(e.ColumnIndex, e.RowIndex, false);
        using Graphics g = dataEvent.CreateGraphics();
        var style = cell.InheritedStyle;
        var textSize = g.MeasureString(value, style.Font);
        var availableWidth = cellRect.Width - style.Padding.Horizontal;
        if (textSize.Width > availableWidth)
        {
          var mousePos = dataEvent.PointToClient(Cursor.Position);
          // The 15 px offset keeps the tooltip from appearing under the cursor.
          toolTip?.Show(value, dataEvent, mousePos.X + 15, mousePos.Y + 15);
        }
      };
      dataEvent.CellMouseLeave += (s, e) =>
      {
        toolTip?.Hide(dataEvent);
      };
    }

    public override void FillContent()
    {
      // State is cleared first so that with no cameras the grid stays empty and _dicCams and
      // _events stay null.
      dataEvent.Rows.Clear();

      _dicCams = null;
      _events = null;

      // Without cameras nothing is listed, because other devices are only collected from hardware
      // that has a listed camera.
      var msCams = DeviceAssistant.Instance?.AllMsCams;
      if (msCams is not { Count: > 0 })
      {
        return;
      }

      // addCamEvent then adds microphones, inputs and outputs into this dictionary.
      var dicCams = DeviceAssistant.Instance?.ToDicItems(msCams);

      var events = new Dictionary<string, EventInfoArray>();
      addCamEvent(events, dicCams);

      // Assigned only after the walk has finished, so the fields never hold a half-built result.
      _dicCams = dicCams;
      _events = events;

      foreach (var pair in events)
      {
        var eventName = pair.Key;
        var cams = pair.Value;
        var iRow = dataEvent.Rows.Add();
        var row = dataEvent.Rows[iRow];

        row.Cells[colEventIdx].Value = eventName;
        // Rows are added in dictionary order and only reordered by SortDataEvent afterwards.
        setRowValue(row, cams);
      }

      // Actively sort, prioritizing rows with configurations
      SortDataEvent();
    }

    public override void Close()
    {
      if (toolTip != null)
      {
        toolTip.Dispose();
        toolTip = null;
      }
    }

    /// <summary>
    /// Walks server, then hardware, then cameras. Cameras missing from dicCams are skipped. A
    /// hardware's microphones, inputs and outputs are collected only if at least one of its cameras
    /// was listed; firstCamGUID only serves as that flag. Each such device becomes an Item whose
    /// parent is the server, goes into dicCams and the per-server list, and has its events
    /// recorded.
    /// </summary>
    private void addCamEvent(
      Dictionary<string, EventInfoArray> events,
      Dictionary<Guid, Item> dicCams)
    {
      // These lists are also referenced from _allDevSvrs, so they are emptied in place instead of
      // being replaced.
      _allMics.Clear();
      _allInputs.Clear();
      _allOutputs.Clear();

      var rsFolder = new RecordingServerFolder();
      var recordingServers = rsFolder.RecordingServers;
      foreach (var recordingServer in recordingServers)
      {
        // ObjectId is the recording server's GUID. It is used as the parent id of each device FQID
        // and as the FQID of the three per-kind server items.
        var svrFQID = new FQID(
          EnvironmentManager.Instance.MasterSite.ServerId,
          Guid.Empty,
          recordingServer.Guid,
          FolderType.SystemDefined,
          Kind.Server);

        var mics = new List<Item>();
        var inputs = new List<Item>();
        var outputs = new List<Item>();

        foreach (var hardware in recordingServer.HardwareFolder.Hardwares)
        {
          Guid firstCamGUID = Guid.Empty;
          foreach (var camera in hardware.CameraFolder.Cameras)
          {
            var guid = camera.Guid;
            if (dicCams.ContainsKey(guid))
            {
              if (firstCamGUID == Guid.Empty)
              {
                firstCamGUID = guid;
              }

              addEvent(Kind.Camera, events, guid, camera.HardwareDeviceEventFolder);
            }
          }

          if (firstCamGUID != Guid.Empty)
          {
            foreach (var microphone in hardware.MicrophoneFolder.Microphones)
            {
              var micFQID = new FQID(
                EnvironmentManager.Instance.MasterSite.ServerId,
                svrFQID.ObjectId,
                microphone.Guid,
                FolderType.UserDefined,
                Kind.Microphone);

              var itemMic = new Item(
                micFQID,
                microphone.Name);
              mics.Add(itemMic);
              // Putting non-camera devices in the same dictionary lets GetCamName, setCamEvent and
              // the picker resolve them by GUID like cameras.
              dicCams.Add(micFQID.ObjectId, itemMic);
              itemMic.HasChildren = VideoOS.Platform.HasChildren.Yes;
              itemMic.HasRelated = HasRelated.Yes;

              addEvent(Kind.Microphone, events, micFQID.ObjectId, microphone.HardwareDeviceEventFolder);
            }
            foreach (var inputEvent in hardware.InputEventFolder.InputEvents)
            {
              var inputFQID = new FQID(
                EnvironmentManager.Instance.MasterSite.ServerId,
                svrFQID.ObjectId,
                inputEvent.Guid,
                FolderType.UserDefined,
                Kind.InputEvent);

              var itemInput = new Item(
                inputFQID,
                inputEvent.Name);
              inputs.Add(itemInput);
              dicCams.Add(inputFQID.ObjectId, itemInput);
              itemInput.HasChildren = VideoOS.Platform.HasChildren.Yes;
              itemInput.HasRelated = HasRelated.Yes;

              addEvent(Kind.InputEvent, events, inputFQID.ObjectId, inputEvent.HardwareDeviceEventFolder);
            }
            foreach (var output in hardware.OutputFolder.Outputs)
            {
              var outputFQID = new FQID(
                EnvironmentManager.Instance.MasterSite.ServerId,
                svrFQID.ObjectId,
                output.Guid,
                FolderType.UserDefined,
                Kind.Output);

              var itemOutput = new Item(
                outputFQID,
                output.Name);
              outputs.Add(itemOutput);
              dicCams.Add(outputFQID.ObjectId, itemOutput);
              itemOutput.HasChildren = VideoOS.Platform.HasChildren.Yes;
              itemOutput.HasRelated = HasRelated.Yes;

              addEvent(Kind.Output, events, outputFQID.ObjectId, output.HardwareDeviceEventFolder);
            }
          }
        }

        // One Item per kind is built for the same server, each with that kind's children. A server
        // with no qualifying hardware still gets three items with empty child lists.
        var svrItem = new Item(
          svrFQID,
          recordingServer.Name);
        svrItem.SetChildren(mics);
        _allMics.Add(svrItem);

        svrItem = new Item(
          svrFQID,
          recordingServer.Name);
        svrItem.SetChildren(inputs);
        _allInputs.Add(svrItem);

        svrItem = new Item(
          svrFQID,
          recordingServer.Name);
        svrItem.SetChildren(outputs);
        _allOutputs.Add(svrItem);
      }
    }

    /// <summary>
    /// Repeats addCamEvent's filter, so it touches the same devices that were listed. Every such
    /// device of every kind is switched on for eventName if its GUID is a key in selectCams and off
    /// otherwise, so an empty dictionary clears the event everywhere. It stops at the first failed
    /// save, and saves already made stay in place.
    /// </summary>
    private bool setCamEvent(
      string eventName,
      Dictionary<Guid, string> selectCams)
    {
      var rsFolder = new RecordingServerFolder();
      var recordingServers = rsFolder.RecordingServers;

      foreach (var recordingServer in recordingServers)
      {
        foreach (var hardware in recordingServer.HardwareFolder.Hardwares)
        {
          Guid firstCamGUID = Guid.Empty;
          foreach (var camera in hardware.CameraFolder.Cameras)
          {
            var guid = camera.Guid;
            if (_dicCams.ContainsKey(guid))
            {
              if (firstCamGUID == Guid.Empty)
              {
                firstCamGUID = guid;
              }

              // Only the keys of selectCams matter; the values are never read.
              var isSelect = selectCams.ContainsKey(guid);
              if (!setEvent(eventName, isSelect, camera.HardwareDeviceEventFolder))
              {
                return false;
              }
            }
          }

          if (firstCamGUID != Guid.Empty)
          {
            foreach (var microphone in hardware.MicrophoneFolder.Microphones)
            {
              var isSelect = selectCams.ContainsKey(microphone.Guid);
              if (!setEvent(eventName, isSelect, microphone.HardwareDeviceEventFolder))
              {
                return false;
              }
            }
            foreach (var inputEvent in hardware.InputEventFolder.InputEvents)
            {
              var isSelect = selectCams.ContainsKey(inputEvent.Guid);
              if (!setEvent(eventName, isSelect, inputEvent.HardwareDeviceEventFolder))
              {
                return false;
              }
            }
            foreach (var output in hardware.OutputFolder.Outputs)
            {
              var isSelect = selectCams.ContainsKey(output.Guid);
              if (!setEvent(eventName, isSelect, output.HardwareDeviceEventFolder))
              {
                return false;
              }
            }
          }
        }
      }

      return true;
    }

    /// <summary>
    /// Each child item of each device event adds one EventInfo under its display name, unless the
    /// name is in _eventInvalid. For example, camera A enabled and microphone B disabled for the
    /// same name give one entry with two EventInfo. Its kind is Camera if A was seen first.
    /// </summary>
    private void addEvent(
      Guid kind,
      Dictionary<string, EventInfoArray> events,
      Guid devId,
      HardwareDeviceEventFolder hwef)
    {
      var hdefs = hwef.HardwareDeviceEvents;
      foreach (var hdef in hdefs)
      {
        var cis = hdef.HardwareDeviceEventChildItems;
        foreach (var ci in cis)
        {
          var evtName = ci.DisplayName;
          if (_eventInvalid.ContainsKey(evtName))
          {
            continue;
          }

          // A device counts as selected only when both flags are true; one without the other shows
          // as not selected.
          var state = ci.Enabled && ci.EventUsed;

          if (!events.TryGetValue(evtName, out var eiArray))
          {
            eiArray = new EventInfoArray();
            eiArray.kind = kind;
            eiArray.devs = new List<EventInfo>();
            events[evtName] = eiArray;
          }
          eiArray.devs.Add(new EventInfo()
          {
            devId = devId,
            isEnabled = state
          });
        }
      }
    }

    /// <summary>
    /// Sets Enabled and EventUsed to camContain on every child named eventName. It saves each
    /// parent event only if a flag actually changed. It logs and returns false on the first save
    /// exception, and returns true otherwise, including when no child has that name.
    /// </summary>
    private bool setEvent(
      string eventName,
      bool camContain,
      HardwareDeviceEventFolder hwef)
    {
      var hdefs = hwef.HardwareDeviceEvents;
      foreach (var hdef in hdefs)
      {
        var change = false;
        var cis = hdef.HardwareDeviceEventChildItems;
        foreach (var ci in cis)
        {
          if (ci.DisplayName != eventName)
          {
            continue;
          }

          if (camContain)
          {
            // Select
            if (!ci.Enabled)
            {
              change = true;
              ci.Enabled = true;
            }
            if (!ci.EventUsed)
            {
              change = true;
              ci.EventUsed = true;
            }
          }
          else
          {
            // Cancel select
            if (ci.Enabled)
            {
              change = true;
              ci.Enabled = false;
            }
            if (ci.EventUsed)
            {
              change = true;
              ci.EventUsed = false;
            }
          }
        }

        // Saving happens per parent event after all its children are updated, so several flag
        // changes cost one save.
        if (change)
        {
          try
          {
            hdef.Save();
          }
          catch(Exception ex)
          {
            EnvironmentManager.Instance.Log(false, "setEvent",
              $"Failed to save event '{eventName}': {ex.Message}");
            return false;
          }
        }
      }

      return true;
    }

    /// <summary>
    /// Tag keeps the EventInfoArray for ColOperation_ButtonClick. The operation cell holds a button
    /// count: 2 when some enabled device resolves to a name, which gives the edit and remove pair,
    /// and 1 otherwise, which gives the single add button.
    /// </summary>
    private void setRowValue(DataGridViewRow row, EventInfoArray cams)
    {
      row.Tag = cams;
      var linkText = GetCamName(cams, _dicCams);
      row.Cells[colCameraIdx].Value = linkText;
      if (linkText is { LinkText.Length: > 0 })
      {
        row.Cells[colOperateIdx].Value = 2;
      }
      else
      {
        row.Cells[colOperateIdx].Value = 1;
      }
    }

    /// <summary>
    /// Get the desired value for the Camera (device) column.
    /// </summary>
    private LinkTextDisplayData GetCamName(
      EventInfoArray cams,
      Dictionary<Guid, Item> dicCams)
    {
      // Counts enabled devices found in dicCams but names only the first two. Enabled Cam1, Cam2
      // and Cam3 give "Cam1, Cam2, ..." and " (3 cameras selected)". One device gives " (1 camera
      // selected)". None gives two empty strings.
      var count = 0;
      var sb = new StringBuilder();
      foreach (var ei in cams.devs)
      {
        if (!ei.isEnabled)
        {
          continue;
        }

        Item cam = null;
        if (dicCams.TryGetValue(ei.devId, out cam))
        {
          count++;
          if (count <= 2)
          {
            if (sb.Length > 0)
            {
              sb.Append(", ");
            }
            sb.Append(cam.Name);
          }
        }
      }
      if (count > 2)
      {
        sb.Append(", ...");
      }
      var text = sb.ToString();

      var extraText = "";
      if (count > 1)
      {
        // The noun is pluralised by adding "s", e.g. "input" becomes "inputs".
        var name = _dicDevName[cams.kind];
        extraText = string.Format(" ({0} {1}s selected)", count, name);
      }
      else if (count == 1)
      {
        var name = _dicDevName[cams.kind];
        extraText = " (1 " + name + " selected)";
      }

      return new LinkTextDisplayData(text, extraText);
    }

    /// <summary>
    /// Sorting dataEvent
    /// 1. Rows with configurations first
    /// 2. If both have or have no configurations, sort by name dictionary order
    /// </summary>
    private void SortDataEvent()
    {
      // Check if data exists
      if (dataEvent.Rows.Count <= 0)
      {
        // Rows are ordered by a key of 1 for rows with device text and 0 without, descending, then
        // by event name. Configured "B" therefore comes before unconfigured "A". The same row
        // objects are re-added, so their Tags and cell values carry over.
        return;
      }

      // Save all the data in the current row
      var rows = new List<DataGridViewRow>();
      foreach (DataGridViewRow row in dataEvent.Rows)
      {
        rows.Add(row);
      }

      // Sorting rules:
      // 1. First sort by configuration status (with configurations first)
      // 2. Then sort by name dictionary order
      var sortedRows = rows.OrderByDescending(row =>
          {
            // Configuration status: non-empty LinkText is considered as having configurations
            var linkData = row.Cells[colCameraIdx].Value as LinkTextDisplayData;
            return (linkData != null && !string.IsNullOrEmpty(linkData.LinkText)) ? 1 : 0;
          })
          .ThenBy(row => row.Cells[colEventIdx].Value?.ToString() ?? "")
          .ToList();

      // Clear and refill data, considering the Indexes of the rows
      dataEvent.SuspendLayout();
      // The rows are removed first so the same row objects can be added back in the new order.
      dataEvent.Rows.Clear();
      foreach (var row in sortedRows)
      {
        dataEvent.Rows.Add(row);
      }
      dataEvent.ResumeLayout();
    }

    /// <summary>
    /// Customize the sorting for the DataGridView dataEvent
    /// </summary>
    private void dataEvent_SortCompare(object sender, DataGridViewSortCompareEventArgs e)
    {
      // Only a header-click sort on the device column is customised: it compares full text
      // ordinally, with a missing value as "". Other columns keep the grid's default comparison.
      if (e.Column.Index == colCameraIdx)
      {
        var value1 = e.CellValue1 as LinkTextDisplayData;
        var value2 = e.CellValue2 as LinkTextDisplayData;

        var str1 = value1?.GetFullText() ?? "";
        var str2 = value2?.GetFullText() ?? "";
        e.SortResult = string.Compare(str1, str2, StringComparison.Ordinal);
        e.Handled = true;
      }
    }

    /// <summary>
    /// Builds the set of GUIDs to enable, then applies it to every listed device for this event.
    /// Index 0 opens the picker with the row's currently enabled devices preselected; any other
    /// index asks for confirmation and leaves the set empty, which clears the event on all devices.
    /// After a successful write it updates local state without re-reading the server.
    /// </summary>
    private void ColOperation_ButtonClick(int rowIndex, int buttonIdx = 0)
    {
      var row = dataEvent.Rows[rowIndex];

      var cams = (EventInfoArray)row.Tag;

      // Button event, invoking item selection window

      var eventName = row.Cells[colEventIdx].Value.ToString();

      var devs = new Dictionary<Guid, string>();

      if (buttonIdx == 0)
      {
        var formSelect = new SelectItem();
        formSelect.DicItem = new Dictionary<Guid, Item>();
        var selCams = new List<Item>();
        foreach (var evtDev in cams.devs)
        {
          Item cam;
          if (_dicCams.TryGetValue(evtDev.devId, out cam))
          {
            formSelect.DicItem[evtDev.devId] = cam;
            if (evtDev.isEnabled)
            {
              selCams.Add(cam);
            }
          }
        }

        // The title capitalises the noun, e.g. "microphone" gives "Select Microphones".
        var name = _dicDevName[cams.kind];
        if (!_allDevSvrs.TryGetValue(cams.kind, out var svrs))
        {
          svrs = DeviceAssistant.Instance.AllSvrs;
        }
        formSelect.Init(
          $"Select {char.ToUpper(name[0])}{name.Substring(1)}s",
          Configuration.Instance.GetItemsByKind(cams.kind),
          svrs,
          selCams);

        if (formSelect.ShowDialog(FindForm()) != DialogResult.OK)
        {
          return;
        }

        // Only the GUID keys are used later, so the values are left null.
        foreach (var item in formSelect.ItemPicker.ItemsSelected)
        {
          devs[item.FQID.ObjectId] = null;
        }
      }
      else
      {
        if (Prompt.Show(
          "Are you sure you want to remove all devices?",
          "Prompt",
          MsImage.Png24PromptInfo,
          true) != DialogResult.OK)
        {
          return;
        }
      }

      // Configure the whole event, and add a Log when it fails
      if (!setCamEvent(eventName, devs))
      {
        // setEvent has already logged the exception text; the dialog shows a fixed permission
        // message.
        Prompt.Show(
          "You do not have sufficient permissions to complete the operation.",
          "Prompt",
          MsImage.Png24PromptFail,
          false);
        return;
      }

      // Local Ui change
      for (var i = 0; i < cams.devs.Count; i++)
      {
        // Each struct copy is written back so the change reaches the shared list that _events and
        // the row Tag also reference.
        var ei = cams.devs[i];
        ei.isEnabled = devs.ContainsKey(ei.devId);
        cams.devs[i] = ei;
      }
      // Refreshes the device text and button count, but the row is not moved by SortDataEvent
      // here.
      setRowValue(row, cams);

      // Waiting for updates after configuration
      try
      {
        // Sends an F5 keystroke to the active window. A failure is only logged, because the event
        // settings are already saved.
        SendKeys.Send("{F5}");
      }
      catch(Exception ex)
      {
        EnvironmentManager.Instance.Log(false, "ColOperation_ButtonClick",
          $"Failed to send F5 key: {ex.Message}");
      }
    }
  }
}
