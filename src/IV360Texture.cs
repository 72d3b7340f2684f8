/*
 * Holds one reusable panorama slot (color, depth and an optional water mask) with buffers and
 * textures allocated once in the constructor. A downloaded payload goes through SeparateImage,
 * which splits it into sections, then Decompress, which unpacks color and depth on worker threads,
 * then Decode, which does CPU conversion only for formats the GPU lacks. Load then uploads the
 * bytes to the textures and SetTexture binds them to a renderer's material. Each step advances
 * State in enum order, and Reset only rewinds State so the same buffers serve the next image.
 */
using BestHTTP;
using Cysharp.Threading.Tasks;
using System;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;

public class IV360Texture
{
    public Texture2D ColorTexture { get; private set; }
    public Texture2D DepthTexture { get; private set; }
    public Texture2D WaterTexture { get; private set; }
    public Vector3 ImageCenterPos;

    private int _colorWidth;
    private int _colorHeight;
    private int _depthWidth;
    private int _depthHeight;

    private byte[] _colorBuffer;
    private byte[] _waterBuffer;
    private byte[] _depthBuffer;

    private byte[] _decodedColorBuffer;
    private byte[] _decodedDepthBuffer;

    /// <summary>
    /// True for Decoded and every state declared after it, because the comparison uses the enum's
    /// numeric order.
    /// </summary>
    public bool GetDone => State >= ImageState.Decoded;

    /// <summary>
    /// One instance per texture, so the lock in Decode serializes native decode calls only within
    /// this slot, not across slots.
    /// </summary>
    public UnityEngine.Object IV_LOCK_OBJECT = new UnityEngine.Object();

    private int _astc_dec_support;

    /// <summary>
    /// Declaration order matters: callers compare states with &gt;= to wait for a stage.
    /// </summary>
    public enum ImageState
    {
        Null = 0,
        Downloaded,
        Decompressed,
        Decoded,
        Loaded,
        Error
    }

    public ImageState State { get; protected set; }

    private readonly int _colorBufferSize;
    private readonly int _depthBufferSize;
    private readonly int _decodedColorBufferSize;
    private readonly int _decodedDepthBufferSize;

    /// <summary>
    /// The same native entry point is bound from two libraries; Decode picks one by
    /// _astc_dec_support, 1 for this one and 2 for the other.
    /// </summary>
    [DllImport("astcdec_avx2.dll", EntryPoint = "astcdec_decode")]
    public static extern int astcdec_decode_avx2(
    byte[] buf,
    byte[] dec,
    int lzma, int w, int h, int color);

    [DllImport("astcdec_sse41.dll", EntryPoint = "astcdec_decode")]
    public static extern int astcdec_decode_sse41(
    byte[] buf,
    byte[] dec,
    int lzma, int w, int h, int color);

