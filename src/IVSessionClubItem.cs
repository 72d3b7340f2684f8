/*
 * One club row inside a session item. Set fills the club name and "#count", joins the toggle group
 * and subscribes to the toggle. Turning the toggle on tells the log viewer to show this club and
 * starts the text glow, and turning it off removes the glow. UpdateInfo refreshes the text only.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class IVSessionClubItem : MonoBehaviour
{
    [SerializeField] private TMP_Text _clubNameText;
    [SerializeField] private TMP_Text _shotCountText;
    [SerializeField] private Toggle _toggle;

    [Space]
    [SerializeField] private IVFontGlowAnim _fontGlowAnim;

    private IVShotLogViewer _logViewr;

    public IVAllClubInfoSO AllClubInfo => IVClubInfoManager.Instance.AllClubInfoSO;

    public IVClubTypeEnum Club { get; private set; }

    /// <summary>
    /// Reapplies the current toggle state so the glow matches after re-enabling; if the toggle is
    /// on, it also calls SetClub again, which needs Set to have run.
    /// </summary>
    private void OnEnable()
    {
        OnToggled(_toggle.isOn);
    }

    public void Set(IVClubTypeEnum club, int shotCount, IVShotLogViewer logViewer, ToggleGroup itemToggleGroup)
    {
        _logViewr = logViewer;
        _toggle.group = itemToggleGroup;

        Club = club;
        var clubInfo = AllClubInfo.FindClubInfo(club);
        _clubNameText.text = clubInfo.fullName;
        _shotCountText.text = string.Format("#{0}", shotCount);

        // Each call to Set adds one more listener.
        _toggle.onValueChanged.AddListener(OnToggled);
    }

    private void OnToggled(bool isOn)
    {
        if (isOn)
        {
            _logViewr.SetClub(Club);
            _fontGlowAnim.OnSelect(null);
        }
        else
        {
            _fontGlowAnim.OnDeselect(null);
        }
    }

    public void UpdateInfo(IVClubTypeEnum club, int shotCount)
    {
        Club = club;
        var clubInfo = AllClubInfo.FindClubInfo(club);
        _clubNameText.text = clubInfo.fullName;
        _shotCountText.text = string.Format("#{0}", shotCount);
    }
}
