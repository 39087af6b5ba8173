// Stand-in for the host SDK's identifiers: ServerId, FQID, Kind, FolderType.
using System;

namespace VideoOS.Platform
{
    public partial class ServerId
    {
        public ServerId(string serverType, string hostname, int port, Guid id)
        {
            ServerType = serverType; ServerHostname = hostname; Serverport = port; Id = id;
        }
        public string ServerType { get; set; }
        public string ServerHostname { get; set; }
        public int Serverport { get; set; }
        public Guid Id { get; set; }
        public override string ToString() => ServerType + "/" + ServerHostname + ":" + Serverport;
    }

    public enum FolderType { No, SystemDefined, UserDefined, ItemType }

    public static partial class Kind
    {
        /// <summary>
        /// These Kind GUIDs are fixed values of this stub and differ from the host's own Kind
        /// values, so they match only items that this stub builds.
        /// </summary>
        public static readonly Guid Server = new Guid("b8ab1bba-4d4b-4f07-9f4d-2e2a5a0a0001");
        public static readonly Guid Hardware = new Guid("b8ab1bba-4d4b-4f07-9f4d-2e2a5a0a0002");
        public static readonly Guid Camera = new Guid("b8ab1bba-4d4b-4f07-9f4d-2e2a5a0a0003");
        public static readonly Guid Microphone = new Guid("b8ab1bba-4d4b-4f07-9f4d-2e2a5a0a0004");
        public static readonly Guid InputEvent = new Guid("b8ab1bba-4d4b-4f07-9f4d-2e2a5a0a0005");
        public static readonly Guid Output = new Guid("b8ab1bba-4d4b-4f07-9f4d-2e2a5a0a0006");
        public static readonly Guid Metadata = new Guid("b8ab1bba-4d4b-4f07-9f4d-2e2a5a0a0007");
        public static readonly Guid TriggerEvent = new Guid("b8ab1bba-4d4b-4f07-9f4d-2e2a5a0a0008");
        public static readonly Guid Folder = new Guid("b8ab1bba-4d4b-4f07-9f4d-2e2a5a0a0009");
        public static readonly Guid View = new Guid("b8ab1bba-4d4b-4f07-9f4d-2e2a5a0a000a");
        public static readonly Guid Window = new Guid("b8ab1bba-4d4b-4f07-9f4d-2e2a5a0a000b");
    }

    public partial class FQID
    {
        public FQID() { }
        public FQID(ServerId serverId, Guid parentId, Guid objectId, FolderType folderType, Guid kind)
        {
            ServerId = serverId; ParentId = parentId; ObjectId = objectId; FolderType = folderType; Kind = kind;
        }
        public ServerId ServerId { get; set; }
        public Guid ParentId { get; set; }
        public Guid ObjectId { get; set; }
        public FolderType FolderType { get; set; }
        public Guid Kind { get; set; }
        public override string ToString() => (ServerId?.ToString() ?? "") + "/" + ObjectId;
    }
}
