/*
 * Holds one cubemap's six faces as it passes through staged processing. SeparateImage splits a
 * joined blob into compressed color and depth bytes per face, and Decompress inflates each face.
 * Decode converts faces into formats the GPU lacks, Load copies them into Texture2Ds, and
 * SetTexture puts those textures on renderers. State records the last stage reached, and callers
 * poll it. Buffers and textures are allocated once and reused, while Reset only rewinds State.
 */
using System;
using System.Runtime.InteropServices;
using Cysharp.Threading.Tasks;
using UnityEngine;

public class IVCubemapTexture
{
    /// <summary>
    /// Each array has six entries, one per face. The decoded color buffers are allocated on the
    /// first non-ASTC decode, and the decoded depth buffers are replaced on each non-R16 decode.
    /// </summary>
    private byte[][] _colorBuffer, _depthBuffer, _decodedColorBuffer, _decodedDepthBuffer;
    private int _colorWidth, _colorHeight, _depthWidth, _depthHeight;

    private readonly int _colorBufferSize;
    private readonly int _depthBufferSize;
    private readonly int _decodedColorBufferSize;
    private readonly int _decodedDepthBufferSize;

    /// <summary>
    /// 1 selects the AVX2 decoder and 2 the SSE4.1 one; any other value makes Decode throw, and
    /// that exception is logged there.
    /// </summary>
    private int _astc_dec_support;

    /// <summary>
    /// Decodes all six faces in one native call, reading buf0..buf5 and writing into dec0..dec5.
    /// </summary>
    [DllImport("astcdec_avx2.dll", EntryPoint = "astcdec_decode_cube")]
    public static extern int astcdec_decode_cube_avx2(byte[] buf0, byte[] buf1, byte[] buf2, byte[] buf3, byte[] buf4, byte[] buf5, byte[] dec0, byte[] dec1, byte[] dec2, byte[] dec3, byte[] dec4, byte[] dec5, int w, int h, int color, int thread_count);

    [DllImport("astcdec_sse41.dll", EntryPoint = "astcdec_decode_cube")]
    public static extern int astcdec_decode_cube_sse41(byte[] buf0, byte[] buf1, byte[] buf2, byte[] buf3, byte[] buf4, byte[] buf5, byte[] dec0, byte[] dec1, byte[] dec2, byte[] dec3, byte[] dec4, byte[] dec5, int w, int h, int color, int thread_count);

    /// <summary>
    /// The order matters: callers wait for State &gt;= Decompressed, and Error comes last so that a
    /// failure also ends those waits.
    /// </summary>
    public enum ImageState
    {
        Null,
        Downloaded,
        Decompressed,
        Decoded,
        Loaded,
        Error
    }

    public Texture2D[] ColorTexture { get; private set; }
    public Texture2D[] DepthTexture { get; private set; }
    public ImageState State { get; set; }

    /// <summary>
    /// Native decodes on this instance run inside a lock on this object.
    /// </summary>
    public UnityEngine.Object IV_LOCK_OBJECT = new UnityEngine.Object();

