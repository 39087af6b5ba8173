// Stand-in for System.Security.Cryptography.ProtectedMemory (Windows DPAPI memory protection),
// which Mono does not offer: protects a buffer in place with AES under a random key made once per
// process, so the clear bytes are not in memory between uses. Like the host's, the buffer length
// must be a multiple of 16. Global namespace: the plug-ins' calls bind to it before the imported type.
using System;
using System.Security.Cryptography;

public static class ProtectedMemory
{
    private static readonly byte[] Key = NewKey();

    private static byte[] NewKey()
    {
        var k = new byte[32];
        using (var rng = RandomNumberGenerator.Create())
            rng.GetBytes(k);
        return k;
    }

    public static void Protect(byte[] userData, MemoryProtectionScope scope) => Run(userData, true);

    public static void Unprotect(byte[] encryptedData, MemoryProtectionScope scope) => Run(encryptedData, false);

    private static void Run(byte[] data, bool encrypt)
    {
        if (data == null)
            throw new ArgumentNullException(nameof(data));
        if (data.Length == 0 || data.Length % 16 != 0)
            throw new CryptographicException("The length of the data must be a multiple of 16 bytes.");
        using (var aes = Aes.Create())
        {
            aes.Mode = CipherMode.ECB;
            aes.Padding = PaddingMode.None;
            aes.Key = Key;
            using (ICryptoTransform t = encrypt ? aes.CreateEncryptor() : aes.CreateDecryptor())
            {
                byte[] r = t.TransformFinalBlock(data, 0, data.Length);
                Buffer.BlockCopy(r, 0, data, 0, r.Length);
                Array.Clear(r, 0, r.Length);
            }
        }
    }
}
