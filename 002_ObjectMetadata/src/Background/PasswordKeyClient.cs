using System;
using System.Security.Cryptography;
using System.Threading;
using RalvaRio;
using VideoOS.Platform;

namespace ObjectMetadata.Background
{
    /// <summary>
    /// Client-side holder of the shared master key used to encrypt/decrypt
    /// stored device passwords. The key lives only in process memory, is
    /// DPAPI-protected via ProtectedMemory, and is never written to disk.
    /// </summary>
    public sealed class PasswordKeyClient
    {
        public static PasswordKeyClient Instance { get; } = new PasswordKeyClient();

        private byte[] _protectedMasterKey;
        /// <summary>
        /// Unwrapped keys of any other length are rejected.
        /// </summary>
        private const int MasterKeyLength = 32;
        /// <summary>
        /// With SameProcess, only this process can unprotect the buffer, so the protected copy is
        /// useless if read from another process.
        /// </summary>
        private const MemoryProtectionScope ProtectionScope = MemoryProtectionScope.SameProcess;
        private readonly object _lock = new object();
        private readonly object _fetchLock = new object();
        /// <summary>
        /// 0 means not bootstrapped and 1 means provider registered and migration done. It is read
        /// with Volatile and changed only through Interlocked.
        /// </summary>
        private int _bootstrapped;

        private PasswordKeyClient() { }

        /// <summary>
        /// Zeroes and releases the DPAPI-protected master key.
        /// </summary>
        public void Close()
        {
            lock (_lock)
            {
                if (_protectedMasterKey != null)
                {
                    Array.Clear(_protectedMasterKey, 0, _protectedMasterKey.Length);
                    _protectedMasterKey = null;
                }
            }
        }

