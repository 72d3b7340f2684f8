/*
 * Shows club delivery data for a single shot log. Set looks up the club's info and deserializes
 * the log's JSON club data, then calls DrawClubData. That method lets the base viewer draw first
 * and then fills four label/value pairs for path, face angle, attack angle and dynamic loft. Clear
 * resets them to "-".
 */
using JetBrains.Annotations;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.UI;

public class IVSessionClubDataViewer : IVClubDataGraphicViewer
{
    [Space]
    [SerializeField] private TMP_Text _pathText;
    [SerializeField] private TMP_Text _faceAngleText;
    [SerializeField] private TMP_Text _attackAgnleText;
    [SerializeField] private TMP_Text _dynamicLoftText;

    [Space]
    [SerializeField] private TMP_Text _pathValueText;
    [SerializeField] private TMP_Text _faceAngleValueText;
    [SerializeField] private TMP_Text _attackAgnleValueText;
    [SerializeField] private TMP_Text _dynamicLoftValueText;

    private IVSessionSO _sessionSO;
    private IVShotLog _log;

    public void Set(IVSessionSO sessionSO, IVShotLog log)
    {
        _sessionSO = sessionSO;
        _log = log;

        var club = IVClubInfoManager.Instance.AllClubInfoSO.FindClubInfo(log.ClubType);
        // ClubData is a JSON string; JsonConvert throws on malformed input.
        IVClubData clubData = JsonConvert.DeserializeObject<IVClubData>(_log.ClubData);
        DrawClubData(clubData, club, _log.HandedOption);
    }

    /// <summary>
    /// The base clear runs first, then this viewer's own texts are reset.
    /// </summary>
    public override void Clear()
    {
        base.Clear();

        _pathText.text = "-";
        _pathValueText.text = "-";
        _faceAngleText.text = "-";
        _faceAngleValueText.text = "-";
        _attackAgnleText.text = "-";
        _attackAgnleValueText.text = "-";
        _dynamicLoftText.text = "-";
        _dynamicLoftValueText.text = "-";
    }

    protected override void DrawClubData(IVClubData clubData, IVClubInfoSO clubInfo, HandedOption handed)
    {
        base.DrawClubData(clubData, clubInfo, handed);

        // The sign picks the label and the magnitude is shown, e.g. Path −2.34 gives the out-to-in
        // label and "2.3" with the angle symbol. Because the test is strictly > 0, a value of 0
        // gets OutToIn, FaceClosed and Descending.
        _pathText.text = clubData.Path > 0 ? IVLocalizationManager.Localize("DataMode.InToOut") : IVLocalizationManager.Localize("DataMode.OutToIn");
        _pathValueText.text = Mathf.Abs(clubData.Path).ToString("N1") + IVUtil.GetAngleSymbol();
        _faceAngleText.text = clubData.FaceAngle > 0 ? IVLocalizationManager.Localize("DataMode.FaceOpened") : IVLocalizationManager.Localize("DataMode.FaceClosed");
        _faceAngleValueText.text = Mathf.Abs(clubData.FaceAngle).ToString("N1") + IVUtil.GetAngleSymbol();
        _attackAgnleText.text = clubData.AttackAngle > 0 ? IVLocalizationManager.Localize("DataMode.Ascending") : IVLocalizationManager.Localize("DataMode.Descending");
        _attackAgnleValueText.text = Mathf.Abs(clubData.AttackAngle).ToString("N1") + IVUtil.GetAngleSymbol();
        // Dynamic loft has a fixed label, and only its absolute value is shown.
        _dynamicLoftText.text = IVLocalizationManager.Localize("DataMode.Dynamic_Loft");
        _dynamicLoftValueText.text = Mathf.Abs(clubData.DynamicLoft).ToString("N1") + IVUtil.GetAngleSymbol();
    }
}
