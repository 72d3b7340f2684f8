/*
 * Edits exposure with a slider. It previews the value on the post-processor as the slider moves
 * and writes it to IVGameSettingManager only on Save. Slider units are twenty times the stored
 * value and ten times the shown number, so slider 10 stores 0.5 and shows "1.0".
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class IVGraphicSettingExposure : MonoBehaviour
{
    [SerializeField] private IVPostProcessorController _postProcessor;
    [SerializeField] private Slider _slider;
    [SerializeField] private TMP_Text _text;

    private float _exposure;
    private GameObject _prevSelectedGameObject;

    private void Awake()
    {
        _slider.value = Revert(IVGameSettingManager.Exoposure);
    }

    private void Start()
    {
        OnValueChanged(_slider.value);

        gameObject.SetActive(false);
    }

    private void OnEnable()
    {
    	// Save restores the selection that was active when the panel opened.
    	_prevSelectedGameObject = UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject;
        IVUtil.SetSelectedGameObject(_slider.gameObject);
    }

    public void Save()
    {
        IVGameSettingManager.Exoposure = _exposure;

        IVUtil.SetSelectedGameObject(_prevSelectedGameObject);
    }

    public void OnValueChanged(float value)
    {
        _exposure = Convert(value);
        _postProcessor.UpdateExposure(_exposure, false);
        _text.text = ConvertForUI(value).ToString("N1");
    }

    public float ConvertForUI(float value)
    {
        return value / 10f;
    }

    public float Convert(float value)
    {
        return value / 20f;
    }

    public float Revert(float value)
    {
        return value * 20f;
    }
}