    public IV360Texture(int colorWidth, int colorHeight, int depthWidth, int depthHeight, bool astcFormatSupport, bool depthFormatSupport, int astc_dec_support)
    {
        this._colorWidth = colorWidth;
        this._colorHeight = colorHeight;
        this._depthWidth = depthWidth;
        this._depthHeight = depthHeight;
        this._astc_dec_support = astc_dec_support;

        // Counts 10x10 blocks rounded up at 16 bytes each, plus 16 leading bytes that Decompress
        // strips; for 2048x1024 that is 205*103*16+16 = 337856 bytes.
        _colorBufferSize = ((colorWidth + 10 - 1) / 10) * ((colorHeight + 10 - 1) / 10) * 16 + 16;
        // Two bytes per R16 texel: 672*340*2 = 456960 bytes.
        _depthBufferSize = depthWidth * depthHeight * 2;
        // RGBA32 output of the software decoder, 2048*1024*4 = 8388608 bytes.
        _decodedColorBufferSize = colorWidth * colorHeight * 4;
        // RGB24 fallback, three bytes per depth texel: 672*340*3 = 685440 bytes.
        _decodedDepthBufferSize = depthWidth * depthHeight * 3;

        _colorBuffer = new byte[_colorBufferSize];
        _depthBuffer = new byte[_depthBufferSize];

        // Without ASTC support the texture takes RGBA32 data that Decode produces on the CPU.
        if (astcFormatSupport)
        {
            ColorTexture = new Texture2D(colorWidth, colorHeight, TextureFormat.ASTC_10x10, false);
        }
        else
        {
            ColorTexture = new Texture2D(colorWidth, colorHeight, TextureFormat.RGBA32, false);
        }
        ColorTexture.wrapMode = TextureWrapMode.Clamp;
        ColorTexture.filterMode = FilterMode.Trilinear;
        ColorTexture.name = "360ColorTexture";

        if (depthFormatSupport)
        {
            DepthTexture = new Texture2D(depthWidth, depthHeight, TextureFormat.R16, false);
            // A global shader value, so it applies to every material, not only this slot's.
            Shader.SetGlobalFloat("_IsDepthSupported", 1f);
        }
        else
        {
            DepthTexture = new Texture2D(depthWidth, depthHeight, TextureFormat.RGB24, false);
            Shader.SetGlobalFloat("_IsDepthSupported", 0f);
        }
        DepthTexture.name = "360DepthTexture";
        DepthTexture.filterMode = FilterMode.Bilinear;
        DepthTexture.wrapMode = TextureWrapMode.Clamp;

        // One byte per texel at depth resolution.
        WaterTexture = new Texture2D(depthWidth, depthHeight, TextureFormat.R8, false);
        WaterTexture.name = "360WaterTexture";
        WaterTexture.filterMode = FilterMode.Bilinear;
        WaterTexture.wrapMode = TextureWrapMode.Clamp;

        State = ImageState.Null;
    }

    public void SeparateImage(byte[] data)
    {
        // The last 16 bytes are a trailer of section lengths, so shorter input cannot be split.
        if (data == null || data.Length < 16)
        {
            throw new ArgumentException("Image data is too short.", nameof(data));
        }

        // The trailer holds the section lengths in its last 16 bytes: color at -16, water at -8
        // and depth at -4. Water is copied from offset colorLength and depth follows the water section.
        int colorLength = BitConverter.ToInt32(data, data.Length - 16);
        int waterLength = BitConverter.ToInt32(data, data.Length - 8);
        int depthLength = BitConverter.ToInt32(data, data.Length - 4);

        // Color must fit the preallocated buffer; long casts below keep the summed lengths from
        // overflowing int.
        if (colorLength < 0 || colorLength > _colorBuffer.Length || colorLength > data.Length)
        {
            throw new ArgumentException("Invalid color length in image data.", nameof(data));
        }

        // Water is optional, and a length of zero or less clears _waterBuffer so no mask is loaded.
        if (waterLength > 0 && (long)colorLength + waterLength > data.Length)
        {
            throw new ArgumentException("Invalid water length in image data.", nameof(data));
        }

        // Math.Max keeps a negative water length from moving the depth offset backwards.
        if (depthLength < 0 || depthLength > _depthBuffer.Length || (long)colorLength + Math.Max(waterLength, 0) + depthLength > data.Length)
        {
            throw new ArgumentException("Invalid depth length in image data.", nameof(data));
        }

        if (colorLength != 0) Array.Copy(data, 0, _colorBuffer, 0, colorLength);

        if (waterLength > 0)
        {
            // Allocated per image because the water section's size varies between payloads.
            _waterBuffer = new byte[waterLength];
            Array.Copy(data, colorLength, _waterBuffer, 0, waterLength);
        }
        else
        {
            _waterBuffer = null;
        }

        if (depthLength != 0) Array.Copy(data, colorLength + Math.Max(waterLength, 0), _depthBuffer, 0, depthLength);

        State = ImageState.Downloaded;
    }


    public async UniTask Decompress(bool astcFormatSupport)
    {
        // Color and depth unpack in parallel on the thread pool; each buffer is passed both as
        // input and by ref as output.
        UniTask colorTask = Task.Run(() => { lzip.decompressBufferFixed(_colorBuffer, ref _colorBuffer, true); }).AsUniTask();
        UniTask depthTask = Task.Run(() => { lzip.decompressBufferFixed(_depthBuffer, ref _depthBuffer, true); }).AsUniTask();

        await UniTask.WhenAll(colorTask, depthTask);

        if (astcFormatSupport)
        {
            // With ASTC support the raw blocks are uploaded directly, so the 16 leading bytes are
            // shifted out and the blocks start at offset 0.
            Array.Copy(_colorBuffer, 16, _colorBuffer, 0, _colorBuffer.Length - 16);
        }

        State = ImageState.Decompressed;
    }

