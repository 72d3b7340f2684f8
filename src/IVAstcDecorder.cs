/*
 * Decodes ASTC-compressed images into RGBA32 byte buffers through native libraries and hands the
 * filled buffer to a callback. IVCompatibilityManager.ASTC_DEC_SUPPORT chooses between the AVX2
 * and SSE4.1 builds. One method decodes a single 2048×1024 image into a buffer kept by the
 * instance. The other decodes six 2048×1536 cube faces into six buffers that are allocated on
 * first use. Both hold one lock shared by the instance only while decoding, and both catch and log
 * every exception instead of rethrowing it.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;

public class IVAstcDecorder
{
    /// <summary>
    /// 2048 × 1024 × 4 bytes per RGBA32 pixel = 8,388,608, which is the size given to rawdata360.
    /// </summary>
    public const int IV_360IMAGE_WIDTH = 2048;
    public const int IV_360IMAGE_RGBA32_HEIGHT = 1024;

    /// <summary>
    /// Passed as the width and height of each face to the native cube decoder.
    /// </summary>
    public const int IV_CUBEIMAGE_RGBA32_WIDTH = 2048;
    public const int IV_CUBEIMAGE_RGBA32_HEIGHT = 1536;

    /// <summary>
    /// Reused by every panorama decode and passed to the callback itself, not a copy, so a caller
    /// that keeps it sees its contents replaced by the next decode.
    /// </summary>
    private byte[] rawdata360 = new byte[8388608];

    /// <summary>
    /// The outer array has six slots, each left null until the first cube decode fills them all at
    /// once.
    /// </summary>
    private byte[][] rawdataCube = new byte[6][];


    /// <summary>
    /// Makes decodes on one instance run one at a time, so two callers never write into the shared
    /// output buffers together.
    /// </summary>
    private readonly object _lock = new object();

    #region DECODE_DLLIMPORT
    /// <summary>
    /// Both native libraries export the same entry names, and EntryPoint binds each export to its
    /// own C# name so the caller can pick a build at runtime.
    /// </summary>
    [DllImport("astcdec_avx2.dll", EntryPoint = "astcdec_decode")]
    public static extern int astcdec_decode_avx2(byte[] buf, byte[] dec, int lzma, int w, int h, int color);

    [DllImport("astcdec_sse41.dll", EntryPoint = "astcdec_decode")]
    public static extern int astcdec_decode_sse41(byte[] buf, byte[] dec, int lzma, int w, int h, int color);

    [DllImport("astcdec_avx2.dll", EntryPoint = "astcdec_decode_cube")]
    public static extern int astcdec_decode_cube_avx2(byte[] buf0, byte[] buf1, byte[] buf2, byte[] buf3, byte[] buf4, byte[] buf5, byte[] dec0, byte[] dec1, byte[] dec2, byte[] dec3, byte[] dec4, byte[] dec5, int w, int h, int color, int thread_count);

    [DllImport("astcdec_avx2.dll", EntryPoint = "astcdec_decode_thread")]
    public static extern int astcdec_decode_thread_avx2(byte[] buf, byte[] dec, int w, int h, int color, int thread_count);

    [DllImport("astcdec_sse41.dll", EntryPoint = "astcdec_decode_cube")]
    public static extern int astcdec_decode_cube_sse41(byte[] buf0, byte[] buf1, byte[] buf2, byte[] buf3, byte[] buf4, byte[] buf5, byte[] dec0, byte[] dec1, byte[] dec2, byte[] dec3, byte[] dec4, byte[] dec5, int w, int h, int color, int thread_count);

    [DllImport("astcdec_sse41.dll", EntryPoint = "astcdec_decode_thread")]
    public static extern int astcdec_decode_thread_sse41(byte[] buf, byte[] dec, int w, int h, int color, int thread_count);
    #endregion
    /// <summary>
    /// Decodes one 2048×1024 ASTC image into rawdata360 and passes that buffer to callback. Null or
    /// empty data, or a null callback, is logged as an error and the callback is not called.
    /// </summary>
    public void ImageDecodeScreen_RGBA_astc(byte[] data, Action<byte[]> callback)
    {
        try
        {
            if (data == null || data.Length == 0 || callback == null)
                throw new Exception("Null Reference!!");



            // Only the native decode is under the lock, so the callback below runs unlocked while
            // another call may already be decoding into the same buffer.
            lock (_lock)
            {
                if (IVCompatibilityManager.ASTC_DEC_SUPPORT == IVCompatibilityManager.SupportASTCDecode.SupportAVX2) //AVX2사용
                {
                    // The final argument 2 is the thread_count the native decoder is asked to use.
                    astcdec_decode_thread_avx2(data, rawdata360, IV_360IMAGE_WIDTH, IV_360IMAGE_RGBA32_HEIGHT, 4, 2);
                }
                else if (IVCompatibilityManager.ASTC_DEC_SUPPORT == IVCompatibilityManager.SupportASTCDecode.SupportSSE41) //SSE41 사용
                {
                    astcdec_decode_thread_sse41(data, rawdata360, IV_360IMAGE_WIDTH, IV_360IMAGE_RGBA32_HEIGHT, 4, 2);
                }
                else
                {
                    Debug.LogError("ASTC Decode not Support!!");
                }
            }

            if (rawdata360 != null)
            {
                callback(rawdata360);
            }
            else
            {
                throw new Exception("Decode Failed");
            }
        }
        catch (Exception ex)
        {
            // Exceptions from validation, marshalling or the callback all end here. The caller
            // gets no failure signal beyond the log.
            Debug.LogError("Crash trigger : " + ex.Message);
        }
    }

    /// <summary>
    /// Decodes faces data[0] to data[5] into rawdataCube and passes the whole array to callback.
    /// Only a null or empty outer array is rejected up front. An array with fewer than six entries
    /// throws IndexOutOfRangeException, which the catch below logs.
    /// </summary>
    public void ImageDecodeCUBE_RGBA_astc(byte[][] data, Action<byte[][]> callback)
    {
        try
        {
            if (data == null || data.Length == 0 || callback == null)
                throw new Exception("Null Reference!!");

            lock (_lock)
            {
                // Six face buffers of 2048 by 1536 by 4 = 12,582,912 bytes each are allocated on
                // first use only, under the lock so that no caller decodes into a missing face.
                if (rawdataCube[0] == null)
                {
                    for (int i = 0; i < 6; ++i)
                    {
                        rawdataCube[i] = new byte[12582912];

                    }
                }
                if (IVCompatibilityManager.ASTC_DEC_SUPPORT == IVCompatibilityManager.SupportASTCDecode.SupportAVX2) //AVX2사용
                {
                    // Cube faces are decoded with a thread_count of 1, while the panorama uses 2.
                    astcdec_decode_cube_avx2(data[0], data[1], data[2], data[3], data[4], data[5],
                                            rawdataCube[0], rawdataCube[1], rawdataCube[2], rawdataCube[3], rawdataCube[4], rawdataCube[5],
                                            IV_CUBEIMAGE_RGBA32_WIDTH, IV_CUBEIMAGE_RGBA32_HEIGHT, 4, 1);
                }
                else if (IVCompatibilityManager.ASTC_DEC_SUPPORT == IVCompatibilityManager.SupportASTCDecode.SupportSSE41) //SSE41 사용
                {
                    astcdec_decode_cube_sse41(data[0], data[1], data[2], data[3], data[4], data[5],
                                            rawdataCube[0], rawdataCube[1], rawdataCube[2], rawdataCube[3], rawdataCube[4], rawdataCube[5],
                                            IV_CUBEIMAGE_RGBA32_WIDTH, IV_CUBEIMAGE_RGBA32_HEIGHT, 4, 1);
                }
                else
                {
                    Debug.LogError("ASTC Decode not Support!!");
                }
            }

            if (rawdataCube != null )
            {
                callback(rawdataCube);
            }
            else
            {
                throw new Exception("Decode Failed");
            }
        }
        catch (Exception ex)
        {
            Debug.LogError("Crash trigger : " + ex.Message);
        }
    }
}
