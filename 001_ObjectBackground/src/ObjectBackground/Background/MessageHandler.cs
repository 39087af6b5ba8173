using System;
using System.Globalization;
using VideoOS.Platform;
using VideoOS.Platform.Data;
using VideoOS.Platform.JsonHandling;
using VideoOS.Platform.Messaging;

namespace ObjectBackground.Background
{
    /// <summary>
    /// Turns one camera plate post into the analytics events of the watch lists holding the plate,
    /// raised on the camera whose MAC sent it. The CameraLPR Log* flags decide what is logged for an
    /// invalid event type, MAC or plate; the Post* flags which images go with the event.
    /// </summary>
    public static class MessageHandler
    {
        public static void HandleMessage(string data)
        {
            HttpMessage msg = new HttpMessage();
            try
            {
                // Keys are the HttpMessage field names; a missing key keeps the field's default.
                ElementList post = new JsonReader(data).Parse();
                foreach (var field in typeof(HttpMessage).GetFields())
                {
                    string value = post.GetStringElementValue(field.Name);
                    if (value != "")
                        field.SetValue(msg, value);
                }
            }
            catch (Exception ex)
            {
                EnvironmentManager.Instance.Log(nameof(MessageHandler), false, "HandleMessage", "Invalid data: " + ex.Message, null);
                return;
            }

            if (string.Compare(msg.event_type, RalvaRio.Common.TypeLPR, StringComparison.OrdinalIgnoreCase) != 0)
            {
                if (CameraLPR.Instance.LogInvalidEvent)
                {
                    EnvironmentManager.Instance.Log(nameof(MessageHandler), false, "HandleMessage",
                        string.Format("LogInvalidEvent:{0} MAC:{1}", msg.event_type, msg.mac_address), null);
                }
                return;
            }

            if (!ConfigAssistant.Instance.MacCamItems.TryGetValue(msg.mac_address.ToUpper(), out var cam))
            {
                if (CameraLPR.Instance.LogInvalidMac)
                {
                    EnvironmentManager.Instance.Log(nameof(MessageHandler), false, "HandleMessage",
                        string.Format("LogInvalidMac:{0} Plate:{1}", msg.mac_address, msg.license_plate), null);
                }
                return;
            }

            if (!ConfigAssistant.Instance.DicLprs.TryGetValue(msg.license_plate.ToLower(), out var lprs))
            {
                if (CameraLPR.Instance.LogInvalidPlate)
                {
                    EnvironmentManager.Instance.Log(nameof(MessageHandler), false, "HandleMessage",
                        string.Format("LogInvalidPlate:{0} Camera:{1}", msg.license_plate, cam.Name), null);
                }
                return;
            }

            // The camera's utctime is used when it parses, else the time of arrival.
            DateTime timestamp;
            if (!DateTime.TryParse(msg.utctime, CultureInfo.InvariantCulture,
                    DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out timestamp))
                timestamp = DateTime.UtcNow;

            FQID cameraFqid = new FQID(EnvironmentManager.Instance.MasterSite.ServerId, Guid.Empty, cam.CameraId, FolderType.No, Kind.Camera);
            foreach (MsLpr lpr in lprs)
            {
                if (CameraLPR.Instance.LogPostEvent)
                {
                    EnvironmentManager.Instance.Log(nameof(MessageHandler), false, "HandleMessage",
                        string.Format("LogPostEvent:{0} Plate:{1} Confidence:{2} Camera:{3}", lpr.Name, msg.license_plate, msg.plate_confidence, cam.Name), null);
                }

                // The analytics event is known to the host by its name, which is the watch list's.
                AnalyticsEvent analyticsEvent = new AnalyticsEvent
                {
                    EventHeader = new EventHeader
                    {
                        ID = Guid.NewGuid(),
                        Timestamp = timestamp,
                        Type = msg.event_type,
                        Name = lpr.Name,
                        Message = lpr.Name,
                        CustomTag = msg.license_plate,
                        Source = new EventSource { FQID = cameraFqid, Name = cam.Name }
                    },
                    Description = string.Format("{0} {1}", msg.license_plate, lpr.Note),
                    SnapshotList = new SnapshotList()
                };
                addSnapshot(analyticsEvent.SnapshotList, CameraLPR.Instance.PostFullSnap, msg.full_image);
                addSnapshot(analyticsEvent.SnapshotList, CameraLPR.Instance.PostVehicleSnap, msg.vehicle_image);
                addSnapshot(analyticsEvent.SnapshotList, CameraLPR.Instance.PostPlateSnap, msg.plate_image);

                EnvironmentManager.Instance.SendMessage(new Message(MessageId.Server.NewEventCommand) { Data = analyticsEvent });
            }
        }

        /// <summary>An image is only sent when its flag is on and the post carries valid base64.</summary>
        private static void addSnapshot(SnapshotList list, bool enabled, string base64)
        {
            if (!enabled || string.IsNullOrEmpty(base64))
                return;
            try
            {
                byte[] image = Convert.FromBase64String(base64);
                list.Add(new Snapshot { Image = image, SizeInBytes = image.Length, Sequence = list.Count });
            }
            catch (FormatException)
            {
                EnvironmentManager.Instance.Log(nameof(MessageHandler), false, "addSnapshot", "Invalid image data", null);
            }
        }
    }
}