    public async UniTask Decode(bool astcFormatSupport, bool depthFormatSupport)
    {
        if (!astcFormatSupport)
        {
            await Task.Run(() =>
            {
                try
                {
                    if (_colorBuffer == null || _colorBuffer.Length == 0)
                    {
                        throw new Exception("Null Reference!!");
                    }

                    // Allocated on first use and reused for later images.
                    if (_decodedColorBuffer == null)
                    {
                        _decodedColorBuffer = new byte[_decodedColorBufferSize];
                    }

                    lock (IV_LOCK_OBJECT)
                    {
                        // Any value other than 1 or 2 means no CPU decoder is available and raises
                        // an exception.
                        if (_astc_dec_support == 1)
                        {
                            astcdec_decode_avx2(_colorBuffer, _decodedColorBuffer, 0, _colorWidth, _colorHeight, 4);
                        }
                        else if (_astc_dec_support == 2)
                        {
                            astcdec_decode_sse41(_colorBuffer, _decodedColorBuffer, 0, _colorWidth, _colorHeight, 4);
                        }
                        else
                        {
                            throw new Exception("ASTC not support");
                        }
                    }

                }
                catch (Exception e)
                {
                    Debug.LogError($"Crash trigger : {e.Message}");
                }
            }).AsUniTask();

        }

        // Without R16 support each 16-bit depth sample is spread into RGB24: its two bytes go to R
        // and G and B is zero. For texel h=1, w=0 the source index is 672, reading bytes 1344 and
        // 1345 and writing 2016 to 2018.
        if (!depthFormatSupport)
        {
            byte[] decoded = new byte[_decodedDepthBufferSize];

            int index = 0;
            byte[] byteData = _depthBuffer;
            for (int h = 0; h < _depthHeight; h++)
            {
                for (int w = 0; w < _depthWidth; w++)
                {
                    decoded[h * _depthWidth * 3 + (3 * w) + 0] = byteData[(2 * index) + 0];
                    decoded[h * _depthWidth * 3 + (3 * w) + 1] = byteData[(2 * index) + 1];
                    decoded[h * _depthWidth * 3 + (3 * w) + 2] = 0;

                    index++;
                }
            }

            _decodedDepthBuffer = decoded;
        }

        State = ImageState.Decoded;
    }

    public void Load(bool astcFormatSupport, bool depthFormatSupport)
    {
        // Uploads the raw buffer when the GPU reads the format natively, otherwise the CPU-decoded
        // one, so Decode must have run for the unsupported formats.
        byte[] colorBuffer = astcFormatSupport ? _colorBuffer : _decodedColorBuffer;
        byte[] depthBuffer = depthFormatSupport ? _depthBuffer : _decodedDepthBuffer;

        ColorTexture.LoadRawTextureData(colorBuffer);
        ColorTexture.Apply(false);
        DepthTexture.LoadRawTextureData(depthBuffer);
        DepthTexture.Apply(false);

        if (_waterBuffer != null)
        {
            // A global flag, so the most recently loaded slot decides water for all materials.
            Shader.SetGlobalInteger("_IsWater", 1);
            WaterTexture.LoadRawTextureData(_waterBuffer);
            WaterTexture.Apply(false);
        }
        else
        {
            Shader.SetGlobalInteger("_IsWater", 0);
        }

        State = ImageState.Loaded;
    }

    public void SetTexture(Renderer renderer)
    {
        // Accessing renderer.material gives that renderer its own material instance.
        renderer.material.SetTexture("_MainTex", ColorTexture);
        renderer.material.SetTexture("_DepthTexture", DepthTexture);
        renderer.material.SetTexture("_WaterMaskTex", WaterTexture);
    }

    public void Reset()
    {
        // Buffers and textures are kept; the next SeparateImage overwrites them.
        State = ImageState.Null;
    }
}
