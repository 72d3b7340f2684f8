/*
 * Shows an IR interference warning through a CanvasGroup, hidden from Start. The coroutine blinks
 * it four times, 0.3 s on and 0.3 s off (2.4 s in all), then leaves it shown. Hiding only sets
 * alpha to 0, so the object stays active.
 */
using UnityEngine;
using System.Collections;

public class IVIRInterferenceUI : MonoBehaviour
{
    #region Field
    private CanvasGroup _canvasGroup;
    #endregion
    #region Unity Event

    private void Awake()
    {
        _canvasGroup = GetComponent<CanvasGroup>();
    }

    private void Start()
    {
        Hide();
    }
    #endregion

    #region Custom Method

    private IEnumerator OnIRMessageCoroutine()
    {
        for (var i = 0; i < 4; i++)
        {
            Show();
            yield return IVYieldInstructionCache.WaitForSeconds(0.3f);
            Hide();
            yield return IVYieldInstructionCache.WaitForSeconds(0.3f);
        }

        Show();
    }

    private void Show()
    {
        _canvasGroup.alpha = 1;
    }

    private void Hide()
    {
        _canvasGroup.alpha = 0;
    }

    #endregion
}
