/*
 * Builds camera connection entries from a MIP item folder. They are keyed by the Guid stored in
 * each item's MsCameraId property, not by the item's own Guid. The stored password passes through
 * Common.DecryptPassword.
 */
using System;
using System.Collections.Generic;
using VideoOS.Platform.ConfigurationItems;
using RalvaRio;

namespace ObjectSearch.Background
{
    internal class MsCamMIPItem
    {
        public Guid CameraId;
        public string Name;
        public string Address;
        public string Username;
        public string Password;
        public string MenuDirs;

        public static Dictionary<Guid, MsCamMIPItem> LoadAll(MIPItemFolder folder)
        {
            Dictionary<Guid, MsCamMIPItem> dic = new Dictionary<Guid, MsCamMIPItem>();
            foreach (MIPItem item in folder.MIPItems)
            {
                // Items whose MsCameraId is missing or not a valid Guid are skipped without error.
                if (Guid.TryParse(item.GetProperty("MsCameraId"), out var camGuid))
                {
                    MsCamMIPItem camItem = new MsCamMIPItem
                    {
                        CameraId = camGuid,
                        Name = item.Name,
                        Address = item.Properties.GetValue("Address"),
                        Username = item.Properties.GetValue("UserName"),
                        Password = Common.DecryptPassword(item.Properties.GetValue("Password")),
                        MenuDirs = item.Properties.GetValue("MsMenuDirs")
                    };
                    // If two items name the same camera, the later one in folder order replaces
                    // the earlier.
                    dic[camGuid] = camItem;
                }
            }

            return dic;
        }

    }
}
