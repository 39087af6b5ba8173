// Stand-in for System.Security.Cryptography.RSACng (Windows CNG), which Mono lacks, as do its
// OAEP-SHA256 padding: an RSA key that encrypts and decrypts with RSA-OAEP-SHA256 (and OAEP-SHA1 /
// PKCS#1 v1.5), handing the work to BouncyCastle. It lives in the global namespace so that the
// plug-ins' `new RSACng(...)` binds to it before the type imported with `using`.
using System;
using System.Security.Cryptography;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Crypto.Encodings;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Security;
using BigInteger = Org.BouncyCastle.Math.BigInteger;

public sealed class RSACng : RSA
{
    private RsaKeyParameters _public;
    private RsaPrivateCrtKeyParameters _private;

    public RSACng() : this(2048) { }

    public RSACng(int keySize)
    {
        KeySizeValue = keySize;
        LegalKeySizesValue = new[] { new KeySizes(512, 16384, 64) };
    }

    // A key pair is made on first use, as the host's RSACng does.
    private void EnsureKey()
    {
        if (_public != null)
            return;
        var gen = new RsaKeyPairGenerator();
        gen.Init(new RsaKeyGenerationParameters(BigInteger.ValueOf(65537), new SecureRandom(), KeySizeValue, 100));
        AsymmetricCipherKeyPair pair = gen.GenerateKeyPair();
        _public = (RsaKeyParameters)pair.Public;
        _private = (RsaPrivateCrtKeyParameters)pair.Private;
    }

    public override RSAParameters ExportParameters(bool includePrivateParameters)
    {
        EnsureKey();
        var p = new RSAParameters { Modulus = _public.Modulus.ToByteArrayUnsigned(), Exponent = _public.Exponent.ToByteArrayUnsigned() };
        if (includePrivateParameters)
        {
            if (_private == null)
                throw new CryptographicException("The key holds no private part.");
            int half = (p.Modulus.Length + 1) / 2;
            p.D = Pad(_private.Exponent, p.Modulus.Length);
            p.P = Pad(_private.P, half);
            p.Q = Pad(_private.Q, half);
            p.DP = Pad(_private.DP, half);
            p.DQ = Pad(_private.DQ, half);
            p.InverseQ = Pad(_private.QInv, half);
        }
        return p;
    }

    public override void ImportParameters(RSAParameters parameters)
    {
        var n = new BigInteger(1, parameters.Modulus);
        var e = new BigInteger(1, parameters.Exponent);
        _public = new RsaKeyParameters(false, n, e);
        _private = parameters.D == null ? null : new RsaPrivateCrtKeyParameters(n, e, new BigInteger(1, parameters.D),
            new BigInteger(1, parameters.P), new BigInteger(1, parameters.Q), new BigInteger(1, parameters.DP),
            new BigInteger(1, parameters.DQ), new BigInteger(1, parameters.InverseQ));
        KeySizeValue = n.BitLength;
    }

    public override byte[] Encrypt(byte[] data, RSAEncryptionPadding padding)
    {
        EnsureKey();
        IAsymmetricBlockCipher c = Cipher(padding);
        c.Init(true, _public);
        // A null data array fails here with a NullReferenceException in this stub, unlike .NET's
        // RSACng, which throws ArgumentNullException.
        try { return c.ProcessBlock(data, 0, data.Length); }
        catch (CryptoException ex) { throw new CryptographicException(ex.Message, ex); }
    }

    public override byte[] Decrypt(byte[] data, RSAEncryptionPadding padding)
    {
        EnsureKey();
        if (_private == null)
            throw new CryptographicException("The key holds no private part.");
        IAsymmetricBlockCipher c = Cipher(padding);
        c.Init(false, _private);
        try { return c.ProcessBlock(data, 0, data.Length); }
        catch (CryptoException ex) { throw new CryptographicException(ex.Message, ex); }
    }

    private static IAsymmetricBlockCipher Cipher(RSAEncryptionPadding padding)
    {
        if (padding == RSAEncryptionPadding.Pkcs1)
            return new Pkcs1Encoding(new RsaEngine());
        if (padding == RSAEncryptionPadding.OaepSHA1)
            return new OaepEncoding(new RsaEngine(), new Sha1Digest());
        if (padding == RSAEncryptionPadding.OaepSHA256)
            return new OaepEncoding(new RsaEngine(), new Sha256Digest());
        if (padding == RSAEncryptionPadding.OaepSHA384)
            return new OaepEncoding(new RsaEngine(), new Sha384Digest());
        if (padding == RSAEncryptionPadding.OaepSHA512)
            return new OaepEncoding(new RsaEngine(), new Sha512Digest());
        throw new CryptographicException("Unknown padding mode.");
    }

    private static byte[] Pad(BigInteger v, int length)
    {
        byte[] b = v.ToByteArrayUnsigned();
        if (b.Length >= length)
            return b;
        var r = new byte[length];
        Buffer.BlockCopy(b, 0, r, length - b.Length, b.Length);
        return r;
    }

    protected override void Dispose(bool disposing)
    {
        // After Dispose, the next export, encrypt or decrypt does not fail: EnsureKey finds
        // _public null and makes a new key pair. .NET's RSACng throws ObjectDisposedException
        // instead.
        _public = null;
        _private = null;
        base.Dispose(disposing);
    }
}
