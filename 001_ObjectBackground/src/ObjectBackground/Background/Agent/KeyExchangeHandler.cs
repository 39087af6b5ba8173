/*
 * Keeps a 32-byte master key for this machine and hands it out wrapped under a caller's RSA public
 * key. EnsureLocalMasterKey loads the key from HKLM, where it is stored DPAPI-protected at machine
 * scope, or creates and stores a new random key. It must run before HandleRequest, which answers
 * 500 while no key is held. Requests are accepted only from Administration endpoints and must
 * carry publicKeyXml in their JSON body. The reply is {"wrappedKey":"<base64>"}, holding the key
 * encrypted with RSA OAEP-SHA256. Each access to the key takes one lock, and HandleRequest wipes
 * the copy it receives.
 */
using System;
using System.Security.Cryptography;
using Microsoft.Win32;
using VideoOS.Platform;

namespace ObjectBackground.Background.Agent
{
    public sealed class KeyExchangeHandler : IEventServerHandler
    {
        public static KeyExchangeHandler Instance { get; } = new KeyExchangeHandler();

        /// <summary>
        /// The registry path is built from RalvaRio.Common.ManufacturerName once, at construction.
        /// </summary>
        private KeyExchangeHandler() { KeyRegistryPath = $@"SOFTWARE\{RalvaRio.Common.ManufacturerName}Plugin\Milestone\EventServer"; }

        public void RegisterWith(EventServerAgent agent) => _agent = agent;
        /// <summary>
        /// Under the lock, the key bytes are zeroed before the reference is dropped, so a later
        /// EnsureLocalMasterKey will load or create the key again.
        /// </summary>
        public void Close()
        {
            _agent = null;
            lock (_lock)
            {
                if (_masterKey != null) Array.Clear(_masterKey, 0, _masterKey.Length);
                _masterKey = null;
            }
        }

        public string ServiceName => RalvaRio.ServerTransport.KeyExchangeService;

        private string KeyRegistryPath;
        private const string KeyValueName = "MipCryptoKey";

        private readonly object _lock = new object();
        private byte[] _masterKey;   // plain 32-byte master key
        private EventServerAgent _agent;

