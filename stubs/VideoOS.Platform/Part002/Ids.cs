// Stand-in for the host SDK's shorter FQID constructors and FQID.Clone, used by 002.
using System;

namespace VideoOS.Platform
{
    public partial class FQID
    {
        public FQID(ServerId serverId) { ServerId = serverId; }

        public FQID(ServerId serverId, FolderType folderType, Guid kind)
        {
            ServerId = serverId; FolderType = folderType; Kind = kind;
        }

        public FQID Clone() => new FQID(ServerId, ParentId, ObjectId, FolderType, Kind);
    }
}
