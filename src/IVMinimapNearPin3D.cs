/*
 * Draws a course minimap that switches between a wide view and a per-green zoomed view depending
 * on the current player's remaining distance, with ball and hole markers and a target line.
 * Scene-initialized, target-rotated and club-changed events pick the view. Beyond 80 the wide map
 * is used and rotations only redraw the target line. Otherwise the zoomed map for the current
 * green is rebuilt. Map bytes are decoded once through the base class's decode tasks and cached,
 * and each rebuild frames the segment, builds the sprite and repositions the markers. A shot hides
 * the minimap until the next scene initialization.
 */
using System.Collections;
using System.Collections.Generic;
using VeldaRix.Map.Extensions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Vectrosity;
using Debug = UnityEngine.Debug;

public class IVMinimapNearPin3D : IVMinimapBase
{
    [SerializeField]
    private RectTransform _holeRect;
    [SerializeField]
    private RectTransform _ballRect;
    [SerializeField]
    private GameObject _maskObj;


    [SerializeField,Space]
    private TextAsset _minimapWide;
    [SerializeField]
    private TextAsset[] _minimapZooms;
    [SerializeField]
    private TextAsset[] _minimapHeights;
    [SerializeField, Space]
    private IVMinimapTargetLine _targetLineDrawer;

    [SerializeField, Space]
    private TMP_Text _windSpeed;
    [SerializeField]
    private Image _windDirection;

    private Vector2 _uiBallPos;
    private Vector2 _uiHolePos;
    private byte[] _minimapWideData;
    private byte[][] _minimapZoomDatas;
    private byte[][] _minimapHeightDatas;
    private VectorLine _minimapLine;

    private List<Vector2> _minimapLinePoint = new List<Vector2>();
    void Awake()
    {
        IVGameEvent.AddListener(IVGameEventEnum.InitializedScene, OnInitializedScene);
        IVGameEvent.AddListener(IVGameEventEnum.TargetRotated, OnTargetRotated);
        // Club changes reuse the rotation handler, so they also redraw the target line or rebuild
        // the zoomed map.
        IVGameEvent.AddListener(IVGameEventEnum.ClubChanged, OnTargetRotated);
        IVGameEvent.AddListener(IVGameEventEnum.Shot, OnShot);
        // One cache slot per green, all null until first use; SetMinimapZoom fills a slot lazily,
        // so the zoom and height arrays must hold at least GreenNum + 1 entries.
        _minimapZoomDatas = new byte[_minimapZooms.Length][];
        _minimapHeightDatas = new byte[_minimapHeights.Length][];
    }
    void OnDestroy()
    {
        IVGameEvent.RemoveListener(IVGameEventEnum.InitializedScene, OnInitializedScene);
        IVGameEvent.RemoveListener(IVGameEventEnum.TargetRotated, OnTargetRotated);
        IVGameEvent.RemoveListener(IVGameEventEnum.ClubChanged, OnTargetRotated);
        IVGameEvent.RemoveListener(IVGameEventEnum.Shot, OnShot);
    }
    protected override void Start()
    {
        base.Start();
        // The wind readout starts at zero in the selected speed unit, and the direction arrow
        // starts at -90 degrees about z.
        _windSpeed.text = IVGameSettingManager.SpeedUnit == SpeedUnitOption.MeterPerSecond ? "0.0m/s" : "0.0mph";
        _windDirection.GetComponent<RectTransform>().localEulerAngles = new Vector3(0, 0, -90);
    }
    private void OnShot()
    {
        // Stays hidden until the next InitializedScene event reactivates it.
        gameObject.SetActive(false);
    }
    private void OnTargetRotated()
    {
        // Far from the hole only the target line moves; the wide sprite is left as it was.
        if (IVGameData.CurrentPlayer.remainDistance > 80)
        {
            _targetLineDrawer.UpdateTargetLine(IVGameData.CurrentPlayer, IVGameData.TargetDirection + IVGameData.RotateDirection);
            return;
        }
        // Started on the IVHelper singleton, so the coroutine belongs to that object rather than
        // to this component.
        SingletonMonoBehaviour<IVHelper>.Instance.StartCoroutine(SetMinimapZoom());
    }
    private void OnInitializedScene()
    {
        // Reactivated before the map coroutines start, undoing the hide from OnShot.
        gameObject.SetActive(true);

        if (IVGameData.CurrentPlayer.remainDistance > 80)
        {
            SingletonMonoBehaviour<IVHelper>.Instance.StartCoroutine(SetMinimap());
        }
        else
        {
            SingletonMonoBehaviour<IVHelper>.Instance.StartCoroutine(SetMinimapZoom());
        }
        // Drawn at once with current data; the started coroutine draws it again after decoding and
        // framing finish.
        _targetLineDrawer.UpdateTargetLine(IVGameData.CurrentPlayer, IVGameData.TargetDirection + IVGameData.RotateDirection);
    }