    public IVCubemapTexture(int colorWidth, int colorHeight, int depthWidth, int depthHeight, bool astcFormatSupport, bool depthFormatSupport, int astc_dec_support)
    {
        this._colorWidth = colorWidth;
        this._colorHeight = colorHeight;
        this._depthWidth = depthWidth;
        this._depthHeight = depthHeight;
        this._astc_dec_support = astc_dec_support;
        State = ImageState.Null;

        // Each 10x10 ASTC block takes 16 bytes, plus 16 header bytes. For 2048x1536 that is 205 *
        // 154 blocks * 16 + 16 = 505,136 bytes per face.
        _colorBufferSize = ((colorWidth + 9) / 10) * ((colorHeight + 9) / 10) * 16 + 16;
        // At two bytes per texel, 512x512 depth takes 524,288 bytes per face.
        _depthBufferSize = depthWidth * depthHeight * 2;
        // RGBA32 output for 2048x1536 takes 12,582,912 bytes per face.
        _decodedColorBufferSize = colorWidth * colorHeight * 4;
        // The RGB24 depth fallback for 512x512 takes 786,432 bytes per face.
        _decodedDepthBufferSize = depthWidth * depthHeight * 3;

        ColorTexture = new Texture2D[6];
        DepthTexture = new Texture2D[6];

        _colorBuffer = new byte[6][];
        _depthBuffer = new byte[6][];
        _decodedColorBuffer = new byte[6][];
        _decodedDepthBuffer = new byte[6][];
        for (int i = 0; i < 6; i++)
        {
            _colorBuffer[i] = new byte[_colorBufferSize];
            _depthBuffer[i] = new byte[_depthBufferSize];
        }

        // The texture format must match the bytes Load uploads: raw ASTC blocks or decoded RGBA32.
        if (astcFormatSupport)
        {
            for (int i = 0; i < 6; i++)
            {
                ColorTexture[i] = new Texture2D(colorWidth, colorHeight, TextureFormat.ASTC_10x10, false);
            }
        }
        else
        {
            for (int i = 0; i < 6; i++)
            {
                ColorTexture[i] = new Texture2D(colorWidth, colorHeight, TextureFormat.RGBA32, false);
            }
        }

        for (int i = 0; i < 6; i++)
        {
            ColorTexture[i].wrapMode = TextureWrapMode.Clamp;
            ColorTexture[i].name = "CubemapColorTexture";
        }


        if (depthFormatSupport)
        {
            for (int i = 0; i < 6; i++)
            {
                DepthTexture[i] = new Texture2D(depthWidth, depthHeight, TextureFormat.R16, false);
            }
            // This global flag tells shaders whether depth arrives as R16 or as two bytes packed
            // into RGB24.
            Shader.SetGlobalFloat("_IsDepthSupported", 1f);
        }
        else
        {
            for (int i = 0; i < 6; i++)
            {
                DepthTexture[i] = new Texture2D(depthWidth, depthHeight, TextureFormat.RGB24, false);
            }
            Shader.SetGlobalFloat("_IsDepthSupported", 0f);
        }

        for (int i = 0; i < 6; i++)
        {
            DepthTexture[i].name = "CubemapDepthTexture";
            DepthTexture[i].wrapMode = TextureWrapMode.Clamp;
            DepthTexture[i].filterMode = FilterMode.Trilinear;
        }
    }

    /// <summary>
    /// The last 128 bytes hold a face table. Face i's data offset is at end-128+4i, its color size
    /// at end-128+32+16i, and its depth size at end-128+44+16i; for face 2 these are end-120,
    /// end-64 and end-52. Depth bytes follow directly after the color bytes. A size of zero leaves
    /// that buffer's old contents. A size larger than the buffer makes Array.Copy throw, and
    /// callers then set State to Error.
    /// </summary>
    public void SeparateImage(byte[] data)
    {
        {
            for (int i = 0; i < 6; i++)
            {
                var offset = BitConverter.ToInt32(data, data.Length - 128 + (i * 4));
                var color_comp_size = BitConverter.ToInt32(data, data.Length - 128 + (i * 16 + 32));
                var depth_comp_size = BitConverter.ToInt32(data, data.Length - 128 + (i * 16 + 12 + 32));

                if (color_comp_size != 0)
                {
                    Array.Copy(data, offset, _colorBuffer[i], 0, color_comp_size);
                }
                if (depth_comp_size != 0)
                {
                    Array.Copy(data, offset + color_comp_size, _depthBuffer[i], 0, depth_comp_size);
                }
            }
        }

        State = ImageState.Downloaded;
    }

    public async UniTask Decompress(bool astcFormatSupport)
    {
        for (int i = 0; i < 6; i++)
        {
            // Color and depth of one face decompress in parallel on the thread pool, and faces are
            // processed one after another. The lambdas capture the loop variable i, so the await
            // inside the loop is what keeps each lambda on the right face.
            var t1 = UniTask.RunOnThreadPool(() =>
            {
                lzip.decompressBufferFixed(_colorBuffer[i], ref _colorBuffer[i], true);
            });
            var t2 = UniTask.RunOnThreadPool(() =>
            {
                lzip.decompressBufferFixed(_depthBuffer[i], ref _depthBuffer[i], true);
            });

            await UniTask.WhenAll(t1, t2);

            if (astcFormatSupport)
            {
                // Shifts the face left by 16 bytes to drop its header before the raw ASTC upload;
                // the last 16 bytes keep their old values.
                Array.Copy(_colorBuffer[i], 16, _colorBuffer[i], 0, _colorBuffer[i].Length - 16);
            }
        }

        State = ImageState.Decompressed;
    }