        public void EnsureLocalMasterKey()
        {
            lock (_lock)
            {
                // Once a key is held, later calls do nothing. The whole load-or-create step runs
                // under the lock so that two callers cannot each create a different key.
                if (_masterKey != null) return;

                try
                {
                    using (var regKey = Registry.LocalMachine.OpenSubKey(KeyRegistryPath))
                    {
                        // Only a non-empty binary value is tried. A missing subkey, a missing
                        // value or a value of another type falls through to generating a new key.
                        if (regKey?.GetValue(KeyValueName) is byte[] protectedKey && protectedKey.Length > 0)
                        {
                            try
                            {
                                _masterKey = ProtectedData.Unprotect(protectedKey, null, DataProtectionScope.LocalMachine);
                                // A decrypted value of any length other than 32 is discarded.
                                // Generation then follows, and the stored value is overwritten
                                // below.
                                if (_masterKey == null || _masterKey.Length != 32)
                                {
                                    EnvironmentManager.Instance.Log(nameof(KeyExchangeHandler), true, nameof(EnsureLocalMasterKey),
                                        $"Unprotected key has unexpected length {_masterKey?.Length ?? -1}; regenerating", null);
                                    _masterKey = null;
                                }
                                else
                                {
                                    EnvironmentManager.Instance.Log(nameof(KeyExchangeHandler), false, nameof(EnsureLocalMasterKey),
                                        "Loaded existing master key from registry", null);
                                    // This return is the only way to skip generation and the
                                    // registry write.
                                    return;
                                }
                            }
                            catch (Exception exIn)
                            {
                                EnvironmentManager.Instance.Log(nameof(KeyExchangeHandler), true, nameof(EnsureLocalMasterKey),
                                    $"Failed to unprotect key ({exIn.Message}); regenerating. Existing v2 ciphertexts will be unrecoverable.", null);
                                _masterKey = null;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    EnvironmentManager.Instance.Log(nameof(KeyExchangeHandler), true, nameof(EnsureLocalMasterKey),
                        $"Failed to read key from registry ({ex.Message}); will generate a new one.", null);
                }

                // Generate fresh key
                _masterKey = new byte[32];
                // Fills 32 bytes from the cryptographic random generator. This runs whenever no
                // valid stored key was read.
                using (var rng = RandomNumberGenerator.Create())
                {
                    rng.GetBytes(_masterKey);
                }

                try
                {
                    // CreateSubKey opens the subkey if it already exists. With machine-scope
                    // DPAPI, any account on this machine can unprotect the value, but another
                    // machine cannot.
                    using (var regKey = Registry.LocalMachine.CreateSubKey(KeyRegistryPath))
                    {
                        var protectedKey = ProtectedData.Protect(_masterKey, null, DataProtectionScope.LocalMachine);
                        regKey.SetValue(KeyValueName, protectedKey, RegistryValueKind.Binary);

                        EnvironmentManager.Instance.Log(nameof(KeyExchangeHandler), false, nameof(EnsureLocalMasterKey),
                            $"New master key generated and persisted to registry in HKLM\\{KeyRegistryPath}", null);
                    }
                }
                catch (Exception ex)
                {
                    // If saving fails, the in-memory key is still used, so a restart produces a
                    // different key.
                    EnvironmentManager.Instance.Log(nameof(KeyExchangeHandler), true, nameof(EnsureLocalMasterKey),
                        $"Failed to persist master key to registry: {ex.Message}. Encryption will work this session but not survive restart.", null);
                }
            }
        }

        /// <summary>
        /// Returns a new copy taken under the lock, or null before EnsureLocalMasterKey has run or
        /// after Close. The caller owns the copy and clears it when done.
        /// </summary>
        public byte[] GetMasterKey()
        {
            lock (_lock)
            {
                if (_masterKey == null) return null;
                var copy = new byte[_masterKey.Length];
                Buffer.BlockCopy(_masterKey, 0, copy, 0, _masterKey.Length);
                return copy;
            }
        }

        public object HandleRequest(EventServerAgent.ServerRequestContext ctx)
        {
            // This check comes first, so non-Administration callers get 403 before the key is
            // read.
            if (!_agent.IsFromAdministration(ctx)) {
                return null; // IsFromAdministration sends the response itself
            }

            var masterKey = GetMasterKey();

            if (masterKey == null) {
                EnvironmentManager.Instance.Log(nameof(KeyExchangeHandler), true, nameof(HandleRequest), "Master key not initialized", null);
                _agent.ResponseStatus(ctx, 500, "Master key not initialized");
                return null;
            }

            // Parse {"publicKeyXml":"<xml>"}
            string publicKeyXml = null;
            // Only a top-level string element named publicKeyXml is read, and if it appears more
            // than once the last value wins. A parser exception gives 400.
            try
            {
                var root = new VideoOS.Platform.JsonHandling.JsonReader(ctx.Request.Body).Parse();
                if (root != null && root.Elements != null)
                {
                    foreach (var el in root.Elements)
                    {
                        if (el is VideoOS.Platform.JsonHandling.StringElement se && se.Key == "publicKeyXml")
                        {
                            publicKeyXml = se.Value;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                EnvironmentManager.Instance.Log(nameof(KeyExchangeHandler), true,
                    nameof(HandleRequest),
                    $"Failed to parse body JSON: {ex.Message}", null);
                _agent.ResponseStatus(ctx, 400, "Invalid request body");
                return null;
            }

            if (string.IsNullOrEmpty(publicKeyXml)) {
                _agent.ResponseStatus(ctx, 400, "Missing publicKeyXml");
                return null;
            }

            try
            {
                // Parse the XML public key with RSACryptoServiceProvider,
                // then encrypt with RSACng using OAEP-SHA256
                RSAParameters p;
                // PersistKeyInCsp set to false keeps this temporary provider from saving a key
                // container, and only the public parameters are exported.
                using (var csp = new RSACryptoServiceProvider())
                {
                    csp.PersistKeyInCsp = false;
                    csp.FromXmlString(publicKeyXml);
                    p = csp.ExportParameters(false);
                }

                byte[] wrapped;
                using (var rsa = new RSACng())
                {
                    rsa.ImportParameters(p);
                    // With OAEP-SHA256, a 2048-bit key can encrypt up to 256 - 2*32 - 2 = 190
                    // bytes, so the 32-byte key fits. An invalid XML key or an encryption error
                    // leaves this method, and the agent's dispatch task logs it.
                    wrapped = rsa.Encrypt(masterKey, RSAEncryptionPadding.OaepSHA256);
                }

                // The base64 alphabet needs no JSON escaping, so plain concatenation produces
                // valid JSON.
                var bodyJson =
                    "{\"wrappedKey\":\"" +
                    Convert.ToBase64String(wrapped) +
                    "\"}";

                _agent.ResponseBody(ctx, bodyJson);
            }
            finally
            {
                // Wipe local copy
                Array.Clear(masterKey, 0, masterKey.Length);
            }

            return null;
        }
    }
}
