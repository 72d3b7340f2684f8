using TMPro;
using UnityEngine;

/// <summary>
/// 텍스트 컴포넌트가 국가별로 텍스트 길이가 달라질 경우, 자식 요소인 이미지 같은 경우 공간을 제대로 차지하지 못함.
/// 
/// 이에 대한 성능 최적화를 고려해볼겸, Layout Group을 사용하지 않고 자체적으로 Resize 함.
/// </summary>
[RequireComponent(typeof(TMP_Text))]
public class IVDynamicTextSizer : MonoBehaviour
{
    [SerializeField]
    private float _padding = 10f;

    private TMP_Text _text;
    private RectTransform _rectTransform;

    private void Awake()
    {
        if (_text == null)
            _text = GetComponent<TMP_Text>();

        if (_rectTransform == null)
            _rectTransform = GetComponent<RectTransform>();

        // If the localization manager does not exist yet at Awake, no language-change listener is
        // added, and only OnEnable resizes.
        IVLocalizationManager.Instance?.OnLocalizationChanged.AddListener(Resize);
    }

    private void OnDestroy()
    {
        IVLocalizationManager.Instance?.OnLocalizationChanged.RemoveListener(Resize);
    }

    private void OnEnable()
    {
        Resize();
    }

    private void Resize()
    {
        float width = _text.preferredWidth;
        // Only the width changes; the height set in the layout stays as it is.
        _rectTransform.sizeDelta = new Vector2(width + _padding, _rectTransform.sizeDelta.y);
    }
}
