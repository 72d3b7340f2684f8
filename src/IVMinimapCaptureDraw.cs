/*
 * Holds inspector references to a mask object and line texture.
 */
#define IV_DEBUG_ON

using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;

public class IVMinimapCaptureDraw : MonoBehaviour
{
    public GameObject maskObject;
    public Texture2D lineTexture;
}
