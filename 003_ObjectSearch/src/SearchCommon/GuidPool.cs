using System;
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text;

namespace ObjectSearch.SearchUserControl
{
    /// <summary>
    /// Gives each label its own Guid, the same one for the same label (also across runs, since it
    /// is made from the label's text), and keeps the label in GuidMap so metadata values can be
    /// turned back into the ids the filters offer.
    /// </summary>
    public class GuidPool
    {
        public static ConcurrentDictionary<string, Guid> GuidMap = new ConcurrentDictionary<string, Guid>();

        public static Guid guid(string label)
        {
            return GuidMap.GetOrAdd(label, key =>
            {
                using (var md5 = MD5.Create())
                {
                    return new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(key)));
                }
            });
        }
    }
}
