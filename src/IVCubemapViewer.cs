/*
 * Loads one cubemap image stored as two ASTC files whose names end in 0 and 1 and shows it on six
 * renderers. LoadImage builds both paths from the given name, joins the two files' bytes and
 * starts SetCubemap. SetCubemap has IVCubemapTexture split and decompress the data, then SetImage
 * waits for decompression, decodes, loads and binds the faces. _manager.Loaded is false during the
 * load, and Init must run before LoadImage.
 */
using Cysharp.Threading.Tasks;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class IVCubemapViewer : MonoBehaviour
{
    [SerializeField] private Renderer[] _cubeRenderers = new Renderer[6];



    private IVCubemapTexture _texture;
    private readonly int _colorWidth = 2048;
    private readonly int _colorHeight = 1536;
    private readonly int _depthWidth = 512;
    private readonly int _depthHeight = 512;


    private IVImage25DManager _manager;



    private bool AstcFormatSupport => _manager.AstcFormatSupport;
    private bool DepthFormatSupport => _manager.DepthFormatSupport;


    public void Init(IVImage25DManager manager)
    {
        _manager = manager;
        _texture = new IVCubemapTexture(_colorWidth, _colorHeight, _depthWidth, _depthHeight, AstcFormatSupport, DepthFormatSupport, (int)manager.ASTC_DEC_SUPPORT);
    }

    public void LoadImage(string filePath)
    {
        //올바른 경로인지 확인
        string directory = IVImage25DManager.GetValidDirectory(filePath);
        string fileName = Path.GetFileNameWithoutExtension(filePath);
        // Drops the last character so either file of the pair can be passed, e.g. scene_0 or
        // scene_1 both give scene_0.astc and scene_1.astc.
        fileName = fileName.Substring(0, fileName.Length - 1);

        string newPath = directory + "/" + fileName + "0.astc";
        string newPath2 = directory + "/" + fileName + "1.astc";

        if (!File.Exists(newPath) || !File.Exists(newPath2))
        {
            Debug.LogError($"Invalid Path\n{newPath}\n{newPath2}");
            return;
        }

        var dataLeft = File.ReadAllBytes(newPath);
        var dataRight = File.ReadAllBytes(newPath2);
        // The 0 file's bytes come first, then the 1 file's, in one array handed to SeparateImage.
        var data = new byte[dataLeft.Length + dataRight.Length];
        Array.Copy(dataLeft, 0, data, 0, dataLeft.Length);
        Array.Copy(dataRight, 0, data, dataLeft.Length, dataRight.Length);

        StartCoroutine(SetCubemap(data));
    }

    /// <summary>
    /// Pairs color and depth faces by index, one entry per face.
    /// </summary>
    public List<(Texture2D, Texture2D)> GetTextures()
    {
        var list = new List<(Texture2D, Texture2D)>();
        for(int i = 0; i < _texture.ColorTexture.Length; i++)
        {
            list.Add((_texture.ColorTexture[i], _texture.DepthTexture[i]));
        }

        return list;
    }


    private IEnumerator SetCubemap(byte[] data)
    {
        _manager.Loaded = false;

        //언패킹
        try
        {
            _texture.SeparateImage(data);
        }
        catch (Exception ex)
        {
            // A failure logs and ends the coroutine with Loaded left false.
            Debug.LogException(ex);
            yield break;
        }

        //디코딩X SAW로 디코딩
        try
        {
            // Decompress is started without awaiting, so this catch only sees exceptions thrown
            // before it first yields; SetImage polls the state instead.
            _texture.Decompress(AstcFormatSupport).Forget();
        }
        catch (Exception ex)
        {
            Debug.LogException(ex);
            yield break;
        }

        yield return SetImage(_texture, _cubeRenderers).ToCoroutine();


        _manager.Loaded = true;
    }


    private async UniTask SetImage(IVCubemapTexture texture, Renderer[] renderers)
    {
        // Uses >= so a texture already past the Decompressed state does not block.
        await UniTask.WaitUntil(() => texture.State >= IVCubemapTexture.ImageState.Decompressed);
        //기타 디코딩
        try
        {
            await texture.Decode(AstcFormatSupport, DepthFormatSupport);
        }
        catch (Exception ex)
        {
            Debug.LogException(ex);
        }

        //Mipmap
        try
        {
            texture.Load(AstcFormatSupport, DepthFormatSupport);
        }
        catch (Exception ex)
        {
            Debug.LogException(ex);
        }

        //SetTexture(좌,우,상,하,앞,뒤)
        texture.SetTexture(renderers);
    }
}
