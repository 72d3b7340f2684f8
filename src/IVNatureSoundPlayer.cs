/*
 * Plays occasional bird sounds while the scene waits for a shot. After scene initialization,
 * outside data mode, a loop checks once a second and plays a random clip at a random low volume
 * with probability _percent/100. A shot, a data-mode switch or destruction stops the loop, and
 * only the next scene initialization starts it again.
 */
using System.Collections;
using UnityEngine;

public class IVNatureSoundPlayer : MonoBehaviour
{
    [SerializeField]
    private float _percent = 10f;

    [SerializeField]
    private string[] _sounds = new string[]
    {
        "speech_bird1_1",
        "speech_bird1_2",
        "speech_bird1_3",
    };

    private bool _isPlaying;

    private Coroutine _coroutine;

    private void Awake()
    {
        IVGameEvent.AddListener(IVGameEventEnum.Shot, StopPlaying);
        IVGameEvent.AddListener(IVGameEventEnum.InitializedScene, PlayRandomNatureSound);
        IVGameEvent.AddListener(IVGameEventEnum.SwitchDataMode, OnDataMode);
    }

    private void OnDataMode()
    {
        StopPlaying();
    }

    private void OnDestroy()
    {
        StopPlaying();
        IVSoundManager.StopEffect();
        IVGameEvent.RemoveListener(IVGameEventEnum.Shot, StopPlaying);
        IVGameEvent.RemoveListener(IVGameEventEnum.InitializedScene, PlayRandomNatureSound);
        IVGameEvent.RemoveListener(IVGameEventEnum.SwitchDataMode, OnDataMode);
    }

    private void PlayRandomNatureSound()
    {
        if(IVGameData.IsDataMode)
        {
            return;
        }

        // The flag keeps a second initialization from starting a duplicate loop, and it keeps
        // StopPlaying from stopping a null coroutine.
        if (!_isPlaying)
        {
            _isPlaying = true;
            _coroutine = StartCoroutine(PlayRandomNatureSoundCoroutine());
        }
    }

    private IEnumerator PlayRandomNatureSoundCoroutine()
    {
        while (true)
        {
            float random = Random.value;
            float volume = Random.Range(0.03f, 0.0525f);
            if (_percent / 100f >= random)
            {
                // Integer Random.Range excludes its upper bound, so every index it returns is
                // valid, but _sounds must not be empty.
                int randomIndex = Random.Range(0, _sounds.Length);
                IVSoundManager.PlayNatureSound(_sounds[randomIndex], volume);
            }
            yield return IVYieldInstructionCache.WaitForSeconds(1f);
        }
    }

    private void StopPlaying()
    {
        if(_isPlaying)
        {
            _isPlaying = false;
            StopCoroutine(_coroutine);
        }
    }
}