    IEnumerator SetMinimap()
    {
        // Decoded only on the first call; later calls reuse the cached bytes and skip the wait.
        if (_minimapWideData == null)
        {
            var tasks = MakeDecodeRawDataTasks(new byte[][]{
                _minimapWide.bytes
            });
            yield return new WaitUntil(() => IsTasksCompleted(tasks));
            _minimapWideData = _decodedDatas[0];
        }

        // Takes the wide asset's name as its input, so this step depends on that name rather than
        // on the decoded bytes.
        FindPhyValueFromFileName(_minimapWide.name);
        _ballPos = IVUtil.ConvertVectorXZ(IVGameData.BallStartPosition);
        _holecupPos = IVUtil.ConvertVectorXZ(IVGameData.HolecupPosition);
        
        // The wide view is framed on the segment from the ball to the actual hole cup.
        SetImageData(_ballPos, _holecupPos);
        MakeMinimapSprite(_minimapWideData);
        SetHolePos();
        SetBallPos();
        _targetLineDrawer.UpdateTargetLine(IVGameData.CurrentPlayer, IVGameData.TargetDirection + IVGameData.RotateDirection);
    }
    IEnumerator SetMinimapZoom()
    {
        // Selects the cache slot and the zoom and height assets, so it must be a valid index into
        // all four arrays.
        int greenNum = IVNearPin3DSceneManager.GreenNum;
        if (_minimapZoomDatas[greenNum] == null || _minimapHeightDatas[greenNum] == null)
        {
            var tasks = MakeDecodeRawDataTasks(new byte[][]{
                _minimapZooms[greenNum].bytes,
                _minimapHeights[greenNum].bytes
            });
            // This batch's results: a rotation or club change during the wait starts another batch.
            var decodedDatas = _decodedDatas;
            yield return new WaitUntil(() => IsTasksCompleted(tasks));
            _minimapZoomDatas[greenNum] = decodedDatas[0];
            _minimapHeightDatas[greenNum] = decodedDatas[1];
            // Runs only on the first decode of this green. The arrays are passed by ref, so the
            // cached zoom and height data keep the result for every later rebuild.
            DrawHeightmap(ref _minimapZoomDatas[greenNum], ref _minimapHeightDatas[greenNum]);
        }

        FindPhyValueFromFileName(_minimapZooms[greenNum].name);
        _ballPos = IVUtil.ConvertVectorXZ(IVGameData.BallStartPosition);
        _holecupPos = IVUtil.ConvertVectorXZ(IVGameData.HolecupPosition);
        // The zoomed framing uses a rotated hole position. SetHolePos below still places the hole
        // marker at the unrotated _holecupPos.
        Vector2 rotated = GetRotatedHolePos();
        
        SetImageData(_ballPos, rotated);
        MakeMinimapSprite(_minimapZoomDatas[greenNum]);
        SetHolePos();
        SetBallPos();
        _targetLineDrawer.UpdateTargetLine(IVGameData.CurrentPlayer, IVGameData.TargetDirection + IVGameData.RotateDirection);
    }

    protected override void SetImageData(Vector2 src, Vector2 dest)
    {
        // Each end is pushed out by 15% of the segment length, so the span becomes 1.3 times the
        // original. _angle is measured from +y: 0 for straight up and -90 for +x. Example: src
        // (0,0) and dest (0,100) give _spt (0,-15), _ept (0,115), _dist 130 and _center (0,50).
        _dir = (dest - src).normalized;
        _angle = Mathf.Atan2(-_dir.x, _dir.y) * Mathf.Rad2Deg;
        _dist = (dest - src).magnitude;
        _spt = src - _dir * _dist * .15f;
        _ept = dest + _dir * _dist * .15f;
        _dist = (_spt - _ept).magnitude;
        _center = (_spt + _ept) * .5f;

        // Short spans are widened to 40 around the same center. A 20-long segment first extends to
        // 26, then becomes center - 20·dir to center + 20·dir.
        if (_dist < 40)
        {
            _dist = 40;
            _spt = _center - _dir * _dist * .5f;
            _ept = _center + _dir * _dist * .5f;
        }
    }
    public override Vector2 map_phy2img(Vector2 phy)
    {
        // Shifts the base mapping left by 128 and flips y about 256: a base result of (200, 100)
        // becomes (72, 156).
        var value = base.map_phy2img(phy);
        value.x -= 128f;
        value.y = -value.y + 256f;
        return value;
    }

    private void SetHolePos()
    {
        _uiBallPos = map_phy2img(_holecupPos);
        _holeRect.anchoredPosition = _uiBallPos;
    }

    private void SetBallPos()
    {
        _uiBallPos = map_phy2img(_ballPos);
        _ballRect.anchoredPosition = _uiBallPos;
    }
}
