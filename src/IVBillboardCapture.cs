using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Start sets up the camera reference, the screen size and the empty lists.
/// </summary>
public class IVBillboardCapture : MonoBehaviour
{
    //const
    private const string MAIN_PATH = "Assets/3DCourse/Resource/Billboards";

    private int _billboardResolution;
    private int _numOfAngles;
    private int _spriteCol;
    private int _spriteRow;

    /// <summary>
    /// Takes the screen size in Start, not when it is used.
    /// </summary>
    private Vector2Int _resolution;

    private List<string> _texturePaths;
    private List<float> _objectDistances;

    private string TexturePath
    {
        get
        {
            return MAIN_PATH + "/Billboard_Texture";
        }
    }
    private string ObjectPath
    {
        get
        {
            return MAIN_PATH + "/Billboard_Object";
        }
    }

    private Camera _cam;

    private void Start()
    {
        _cam = GetComponent<Camera>();
        _resolution = new Vector2Int(Screen.width, Screen.height);

        _texturePaths = new List<string>();
        _objectDistances = new List<float>();
    }
}
