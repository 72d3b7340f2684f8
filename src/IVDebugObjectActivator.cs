/*
 * Builds a list of scene objects that can be switched on and off from a debug panel, choosing
 * which ones by the current scene. On Start and again on every SetHole event, the name-to-object
 * map and the ordered key list are cleared and filled again. The panel's buttons then step through
 * the keys and flip the selected object's active state, and both labels follow the change. If a
 * rebuild finds nothing, this component's own GameObject is hidden; it is shown again after a
 * later rebuild that finds objects.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class IVDebugObjectActivator : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI _objectText;
    [SerializeField] private TextMeshProUGUI _onOffText;

    [Space]
    [SerializeField] private string[] _drFindObjects;
    [SerializeField] private string[] _dr3dFindObjects;
    [SerializeField] private string[] _npFindObjects;
    [SerializeField] private string[] _np3dFindObjects;
    [SerializeField] private string[] _ptFindObjects;
    [SerializeField] private string[] _gameFindObjects;
    [SerializeField] private string[] _game3DFindObjects;

    /// <summary>
    /// Maps each display key to its object and is filled together with _objectKeyList, which sets
    /// the cycling order. A key that appears twice in a serialized array overwrites its map entry
    /// but is added to the list a second time.
    /// </summary>
    private Dictionary<string, GameObject> _activeObjects = new();
    private List<string> _objectKeyList = new();
    /// <summary>
    /// Position of the selected key in _objectKeyList; it is set back to 0 on every rebuild.
    /// </summary>
    private int _index;

    private void Awake()
    {
        IVGameEvent.AddListener(IVGameEventEnum.SetHole, OnSetHole);
    }

    private void Start()
    {
        FindObjects();
    }

    private void OnDestroy()
    {
        IVGameEvent.RemoveListener(IVGameEventEnum.SetHole, OnSetHole);
    }

    /// <summary>
    /// A new hole can replace scene objects, so both collections are cleared and rebuilt rather
    /// than added to.
    /// </summary>
    private void OnSetHole()
    {
        _activeObjects.Clear();
        _objectKeyList.Clear();
        FindObjects();
    }

    //=========================================

    public void SelectObject()
    {
        // Wraps to the first key after the last one, so with 3 keys the index runs 0, 1, 2, 0. The
        // list must not be empty, which holds while the panel is shown because FindObjects hides
        // it otherwise.
        _index = (_index + 1) % _objectKeyList.Count;
        SetObjectTexts();
    }

    public void SetActiveObject()
    {
        // Flips the object's own active flag, then updates the label to show the next action.
        GameObject go = _activeObjects[_objectKeyList[_index]];
        go.SetActive(!go.activeSelf);
        SetOnOffText(go.activeSelf);
    }

    //=========================================
    private void FindObjects()
    {
        // A scene with no case here adds nothing, so the list stays empty and the panel is hidden.
        switch (IVSceneController.CurrentScene)
        {
            case IVSceneEnum.DRIVINGRANGES_SCENE:
                FindObjects(_drFindObjects);
                break;
            case IVSceneEnum.DRIVINGRANGES3D_SCENE:
                FindObjects(_dr3dFindObjects);
                break;
            case IVSceneEnum.NEARPIN3D_SCENE:
                FindObjects(_np3dFindObjects);
                break;
            case IVSceneEnum.PUTTINGPRACTICE_SCENE:
                FindObjects(_ptFindObjects);
                break;
            case IVSceneEnum.GAME_SCENE:
                FindObjects(_gameFindObjects);
                break;
            case IVSceneEnum.GAME3D_SCENE:
                {
                    // These fixed entries from the background and course components are added
                    // before the names in _game3DFindObjects, so they come first in the cycle.
                    IVGame3DBackground background = FindFirstObjectByType<IVGame3DBackground>();
                    if (background != null)
                    {
                        SetObject("Sun", background.Sun.gameObject);
                        SetObject("LandLight", background.LandLight.gameObject);
                        SetObject("Terrain", background.Terrain.gameObject);
                        SetObject("Terrain Foliage", background.TerrainFoliage.gameObject);
                    }

                    IVGame3DCourse course = FindFirstObjectByType<IVGame3DCourse>();
                    if (course != null)
                    {
                        SetObject("Course", course.Course);
                        SetObject("Tree", course.VSP.gameObject);
                        if (course.Structures.Length > 0)
                        {
                            // Toggles the parent of the first structure, so everything under that
                            // parent switches together.
                            SetObject("House", course.Structures[0].transform.parent.gameObject);
                        }
                    }

                    FindObjects(_game3DFindObjects);
                    break;
                }
        }

        _index = 0;
        if (_objectKeyList.Count > 0)
        {
            gameObject.SetActive(true);
            SetObjectTexts();
        }
        else
        {
            gameObject.SetActive(false);
        }
    }
    private void FindObjects(string[] keys)
    {
        foreach (string key in keys)
        {
            // GameObject.Find returns only active objects, so a name whose object is inactive at
            // search time is skipped.
            GameObject go = GameObject.Find(key);
            if (go != null)
            {
                _activeObjects[key] = go;
                _objectKeyList.Add(key);
            }
        }
    }
    private void FindObjects(params (string key, Type type)[] keyTypes) 
    {
        foreach (var keyType in keyTypes)
        {
            // A result is registered only when the found object is itself a GameObject; objects of
            // any other type are skipped.
            var obj = FindFirstObjectByType(keyType.type);
            if (obj == null)
            {
                continue;
            }

            if (obj is GameObject go)
            {
                _activeObjects[keyType.key] = go;
                _objectKeyList.Add(keyType.key);
            }
        }
    }
    private void SetObject(string key, GameObject go) 
    {
        // Null objects are skipped so that every key in the list points to a usable object.
        if (go == null)
        {
            return;
        }

        _activeObjects[key] = go;
        _objectKeyList.Add(key);
    }

    private void SetObjectTexts()
    {
        _objectText.text = _objectKeyList[_index];
        // Looks the object up by the label text, which was just set to the selected key.
        SetOnOffText(_activeObjects[_objectText.text].activeSelf);
    }

    private void SetOnOffText(bool on)
    {
        // Shows the action the button will take: "Off" while the object is active, "On" while it
        // is inactive.
        if (on)
            _onOffText.text = "Off";
        else
            _onOffText.text = "On";
    }
}