    /// <summary>
    /// Color is decoded only when ASTC is unsupported, and depth is repacked only when R16 is
    /// unsupported. State becomes Decoded even if the color decode fails.
    /// </summary>
    public async UniTask Decode(bool astcFormatSupport, bool depthFormatSupport)
    {
        if (astcFormatSupport == false)
        {
            await UniTask.RunOnThreadPool(() =>
            {
                // Errors in here are logged and not rethrown, so the decoded color buffers keep
                // whatever they held before.
                try
                {
                    if (_colorBuffer == null || _colorBuffer.Length == 0)
                    {
                        throw new Exception("Null Reference!!");
                    }

                    if (_decodedColorBuffer[0] == null)
                    {
                        for (int i = 0; i < 6; i++)
                        {
                            _decodedColorBuffer[i] = new byte[_decodedColorBufferSize];
                        }
                    }

                    lock (IV_LOCK_OBJECT)
                    {
                        if (_astc_dec_support == 1)
                        {
                            astcdec_decode_cube_avx2(_colorBuffer[0], _colorBuffer[1], _colorBuffer[2], _colorBuffer[3], _colorBuffer[4], _colorBuffer[5],
                                                _decodedColorBuffer[0], _decodedColorBuffer[1], _decodedColorBuffer[2], _decodedColorBuffer[3], _decodedColorBuffer[4], _decodedColorBuffer[5],
                                                _colorWidth, _colorHeight, 4, 1);
                        }
                        else if (_astc_dec_support == 2)
                        {
                            astcdec_decode_cube_sse41(_colorBuffer[0], _colorBuffer[1], _colorBuffer[2], _colorBuffer[3], _colorBuffer[4], _colorBuffer[5],
                                                _decodedColorBuffer[0], _decodedColorBuffer[1], _decodedColorBuffer[2], _decodedColorBuffer[3], _decodedColorBuffer[4], _decodedColorBuffer[5],
                                                _colorWidth, _colorHeight, 4, 1);
                        }
                        else
                        {
                            throw new Exception("ASTC not support");
                        }
                    }
                }
                catch (Exception e)
                {
                    Debug.LogError("Crash trigger : " + e.Message);
                }
            }, true);
        }


        if (depthFormatSupport == false)
        {
            for (int i = 0; i < 6; i++)
            {
                // Each 16-bit texel j becomes one RGB24 texel with both bytes in R and G and zero
                // in B. For x=1, y=0 (j=1), buf[3] gets backup[2], buf[4] gets backup[3] and
                // buf[5] gets 0.
                byte[] buf = new byte[_decodedDepthBufferSize];
                int j = 0;
                var backup = _depthBuffer[i];
                for (int y = 0; y < _depthHeight; y++)
                    for (int x = 0; x < _depthWidth; x++)
                    {
                        buf[(y * _depthWidth * 3) + (3 * x)] = backup[2 * j];
                        buf[(y * _depthWidth * 3) + (3 * x) + 1] = backup[2 * j + 1];
                        buf[(y * _depthWidth * 3) + (3 * x) + 2] = 0;
                        j++;
                    }

                _decodedDepthBuffer[i] = buf;
            }
        }

        State = ImageState.Decoded;
    }

    /// <summary>
    /// Takes raw buffers when the device format accepts them and decoded ones otherwise, then
    /// copies them into the textures. Apply(false) uploads without generating mipmaps.
    /// </summary>
    public void Load(bool astcFormatSupport, bool depthFormatSupport)
    {
        for (int i = 0; i < 6; i++)
        {
            var color = astcFormatSupport ? _colorBuffer : _decodedColorBuffer;
            var depth = depthFormatSupport ? _depthBuffer : _decodedDepthBuffer;
            ColorTexture[i].LoadRawTextureData(color[i]);
            ColorTexture[i].Apply(false);

            DepthTexture[i].LoadRawTextureData(depth[i]);
            DepthTexture[i].Apply(false);
        }

        State = ImageState.Loaded;
    }

    /// <summary>
    /// Renderer i receives face i. Reading .material gives each renderer its own material instance,
    /// and more than six renderers would index past the face arrays.
    /// </summary>
    public void SetTexture(Renderer[] renderers)
    {
        for (int i = 0; i < renderers.Length; i++)
        {
            renderers[i].material.SetTexture("_MainTex", ColorTexture[i]);
            renderers[i].material.SetTexture("_DepthTexture", DepthTexture[i]);
        }
    }

    /// <summary>
    /// Only rewinds State so that the next load's waits start over; buffers and textures keep the
    /// previous image.
    /// </summary>
    public void Reset()
    {
        State = ImageState.Null;
    }
}
