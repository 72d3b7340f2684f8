/*
 * Lets the user choose High or Medium graphic quality with two toggles and commits the choice on
 * Save. Awake shows the stored setting and activates _tree only for High. Start then hides the
 * panel.
 */
using UnityEngine;
using UnityEngine.UI;

public class IVGraphicSettingQuality : MonoBehaviour
{
    [SerializeField] private ToggleGroup _options;
    [SerializeField] private Toggle _highToggle;
    [SerializeField] private Toggle _mediumToggle;
    [SerializeField] private GameObject _tree;

    private GraphicQuailtyOption _graphicQuality;

    private GameObject _prevSelectedGameObject;

    private void Awake()
    {
        _graphicQuality = IVGameSettingManager.GraphicQuality;
        _highToggle.isOn = _graphicQuality == GraphicQuailtyOption.High;
        _mediumToggle.isOn = _graphicQuality == GraphicQuailtyOption.Medium;
        _tree.SetActive(_graphicQuality == GraphicQuailtyOption.High);
    }

    private void Start()
    {
        gameObject.SetActive(false);
    }

    private void OnEnable()
    {
    	_prevSelectedGameObject = UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject;
        // Focus goes to the toggle of the current choice; any value other than High selects the
        // Medium toggle.
        if (_graphicQuality == GraphicQuailtyOption.High)
        {
            IVUtil.SetSelectedGameObject(_highToggle.gameObject);
        }
        else
        {
            IVUtil.SetSelectedGameObject(_mediumToggle.gameObject);
        }
    }

    public void Save()
    {
        IVGameSettingManager.GraphicQuality = _graphicQuality;

        IVUtil.SetSelectedGameObject(_prevSelectedGameObject);
    }

    public void OnValueChanged(bool isHigh)
    {
        // The choice is held here only until Save writes it.
        _graphicQuality = isHigh ? GraphicQuailtyOption.High : GraphicQuailtyOption.Medium;
    }
}
