/*
 * Runs a callback after a delay in seconds or after a number of frames, using coroutines started
 * on this singleton so that callers need not be MonoBehaviours.
 */
using System.Collections;
using UnityEngine;

public class IVHelper : SingletonMonoBehaviour<IVHelper>
{
    public IEnumerator WaitTimeActCor(float time, System.Action onWaitCallback)
    {
        yield return new WaitForSeconds(time);
        onWaitCallback?.Invoke();
    }

    public IEnumerator WaitFrameActCor(int frameCount, System.Action onWaitCallback)
    {
        // A frameCount of zero or less yields nothing, so the callback runs at once inside
        // StartCoroutine.
        for (int i = 0; i < frameCount; ++i)
        {
            yield return null;
        }

        onWaitCallback?.Invoke();
    }

    public void WaitTimeAct(float time, System.Action onWaitCallback)
    {
        StartCoroutine(WaitTimeActCor(time, onWaitCallback));
    }

    public void WaitFrameAct(int frameCount, System.Action onWaitCallback)
    {
        StartCoroutine(WaitFrameActCor(frameCount, onWaitCallback));
    }
}
