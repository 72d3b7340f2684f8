/*
 * Checks string encryption and hashing helpers with fixed inputs, and IVShotData's average,
 * deviation and JSON round trip.
 */
using System.Collections.Generic;
using Xunit;

// Encrypting and hashing strings, shot statistics and JSON.
public class UtilityTests
{
    [Fact]
    public void AesRoundTripsAndHashesAreHex()
    {
        var aes = new IVAES();
        string cipher = aes.Encrypt("driver 230m");
        Assert.NotEqual("driver 230m", cipher);
        Assert.Equal("driver 230m", aes.Decrypt(cipher));
        // DecryptIf decrypts text wrapped in '$' marks and returns any other text unchanged.
        Assert.Equal("driver 230m", aes.DecryptIf("$" + cipher + "$"));
        Assert.Equal("plain", aes.DecryptIf("plain"));
        // Digests come back as lowercase hex: 32 characters for MD5 and 64 for SHA-256.
        Assert.Equal("5d41402abc4b2a76b9719d911017c592", IVSecureUtil.MD5Encrpt("hello"));
        Assert.Equal("2cf24dba5fb0a30e26e83b2ac5b9e29e1b161e5c1fa7425e73043362938b9824", IVUtil.SHA256Encrypt("hello"));
    }

    [Fact]
    public void ShotAverageDeviationAndJson()
    {
        var a = new IVShotData { Speed = 40, Angle = 10 };
        var b = new IVShotData { Speed = 44, Angle = 14 };
        var list = new List<IVShotData> { a, b };
        var avg = IVShotData.Average(list);
        Assert.Equal(42f, avg.Speed, 3);
        // Speeds 40 and 44 average 42 and each lies 2 away, so the deviation is 2. A sample
        // deviation would give about 2.83 instead.
        Assert.Equal(2f, IVShotData.Deviation(list, avg).Speed, 3);
        // A single shot measured against itself gives 0.
        Assert.Equal(0f, IVShotData.Deviation(new List<IVShotData> { a }, a).Speed);
        var back = IVShotData.FromJson(b.ToJson());
        Assert.Equal(44f, back.Speed, 3);
        Assert.Equal(14f, back.Angle, 3);
    }
}
