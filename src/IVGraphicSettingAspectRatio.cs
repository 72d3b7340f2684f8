/*
 * Lets the user pick one of eight aspect-ratio steps with a slider and previews the choice by
 * sizing two side images on the canvas. The step labels are built once into the shared
 * IVGlobalConstants.aspectRatioTexts list. The slider runs in reverse: maxValue minus the slider
 * position is the stored step. Save writes that step to IVGameSettingManager.AspectRatio.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class IVGraphicSettingAspectRatio : MonoBehaviour
{
    [SerializeField] private Camera _renderCamera;
    [SerializeField] private RectTransform _canvasRT;
    [SerializeField] private RectTransform _leftImageRT;
    [SerializeField] private RectTransform _rightImageRT;

    [Space(10f)]
    [SerializeField] private Slider _aspectRatioSlider;
    [SerializeField] private TMP_Text _aspectRatioText;

    private readonly int _stepCount = 8;
    private int _aspectRatio;

    private GameObject _prevSelectedGameObject;

    private void Awake()
    {
        if (IVGlobalConstants.aspectRatioTexts == null)
        {
            List<float> aspectRatios = new List<float>();
            IVGlobalConstants.aspectRatioTexts = new List<string>();

            // On a 1920x1080 screen the first label is 1.78, and step 4 is Lerp(1.78, 1, 0.5) =
            // 1.39, so the labels run "1.78 : 1", then "1.69 : 1", and so on.
            float maxAspectRatio = 1.7777778f; // 16 : 9
            float value = (float)Screen.width / Screen.height;
            if (value > maxAspectRatio)
            {
                value = maxAspectRatio;
            }

            aspectRatios.Add(value);

            for (int k = 1; k < _stepCount; ++k)
            {
                aspectRatios.Add(Mathf.Lerp(value, 1f, k / (float)_stepCount));
            }

            for (int i = 0; i < _stepCount; ++i)
            {
                IVGlobalConstants.aspectRatioTexts.Add($"{aspectRatios[i]:N2} : 1");
            }
        
            // The last label is set to "1 : 1" whatever its interpolated value was.
            IVGlobalConstants.aspectRatioTexts[7] = "1 : 1";

        }

        _aspectRatio = IVGameSettingManager.AspectRatio;

        if (_aspectRatioSlider != null)
        {
            _aspectRatioSlider.maxValue = _stepCount - 1;
            _aspectRatioSlider.value = _aspectRatioSlider.maxValue - _aspectRatio;
        }
    }

    private void Start()
    {
        OnValueChanged(_aspectRatioSlider.value);

        // The panel has to start active so that Awake and Start run; Start applies the preview and
        // then hides the panel.
        gameObject.SetActive(false);
    }

    private void OnEnable()
    {
        _prevSelectedGameObject = UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject;
        IVUtil.SetSelectedGameObject(_aspectRatioSlider.gameObject);
    }

    public void Save()
    {
        _aspectRatio = (int)(_aspectRatioSlider.maxValue - _aspectRatioSlider.value);

        IVGameSettingManager.AspectRatio = _aspectRatio;

        IVUtil.SetSelectedGameObject(_prevSelectedGameObject);
    }

    public void OnValueChanged(float value)
    {
        value = _aspectRatioSlider.maxValue - value;

        _aspectRatioText.text = IVGlobalConstants.aspectRatioTexts[(int)value];

        float maxHeightRatio = (float)Screen.height / Screen.width;
        float minHeight = 0.5625f; // 16 : 9
        if (maxHeightRatio <= minHeight)
        {
            maxHeightRatio = minHeight;
        }

        // On a 1920x1080 screen, step 0 gives heightRatio 1 and no margin. Step 7 gives Lerp(1,
        // 0.5625, 0.875) ≈ 0.617, which makes each side image about 19% of the canvas width.
        float heightRatio = Mathf.Lerp(1f, maxHeightRatio, (int)value / (float)_stepCount);
        float screenRatio = (float)Screen.width / Screen.height / (16f / 9f);
        // On screens wider than 16:9 the height is scaled down in proportion to the extra width;
        // on narrower screens it is capped at 1.
        float referenceHeight = 1f / screenRatio;

        if (referenceHeight > 1f)
        {
            referenceHeight = 1f;
        }

        heightRatio *= referenceHeight;

        float width = _canvasRT.rect.width;
        float height = width * heightRatio;

        float margin = (width - height) * 0.5f;
        _leftImageRT.sizeDelta = new Vector2(margin, 0f);
        _rightImageRT.sizeDelta = new Vector2(margin, 0f);
    }
}
