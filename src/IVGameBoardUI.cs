/*
 * Shows the current hole's course name, number, par and length. SetHole fills the fields, scene
 * initialization shows the board, and a shot or the game end hides it.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;

public class IVGameBoardUI : MonoBehaviour
{
    [SerializeField]
    private GameObject _parentUI;

    [SerializeField]
    private TMP_Text _title;

    [SerializeField]
    private TMP_Text _holeNum;

    [SerializeField]
    private TMP_Text _parNum;

    [SerializeField]
    private TMP_Text _totalDistance;

    private void Awake()
    {
        IVGameEvent.AddListener(IVGameEventEnum.SetHole, OndSetHole);
        IVGameEvent.AddListener(IVGameEventEnum.InitializedScene, Show);
        IVGameEvent.AddListener(IVGameEventEnum.Shot, Hide);
        IVGameEvent.AddListener(IVGameEventEnum.GameEnd, Hide);
    }

    private void OnDestroy()
    {
        IVGameEvent.RemoveListener(IVGameEventEnum.SetHole, OndSetHole);
        IVGameEvent.RemoveListener(IVGameEventEnum.InitializedScene, Show);
        IVGameEvent.RemoveListener(IVGameEventEnum.Shot, Hide);
        IVGameEvent.RemoveListener(IVGameEventEnum.GameEnd, Hide);
    }

    private void OndSetHole()
    {
        GolfCourseInfo course = IVGolfCourseManager.Instance.CurrentGCInfo;
        _title.text = course.GolfCourseName;
        // HoleNum is shifted by one and padded to two digits, so a HoleNum of 0 shows as "HOLE
        // 01".
        _holeNum.text = string.Format("HOLE {0:00}", IVGolfCourseManager.Instance.HoleNum + 1);
        _parNum.text = "PAR" + IVGolfCourseManager.Instance.CurrentHolePar;
        // The hole length is converted from meters to the current unit and shown with one decimal,
        // followed by that unit's label.
        _totalDistance.text = (IVUtil.MeterToCurrentUnit(IVGolfCourseManager.Instance.CurrentHoleDistance, false)).ToString("N1") + IVUtil.CurrentDistanceUnit(false);
    }

    private void Hide()
    {
        _parentUI.gameObject.SetActive(false);
    }

    private void Show()
    {
        _parentUI.gameObject.SetActive(true);
    }
}
