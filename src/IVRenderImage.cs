/*
 * Narrows this RectTransform to match the shot camera's viewport width. With a 1920-wide canvas
 * and a camera rect width of 0.75, height is 1440, margin is 240 and sizeDelta.x becomes -480.
 */
using UnityEngine;

public class IVRenderImage : MonoBehaviour
{
    [SerializeField] private Camera _shotCam;
    [SerializeField] private RectTransform _canvasRT;

    private RectTransform _rectTransform;

    private void Awake()
    {
        _rectTransform = GetComponent<RectTransform>();
    }

    private void Start()
    {
	    UpdateRatio();
    }

    public void UpdateRatio()
    {
        float width = _canvasRT.rect.width;
        float height = width * _shotCam.rect.width;

        float margin = (width - height) * .5f;
        _rectTransform.sizeDelta = new Vector2(-margin * 2f, 0f);
    }
}
