using System;
using System.Security.Cryptography;
using PublicKeyConvert;
using Xunit;

// PEMKeyLoader reads an RSA public key from DER SubjectPublicKeyInfo bytes or base64.
public class PemKeyLoaderTests
{
    static void AssertSameKey(RSA expected, RSA actual)
    {
        Assert.NotNull(actual);
        RSAParameters e = expected.ExportParameters(false), a = actual.ExportParameters(false);
        Assert.Equal(e.Modulus, a.Modulus);
        Assert.Equal(e.Exponent, a.Exponent);
    }

    [Fact]
    public void Base64Key_GivesTheSameRsaPublicKey()
    {
        using var rsa = RSA.Create(2048);

        var key = PEMKeyLoader.CryptoServiceProviderFromPublicKeyInfo(Convert.ToBase64String(rsa.ExportSubjectPublicKeyInfo()));

        AssertSameKey(rsa, key);
    }

    // 1024-bit keys use one-byte DER lengths (30 81 / 03 81 / 02 81); the base64 test's 2048-bit key the two-byte ones.
    [Fact]
    public void DerBytes_OneByteLengthFormIsRead()
    {
        using var rsa = RSA.Create(1024);

        AssertSameKey(rsa, PEMKeyLoader.CryptoServiceProviderFromPublicKeyInfo(rsa.ExportSubjectPublicKeyInfo()));
    }

    // Other layouts give null: a short-form outer length (a small EC key), a bare PKCS#1 key (no
    // algorithm block), a bit string with unused bits.
    [Theory]
    [InlineData("ec")]
    [InlineData("pkcs1")]
    [InlineData("unusedbits")]
    public void OtherLayouts_GiveNull(string layout)
    {
        using var rsa = RSA.Create(2048);
        using var ec = ECDsa.Create(ECCurve.NamedCurves.nistP256);
        byte[] der = layout switch
        {
            "pkcs1" => rsa.ExportRSAPublicKey(),
            "ec" => ec.ExportSubjectPublicKeyInfo(),
            _ => rsa.ExportSubjectPublicKeyInfo(),
        };
        if (layout == "unusedbits") der[4 + 15 + 4] = 1; // 30 82 xx xx | 15-byte OID block | 03 82 xx xx | unused-bit count

        Assert.Null(PEMKeyLoader.CryptoServiceProviderFromPublicKeyInfo(der));
    }

    [Fact]
    public void NullOrNonBase64_GivesNull() // no bytes; text that is not base64
    {
        Assert.Null(PEMKeyLoader.CryptoServiceProviderFromPublicKeyInfo((byte[])null));
        Assert.Null(PEMKeyLoader.CryptoServiceProviderFromPublicKeyInfo("not base64!"));
    }
}
