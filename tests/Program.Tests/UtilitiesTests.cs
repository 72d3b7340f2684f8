/*
 * Exercises utility code on its own: IVADLUtil block compression with its type header, and the
 * IV360Texture and IVCubemapTexture pipeline from a packed blob through inflate, decode and load.
 * It also covers IVHelper callbacks, IVDownloadFlag counting, the bounding ellipse fit and GridMap
 * slopes. Async work and frame timing are driven by stepping HostLoop by hand, so each test sets
 * the elapsed time itself.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.Host;
using Xunit;
using CT = IVADLUtil.CompressType;

// ADL compression, ASTC course imagery and small helpers.
public class UtilitiesTests
{
    /// <summary>
    /// These are the five real compressors; raw appears only as the fallback result.
    /// </summary>
    static readonly CT[] Compressors = { CT.lzma, CT.zip, CT.flz, CT.lz4, CT.brotli };

    // A block tagged with its compressor's header comes back whole.
    [Fact]
    public void AdlBlocksRoundTripWithEachCompressor()
    {
        // The input "0,1,2,...,499" is ASCII and repetitive enough to shrink under every
        // compressor.
        var data = Encoding.ASCII.GetBytes(string.Join(",", Enumerable.Range(0, 500)));
        foreach (var t in Compressors)
        {
            var block = IVADLUtil.MakeHeader(t).Concat(IVADLUtil.Compress(data, t)).ToArray();
            // The header plus the compressed payload may exceed the input by less than 64 bytes.
            Assert.True(block.Length < data.Length + 64, t.ToString());
            Assert.Equal(t, IVADLUtil.CheckDataHeader(block));
            // Decompress takes the bare payload, so the header is skipped before the call.
            Assert.Equal(data, IVADLUtil.Decompress(block.Skip(IVADLUtil.HEADER_SIZE).ToArray(), t));
        }
    }

    [Fact]
    public void AdlHeaderIsReadTrimmedAndAnythingElseIsRaw()
    {
        // Pads the given ASCII text with zeros to 64 bytes, the shape of a header read from a
        // block.
        byte[] Header(string s) { var h = new byte[64]; Encoding.ASCII.GetBytes(s).CopyTo(h, 0); return h; }
        // " LZ4 ;v2" maps to lz4, so the name before ';' is trimmed of spaces and matched
        // regardless of case, and the rest is ignored.
        Assert.Equal(CT.lz4, IVADLUtil.CheckDataHeader(Header(" LZ4 ;v2")));
        // A name that matches no compressor falls back to raw.
        Assert.Equal(CT.raw, IVADLUtil.CheckDataHeader(Header("gzip;")));
        Assert.Equal(CT.raw, IVADLUtil.CheckDataHeader(IVADLUtil.MakeHeader(CT.raw)));
        // Five bytes are shorter than a full header, so even a valid name gives raw.
        Assert.Equal(CT.raw, IVADLUtil.CheckDataHeader(Encoding.ASCII.GetBytes("lzma;")));
    }

    [Fact]
    public void CorruptBlockComesBackAsGivenAndBufVariantsTakeOnlyLzmaAndZip()
    {
        // Sixty-four bytes of 0xFF, which none of the compressors accepts as a payload.
        var junk = Enumerable.Repeat((byte)0xFF, 64).ToArray();
        foreach (var t in Compressors)
            Assert.Same(junk, IVADLUtil.Decompress(junk, t));

        // "fairway " repeated 200 times makes 1600 bytes.
        var src = Encoding.ASCII.GetBytes(string.Concat(Enumerable.Repeat("fairway ", 200)));
        foreach (var t in new[] { CT.lzma, CT.zip })
        {
            var enc = new byte[4096];
            var dec = new byte[src.Length];
            // CompressBuf writes into enc and returns the byte count. That count must be at least
            // 1 and smaller than the input.
            Assert.InRange(IVADLUtil.CompressBuf(src, ref enc, t), 1, src.Length - 1);
            // DecompressBuf returns the number of bytes written, here all 1600.
            Assert.Equal(src.Length, IVADLUtil.DecompressBuf(enc, ref dec, t));
            Assert.Equal(src, dec);
        }
        var buf = new byte[4096];
        // The Buf variants return 0 for any type other than lzma and zip.
        Assert.Equal(0, IVADLUtil.CompressBuf(src, ref buf, CT.lz4));
        Assert.Equal(0, IVADLUtil.DecompressBuf(src, ref buf, CT.brotli));
    }

    // Course imagery: Deflate-compressed ASTC 10x10 colour (16-byte header + 16 bytes a block) and R16 depth.
    static byte[] Deflate(byte[] d)
    {
        var ms = new MemoryStream();
        // Disposing the DeflateStream flushes the last deflate block into ms. MemoryStream.ToArray
        // still works after the stream is closed.
        using (var z = new DeflateStream(ms, CompressionMode.Compress)) z.Write(d, 0, d.Length);
        return ms.ToArray();
    }

    /// <summary>
    /// Each 10x10 tile takes one 16-byte block, rounding up, plus a 16-byte header. For example,
    /// 20x20 gives 2*2*16+16 = 80 bytes, and 20x10 gives 48.
    /// </summary>
    static byte[] Astc(int w, int h) => new byte[((w + 9) / 10) * ((h + 9) / 10) * 16 + 16];

    /// <summary>
    /// Two bytes per pixel: even bytes hold first and odd bytes hold 0x34. They surface as the R
    /// and G channels of the loaded depth texture.
    /// </summary>
    static byte[] Depth(int w, int h, byte first) => Enumerable.Range(0, w * h * 2).Select(i => i % 2 == 0 ? first : (byte)0x34).ToArray();

    /// <summary>
    /// BitConverter writes each int in the machine's byte order, four bytes apiece.
    /// </summary>
    static byte[] Ints(params int[] v) => v.SelectMany(BitConverter.GetBytes).ToArray();

    static void Run(UniTask t)
    {
        var task = t.AsTask();
        var sw = Stopwatch.StartNew();
        while (!task.IsCompleted && sw.ElapsedMilliseconds < 10000) HostLoop.Step(0.02f);
        task.GetAwaiter().GetResult();
    }

    // A 360 image is split, inflated, decoded to RGBA (the decoder stand-in gives opaque black) and loaded.
    [Fact]
    public void PanoramaDecodesToRgbaAndDepthToRgb()
    {
        var color = Deflate(Astc(20, 20));
        var depth = Deflate(Depth(8, 4, 0x12));
        // Colour blob, then depth blob, then a 16-byte trailer of four ints: colour length, 0, 0,
        // depth length.
        var data = color.Concat(depth).Concat(Ints(color.Length, 0, 0, depth.Length)).ToArray();

        var tex = new IV360Texture(20, 20, 8, 4, false, false, 1);
        // The order SeparateImage, Decompress, Decode, Load must be kept, since each stage works
        // on what the previous one produced.
        tex.SeparateImage(data);
        Run(tex.Decompress(false));
        Run(tex.Decode(false, false));
        tex.Load(false, false);

        Assert.Equal(IV360Texture.ImageState.Loaded, tex.State);
        Assert.All(tex.ColorTexture.GetPixels32(), p => Assert.Equal(new Color32(0, 0, 0, 255), p));
        // Each depth pixel loads as R=0x12 and G=0x34, the two bytes of the R16 sample.
        Assert.All(tex.DepthTexture.GetPixels32(), p => Assert.Equal(new Color32(0x12, 0x34, 0, 255), p));
    }

    [Fact]
    public void PanoramaRefusesBadTrailerAndUnknownDecoderLeavesColorUndecoded()
    {
        var tex = new IV360Texture(20, 20, 8, 4, false, false, 0);
        // Eight bytes cannot even hold the trailer.
        Assert.Throws<ArgumentException>(() => tex.SeparateImage(new byte[8]));
        // The trailer's sizes, 100 and 0, do not add up to the 200 bytes in front of it.
        Assert.Throws<ArgumentException>(() => tex.SeparateImage(new byte[200].Concat(Ints(100, 0, 0, 0)).ToArray()));

        var color = Deflate(Astc(20, 20));
        var depth = Deflate(Depth(8, 4, 0x12));
        tex.SeparateImage(color.Concat(depth).Concat(Ints(color.Length, 0, 0, depth.Length)).ToArray());
        Run(tex.Decompress(false));
        Run(tex.Decode(false, false));
        // With decoder argument 0 the state still reaches Decoded. Load then leaves colour pixels
        // with zero alpha.
        Assert.Equal(IV360Texture.ImageState.Decoded, tex.State);
        tex.Load(false, false);
        Assert.All(tex.ColorTexture.GetPixels32(), p => Assert.Equal(0, p.a));
    }

    // Cube faces: blobs, then a 128-byte trailer of 6 offsets and, from byte 32, 16 bytes a face (colour size at +0, depth size at +12).
    [Fact]
    public void CubemapFacesAreFoundThroughTheTrailer()
    {
        var blob = new List<byte>();
        var trailer = new byte[128];
        for (int i = 0; i < 6; i++)
        {
            var color = Deflate(Astc(20, 10));
            var depth = Deflate(Depth(4, 4, (byte)(10 + i)));
            // Face i's offset at byte 4*i is the blob length so far, where its colour starts; its
            // depth follows the colour directly.
            Ints(blob.Count).CopyTo(trailer, i * 4);
            Ints(color.Length).CopyTo(trailer, 32 + i * 16);
            Ints(depth.Length).CopyTo(trailer, 32 + i * 16 + 12);
            blob.AddRange(color);
            blob.AddRange(depth);
        }

        var cube = new IVCubemapTexture(20, 10, 4, 4, false, false, 2);
        cube.SeparateImage(blob.Concat(trailer).ToArray());
        Run(cube.Decompress(false));
        Run(cube.Decode(false, false));
        cube.Load(false, false);

        for (int i = 0; i < 6; i++)
        {
            Assert.Equal(new Color32(0, 0, 0, 255), cube.ColorTexture[i].GetPixels32()[0]);
            // Pixel 15 is the last one of the 4x4 depth face. The byte 10+i proves that each face
            // was read at its own offset.
            Assert.Equal(new Color32((byte)(10 + i), 0x34, 0, 255), cube.DepthTexture[i].GetPixels32()[15]);
        }
    }

    // IVHelper runs a callback after N frames or after scaled seconds.
    [Fact]
    public void HelperCallsBackAfterFramesOrSeconds()
    {
        var helper = IVHelper.Instance;
        int frames = 0;
        // A wait of two frames fires on the second step, not the first.
        helper.WaitFrameAct(2, () => frames++);
        HostLoop.Step(0.1f);
        Assert.Equal(0, frames);
        HostLoop.Step(0.1f);
        Assert.Equal(1, frames);

        bool now = false;
        // Zero frames runs the callback synchronously, inside the call.
        helper.WaitFrameAct(0, () => now = true);
        Assert.True(now);

        bool timed = false;
        helper.WaitTimeAct(0.5f, () => timed = true);
        // With a 0.5 s wait, 0.3 s is too early, and the second step brings the total to 0.6 s.
        HostLoop.Step(0.3f);
        Assert.False(timed);
        HostLoop.Step(0.3f);
        Assert.True(timed);
    }

    [Fact]
    public void DownloadFlagSucceedsOnlyWhenAllReportAndNoneFailed()
    {
        var flag = new IVDownloadFlag(2);
        flag.SetDownloadFlag(true);
        Assert.True(flag.Downloading);
        // Only one of the two expected reports has arrived, so the download is still running and
        // not yet a success.
        Assert.False(flag.DownloadSuccess);
        flag.SetDownloadFlag(true);
        Assert.True(flag.DownloadSuccess);

        var failed = new IVDownloadFlag(2);
        // A single failing report spoils the result: once both reports are in, the flag is neither
        // downloading nor successful.
        failed.SetDownloadFlag(false);
        failed.SetDownloadFlag(true);
        Assert.False(failed.Downloading);
        Assert.False(failed.DownloadSuccess);
    }

    // Shot dispersion ellipse: hull points only, principal axes, semi-axes of at least 15.
    [Fact]
    public void EllipseFollowsTheHullAndKeepsAMinimumSize()
    {
        // (5,1) lies inside the hull of the other four points, so it cannot shape the ellipse.
        var pts = new List<Vector2> { new Vector2(-40, 0), new Vector2(40, 0), new Vector2(0, 10), new Vector2(0, -10), new Vector2(5, 1) };
        var e = MinimumEnclosingEllipse.FindMinimumBoundingEllipse(pts);
        Assert.Equal(0f, e.center.x, 3);
        Assert.Equal(0f, e.center.y, 3);
        Assert.Equal(40f, e.width, 3);
        // The points alone would give a semi-axis of 10, which the minimum raises to 15.
        Assert.Equal(15f, e.height, 3);
        // Rotation is in degrees, and a sine near 0 means the major axis lies along x in either
        // direction.
        Assert.Equal(0f, Mathf.Abs(Mathf.Sin(e.rotation * Mathf.Deg2Rad)), 3);

        var diagonal = MinimumEnclosingEllipse.FindMinimumBoundingEllipse(new List<Vector2> { new Vector2(0, 0), new Vector2(30, 30), new Vector2(16, 14) });
        // Points spread along y = x give a 45-degree rotation.
        Assert.Equal(45f, diagonal.rotation, 0);
        // A single point is rejected.
        Assert.Throws<ArgumentException>(() => MinimumEnclosingEllipse.FindMinimumBoundingEllipse(new List<Vector2> { Vector2.zero }));
    }

    // Putting grid: forward-difference slopes from raycast heights; slopes into cells the rays miss are cleared.
    [Fact]
    public void GridMapSlopesAreForwardDifferencesClearedAtMissedCells()
    {
        var ground = new GameObject("slope");
        try
        {
            ground.layer = LayerMask.NameToLayer("Onemesh");
            var box = ground.AddComponent<BoxCollider>();
            // The box's top face sits at local y 0 and spans z from -4.5 to 0.5. Lifting the box
            // by 1 and tilting it by atan(0.1) about x makes its height rise 0.1 per unit of z.
            box.size = new Vector3(20, 1, 5);
            box.center = new Vector3(0, -0.5f, -2f);
            ground.transform.position = Vector3.up;
            ground.transform.rotation = Quaternion.Euler(-Mathf.Atan(0.1f) * Mathf.Rad2Deg, 0, 0);

            var map = new GridMap(Vector3.zero, Vector3.forward, 4, 4, 1, 1);
            // From z = -1 to z = 0 both samples land on the slope, so the forward difference is
            // 0.1.
            Assert.Equal(0.1f, map.GetDyDz(0f, -1f), 3);
            Assert.Equal(0f, map.GetDyDx(0f, -1f), 3);
            // The next sample at z = 1 falls past the box, so the slope at z = 0 is cleared to 0.
            Assert.Equal(0f, map.GetDyDz(0f, 0f));
            Assert.Equal(1f, map.GetY(0f, 0f), 3);
            // A cell the rays miss reports height 0.
            Assert.Equal(0f, map.GetY(0f, 1f));
        }
        finally { UnityEngine.Object.Destroy(ground); HostLoop.Step(0.02f); }
    }
}
