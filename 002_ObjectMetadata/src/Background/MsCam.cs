using System;
using VideoOS.Platform;
using static RalvaRio.Common;

namespace ObjectMetadata.Background
{
    /// <summary>
    /// A camera of the site as the plugin sees it: the host's camera item plus the hardware it
    /// sits on (address, credentials, model, MAC) and what the plugin learns from the device.
    /// </summary>
    public class MsCam : Item
    {
        public string Status;
        public string CurModel;
        public string CurFirmware;
        public string UpgradeUrl;
        public string HwId;
        public string Address;
        public string Model;
        public string UserName;
        public string Password;
        public string MacAddress;
        public string MenuDirs;
        public string MsType;
        /// <summary>
        /// Row of this camera in the grid that shows it last; -1 when none.
        /// </summary>
        public int RawIdx;

        public MsCam(FQID fqid, string name) : base(fqid, name)
        {
        }

        public Guid CameraId => FQID.ObjectId;

        /// <summary>
        /// Copies the fields the stored item keeps; the caller saves the item.
        /// </summary>
        public void SaveTo(MsCamItem item)
        {
            item.Name = Name;
            item.CameraId = CameraId;
            item.Model = Model;
            item.Address = Address;
            item.Username = UserName;
            item.Password = Password;
            item.MenuDirs = MenuDirs;
            item.Mac = MacAddress;
            item.MsType = MsType;
        }
    }
}