        /// <summary>
        /// Idempotent bootstrap. Returns true once the master key is held and the
        /// provider registration / legacy password migration have been done;
        /// false if the key could not be fetched or the migration failed, in
        /// which case the next call retries.
        /// </summary>
        public bool EnsureBootstrap()
        {
            // This fast path skips both the key fetch and the migration once bootstrap has
            // succeeded.
            if (Volatile.Read(ref _bootstrapped) == 1)
                return true;

            if (!EnsureMasterKey(30000))
            {
                EnvironmentManager.Instance.Log(nameof(PasswordKeyClient), true,
                    nameof(EnsureBootstrap),
                    "Master key fetch failed; will retry on next call");
                return false;
            }

            // First successful fetch — register the key provider and migrate
            // legacy passwords exactly once.
            if (Interlocked.CompareExchange(ref _bootstrapped, 1, 0) == 0)
            {
                // The provider returns a new clear copy on every call, so its consumers receive
                // arrays they own.
                RalvaRio.Common.RegisterMasterKeyProvider(() => GetMasterKey());
                try { RalvaRio.Common.MigrateLegacyPasswords(); }
                catch (Exception ex) {
                    EnvironmentManager.Instance.Log(nameof(PasswordKeyClient), true,
                        nameof(EnsureBootstrap),
                        $"Migration threw: {ex.Message}");
                    // Allow a retry next tick rather than leaving passwords
                    // unmapped until the next app restart.
                    Interlocked.Exchange(ref _bootstrapped, 0);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Returns a fresh clear-text copy of the master key, re-Unprotected
        /// each call. Caller MUST zero the returned array in a finally block.
        /// </summary>
        public byte[] GetMasterKey()
        {
            lock (_lock)
            {
                // Returns null before a key is fetched or after Close, so callers must handle
                // null.
                if (_protectedMasterKey == null)
                    return null;

                // Unprotect works in place, so the stored buffer must stay encrypted and only the
                // copy is decrypted.
                byte[] clone = new byte[_protectedMasterKey.Length];
                Buffer.BlockCopy(_protectedMasterKey, 0, clone, 0, _protectedMasterKey.Length);
                try
                {
                    ProtectedMemory.Unprotect(clone, ProtectionScope);
                }
                catch (Exception ex)
                {
                    EnvironmentManager.Instance.Log(nameof(PasswordKeyClient), true,
                        nameof(GetMasterKey), $"Unprotect failed: {ex.Message}");
                    // A partly decrypted buffer is zeroed before it is discarded.
                    Array.Clear(clone, 0, clone.Length);
                    return null;
                }
                return clone;
            }
        }

        /// <summary>
        /// Performs an RSA KeyExchange with the server if no master key is cached.
        /// Safe to call repeatedly; cheap once the key is held.
        /// </summary>
        public bool EnsureMasterKey(int timeoutMs = 30000)
        {
            // This first check lets the cached case return without waiting on _fetchLock during
            // another caller's network round trip.
            lock (_lock)
            {
                if (_protectedMasterKey != null)
                    return true;
            }

            // Serialize the network round-trip so parallel callers don't flood
            // the server with duplicate KeyExchange requests; recheck the cache
            // after acquiring the fetch lock in case another thread won the race.
            lock (_fetchLock)
            {
                // _lock is held only briefly and never across the network call, so GetMasterKey is
                // not blocked during a fetch.
                lock (_lock)
                {
                    if (_protectedMasterKey != null)
                        return true;
                }

                RSACng localRsa = null;
                byte[] clearKey = null;
                try
                {
                    // A new 2048-bit key pair is created for every exchange, and its private half
                    // is discarded when it is disposed in the finally block.
                    localRsa = new RSACng(2048);

                    // Extract only the public modulus+exponent for the wire;
                    // the private key never leaves this process because
                    // localRsa is disposed in the finally block below.
                    string publicKeyXml;
                    // With PersistKeyInCsp false, the imported public key is not saved to a key
                    // container, and it is used only to build the XML form.
                    using (var pubCsp = new RSACryptoServiceProvider())
                    {
                        pubCsp.PersistKeyInCsp = false;
                        pubCsp.ImportParameters(localRsa.ExportParameters(false));
                        publicKeyXml = pubCsp.ToXmlString(false);
                    }

                    string body = KeyExchangeBody(publicKeyXml);
                    ServerTransport.ServerResponse resp =
                        ServerTransport.Send(
                            new ServerTransport.ServerRequest { Service = "KeyExchange", Body = body },
                            timeoutMs);

                    if (resp == null || resp.StatusCode != 200)
                    {
                        EnvironmentManager.Instance.Log(nameof(PasswordKeyClient), true,
                            nameof(EnsureMasterKey),
                            $"KeyExchange failed: status={resp?.StatusCode}");
                        return false;
                    }

                    string wrappedB64 = ParseWrappedKey(resp.Body);
                    if (string.IsNullOrEmpty(wrappedB64))
                    {
                        EnvironmentManager.Instance.Log(nameof(PasswordKeyClient), true,
                            nameof(EnsureMasterKey), "Response missing wrappedKey");
                        return false;
                    }

                    try
                    {
                        // The server must wrap with OAEP and SHA-256 to match this padding, or
                        // Decrypt throws and the method returns false.
                        clearKey = localRsa.Decrypt(Convert.FromBase64String(wrappedB64),
                                                     RSAEncryptionPadding.OaepSHA256);
                    }
                    catch (Exception ex)
                    {
                        EnvironmentManager.Instance.Log(nameof(PasswordKeyClient), true,
                            nameof(EnsureMasterKey), $"RSA unwrap failed: {ex.Message}");
                        return false;
                    }

                    // A wrong length returns false without storing anything, so the cache stays
                    // empty and the next call tries again.
                    if (clearKey == null || clearKey.Length != MasterKeyLength)
                    {
                        EnvironmentManager.Instance.Log(nameof(PasswordKeyClient), true,
                            nameof(EnsureMasterKey),
                            $"Unwrapped key has unexpected length {clearKey?.Length ?? -1}");
                        return false;
                    }

                    StoreMasterKey(clearKey);
                    EnvironmentManager.Instance.Log(nameof(PasswordKeyClient), false,
                        nameof(EnsureMasterKey), "Master key acquired");
                    return true;
                }
                catch (Exception ex)
                {
                    EnvironmentManager.Instance.Log(nameof(PasswordKeyClient), true,
                        nameof(EnsureMasterKey), $"Error: {ex.Message}");
                    return false;
                }
                finally
                {
                    // The finally block always zeroes the clear key, which is safe because
                    // StoreMasterKey has already protected its own copy.
                    if (clearKey != null) Array.Clear(clearKey, 0, clearKey.Length);
                    if (localRsa != null) localRsa.Dispose();
                }
            }
        }

        private void StoreMasterKey(byte[] plainKey)
        {
            // The caller's array is zeroed by the caller, so only this protected copy survives.
            byte[] clone = new byte[plainKey.Length];
            Buffer.BlockCopy(plainKey, 0, clone, 0, plainKey.Length);
            // If Protect throws, the clear copy is wiped before the exception propagates.
            try { ProtectedMemory.Protect(clone, ProtectionScope); }
            catch { Array.Clear(clone, 0, clone.Length); throw; }

            lock (_lock)
            {
                // The old protected buffer is wiped before it is replaced.
                if (_protectedMasterKey != null)
                    Array.Clear(_protectedMasterKey, 0, _protectedMasterKey.Length);
                _protectedMasterKey = clone;
            }
        }

        private static string KeyExchangeBody(string publicKeyXml)
        {
            var jb = new VideoOS.Platform.JsonHandling.JsonBuilder(false);
            jb.AppendKeyStringEscaped("publicKeyXml", publicKeyXml);
            return jb.ToJson();
        }

        private static string ParseWrappedKey(string json)
        {
            if (string.IsNullOrEmpty(json)) return null;
            try
            {
                var el = new VideoOS.Platform.JsonHandling.JsonReader(json).Parse();
                if (el?.Elements == null) return null;
                // Only a top-level string element named wrappedKey is accepted. The first match
                // wins, and a nested or non-string value yields null.
                foreach (var child in el.Elements)
                {
                    if (child is VideoOS.Platform.JsonHandling.StringElement se
                        && se.Key == "wrappedKey")
                        return se.Value;
                }
                return null;
            }
            catch { return null; }
        }
    }
}
