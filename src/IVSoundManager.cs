/*
 * Plays background music, effects and ball-flight audio through three AudioSources, looking clips
 * up by name in a dictionary filled from Resources at awake. Most public helpers check the effect
 * on/off setting and then delegate to PlayOneShot, which checks the mute flag toggled by the IR
 * Mute button. The IR listener is added only after the first MAIN_SCENE event. Volume arguments
 * are set on the shared effect source, so one-shots and nature sounds change each other's volume.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

public class IVSoundManager : SingletonMonoBehaviour<IVSoundManager>
{
	[SerializeField]
	private AudioSource _bgmSource;

	[SerializeField]
	private AudioSource _effectSource;

	[SerializeField]
	private AudioSource _ballFlightSource;

	private Dictionary<string, AudioClip> _audipClips = new Dictionary<string, AudioClip>();

	private bool _isMute;

	protected override void OnAwake()
	{
		foreach (AudioClip clip in Resources.LoadAll<AudioClip>("Sound/"))
		{
			// Keys are asset names. Two clips with the same name make Add throw during awake.
			_audipClips.Add(clip.name, clip);
		}
		
		IVSceneController.AddListener(OnMainScene);
	}

	private void OnMainScene(IVSceneEnum scene)
	{
		if (scene == IVSceneEnum.MAIN_SCENE)
		{
			IVSceneController.RemoveListener(OnMainScene);

			IVIRInputManager.AddListener(OnIRMessage);
		}
	}

	protected void OnDestroy()
	{
		IVIRInputManager.RemoveListener(OnIRMessage);
	}

	private void OnSoundBGMChanged(object setting)
	{
		// Only Off acts. Switching back to On does not restart the music, and a setting of any
		// other type makes the cast throw.
		if ((OnOffOption)setting == OnOffOption.Off)
		{
			StopBGM();
		}
	}
	void OnIRMessage(IVIRInputManager.IREvent irEvent,  IVIRInputManager.IRAction irAction)
	{
		if (irEvent == IVIRInputManager.IREvent.Mute && irAction == IVIRInputManager.IRAction.Pressed)
		{
			// Muting the sources also silences sounds already playing. The play methods check
			// _isMute separately, so nothing new starts while muted.
			_isMute = !_isMute;
			_bgmSource.mute = _isMute;
			_effectSource.mute = _isMute;
			_ballFlightSource.mute = _isMute;
		}
	}

	public static void PlayBGM(string clipName, float volume = 1f)
	{
		if (Quitting || Instance == null) return;

		if (Instance._isMute || string.IsNullOrEmpty(clipName))
		{
			return;
		}

		// A track that is already playing is kept, so a new name is ignored until StopBGM runs.
		// The effect setting is not consulted here, and unknown names are ignored.
		if (Instance._bgmSource.isPlaying)
		{
			return;
		}

		if (Instance._audipClips.TryGetValue(clipName, out AudioClip clip))
		{
			Instance._bgmSource.clip = clip;
			Instance._bgmSource.volume = volume;
			Instance._bgmSource.Play();
		}
	}

	public static void StopBGM()
	{
		if (Quitting || Instance == null) return;
		
		if (Instance != null)
		{
			if (Instance._bgmSource.isPlaying)
			{
				Instance._bgmSource.Stop();
			}
				
		}
	}
	
	public static void PlayNatureSound(string clipName, float volume = 1f)
	{
		if (Quitting || Instance == null) return;

		if (IVGameSettingManager.SoundEffect == OnOffOption.Off || Instance._isMute)
		{
			return;
		}

		if (string.IsNullOrEmpty(clipName))
		{
			return;
		}
		
		// The stop happens before the lookup, so an unknown name still ends the current effect.
		if (Instance._effectSource.isPlaying)
		{
			Instance._effectSource.Stop();
		}
		if (Instance._audipClips.TryGetValue(clipName, out AudioClip clip))
		{
			Instance._effectSource.clip = clip;
			Instance._effectSource.volume = volume;
			Instance._effectSource.Play();
		}
	}

    public static void StopEffect()
    {
        if (Quitting || Instance == null) return;
        
        if (Instance._effectSource.isPlaying)
        {
            Instance._effectSource.Stop();
        }
    }

    public static void PlayOneShot(string clipName, float volume = 1f)
	{
		if (Quitting || Instance == null) return;

		if (Instance._isMute)
		{
			return;
		}

		if (Instance._audipClips.TryGetValue(clipName, out AudioClip clip))
		{
			// Volume is set on the source itself, which also changes any clip PlayNatureSound is
			// playing there. Checking the effect setting is left to the callers.
			Instance._effectSource.volume = volume;
			Instance._effectSource.PlayOneShot(clip);
		}
	}
	
	public static void PlayMenuClick()
	{
		if (Quitting || Instance == null)
			return;

		if (IVGameSettingManager.SoundEffect == OnOffOption.Off)
			return;

		PlayOneShot("effect_click_menu",0.375f);
	}
	
	public static void PlayMoveCursor()
	{
		if (Quitting || Instance == null)
			return;

		if (IVGameSettingManager.SoundEffect == OnOffOption.Off)
			return;
		
		PlayOneShot("effect_move_cursor",0.375f);
	}
	
	public static void PlayCollisionSound(int hitMask, GameObject ball, Camera camera)
	{
		if (IVGameSettingManager.SoundEffect == OnOffOption.On)
		{
			float distance = Vector3.Distance(ball.transform.position, camera.transform.position);
			// Lerp with t fixed at 0.75 gives 0.25 × (speed / distance) + 0.05625. For example,
			// speed 20 at distance 10 gives 0.55625, which the call below triples to about 1.67.
			float volume = Mathf.Lerp(ball.GetComponent<Rigidbody>().velocity.magnitude / distance, 0.075f, 0.75f);
			string playClip = string.Empty;

			// Masks with no case, such as 5 or 14, keep playClip as string.Empty.
			switch (hitMask)
			{
				case 1:
				case 2: // green 
					playClip = "effect_collision_green";  
					break;
				case 3:
				case 4: // rough
					playClip = "effect_collision_rough";
					break;
				case 6: // 벙커
					playClip = "effect_collision_bunker";
					break;
				case 8: // water
					volume = 0.075f;
					playClip = "effect_collision_water";
					break;
				case 9: // tree
					playClip = "effect_collision_tree";
					break;
				case 10: // 나뭇잎
					playClip = "effect_collision_leaf";
					break;
				case 7: // path 54, Valcano 3 
				case 11: // path4
				case 12: // path 54 valcano 3
				case 13: // 6번홀의 옆면
					playClip = "effect_collision_rock_road";
					break;
			}
			
			PlayOneShot(playClip, volume * 3f);
		}
	}

	public static void  PlayScoreSound(string score)
	{
		if (IVGameSettingManager.SoundEffect == OnOffOption.On)
		{
			string clip = string.Empty;
			float volume = 0.75f;

			switch (score)
			{
				case "PAR":
					clip = "effect_score_par";
					volume = 0.225f;
					break;
				case "BIRDIE":
					clip = "effect_score_birdie";
					volume = 0.225f;
					break;
				case "EAGLE":
					clip = "effect_score_eagle";
					volume = 0.225f;
					break;
				case "ALBATROSS":
					clip = "effect_score_albatross";
					volume = 0.15f;
					break;
				case "HOLE IN ONE":
					clip = "effect_score_holeinone";
					volume = 0.75f;
					break;
				case "BOGEY":
					clip = "effect_score_bogey";
					volume = 0.75f;
					break;
				case "DOUBLE BOGEY":
					clip = "effect_score_double_bogey";
					volume = 0.75f;
					break;
				case "TRIPLE BOGEY":
					clip = "effect_score_triple_bogey";
					volume = 0.75f;
					break;
				case "QUADRUPLE BOGEY":
					clip = "effect_score_quardruple_bogey";
					volume = 0.75f;
					break;
				case "DOUBLE PAR":
					clip = "effect_score_doublepar";
					volume = 0.75f;
					break;
			}
			
			// Plays one second later. The score string must match these upper-case names exactly,
			// and mute is checked only when the delayed call runs.
			SingletonMonoBehaviour<IVHelper>.Instance.WaitTimeAct(1f, () =>
			{
				PlayOneShot(clip, volume);
			});
		}
	}
	
	public static void PlayGameModeChangeDir()
	{
		if (Quitting || Instance == null)
			return;

		if (IVGameSettingManager.SoundEffect == OnOffOption.Off)
			return;

		PlayOneShot("effect_change_dir",0.375f);
	}
	
	public static void PlayDatamodeResult()
	{
		if (Quitting || Instance == null)
			return;

		if (IVGameSettingManager.SoundEffect == OnOffOption.Off)
			return;

		PlayOneShot("datamode_result",1f);
	}

	public static void PlayShotReady()
	{
		if (Quitting || Instance == null) return;
		
		// Uses the ready-sound setting instead of the effect setting, so it plays even when
		// effects are off.
		if (IVGameSettingManager.SoundReady == SoundReadyOption.None)
		{
			return;
		}
		
		if ((IVGameSettingManager.SoundReady == SoundReadyOption.Voice))
		{
			PlayOneShot("effect_ready_voice", 1f);
		}
		else if (IVGameSettingManager.SoundReady == SoundReadyOption.Bell)
		{
			PlayOneShot("effect_ready_bell", 1f);
		}
	}

	public static void PlayStickBallReady()
	{
		if (Quitting || Instance == null)
			return;

		if (IVGameSettingManager.SoundEffect == OnOffOption.Off)
			return;
		
		// Needs both the effect setting on and a ready option other than None.
		if (IVGameSettingManager.SoundReady == SoundReadyOption.None)
			return;

		PlayOneShot("effect_ready_ball_ready", 1f);
		
	}


	public static void PlayFanfareVictory()
	{
		if (Quitting || Instance == null)
			return;

		if (IVGameSettingManager.SoundEffect == OnOffOption.Off)
			return;

		PlayOneShot("speech_fanfare_victory", 1f);
		
	}

	public static void PlayHoleIn()
	{
		if (Quitting || Instance == null)
			return;

		if (IVGameSettingManager.SoundEffect == OnOffOption.Off)
			return;

		PlayOneShot("effect_hole_in", 0.075f);
		
	}

	public static void PlayPerfect()
	{
		if (Quitting || Instance == null)
			return;

		if (IVGameSettingManager.SoundEffect == OnOffOption.Off)
			return;
		
		PlayOneShot("effect_perfect", 0.525f);
	}
	
	public static void PlayGood()
	{
		if (Quitting || Instance == null)
			return;

		if (IVGameSettingManager.SoundEffect == OnOffOption.Off)
			return;
		
		PlayOneShot("effect_good", 0.525f);
	}

	/// <summary>
	/// This is an iterator, so it does nothing until it is started as a coroutine. Settings are
	/// checked once at the start, before the one-second wait that masks 15 and 16 add.
	/// </summary>
	public static IEnumerator FieldSoundPlay(int maskType)
	{
		if (Quitting || Instance == null)
			yield break;

		if (IVGameSettingManager.SoundEffect == OnOffOption.Off)
			yield break;
		
		if (maskType == 15 || maskType == 16)
			yield return IVYieldInstructionCache.WaitForSeconds(1f);
		
		string clip = string.Empty;

		switch (maskType)
		{
			case 1:
				clip = "effect_fairway_speech";
				break;
			case 6:
				clip = "effect_bunker_speech";
				break;
			case 3:
			case 4:
				clip = "effect_rough_speech";
				break;
			case 15:
				clip = "effect_ob_speech";
				break;
			case 16:
				clip = "effect_hazard_speech";
				break;
		}
			
		// Mask values with no case keep clip as string.Empty.
		PlayOneShot(clip, 0.75f);
		
	}

	public static void PlayBallFlight(float volume = 1f)
	{
		if (Quitting || Instance == null) return;

		if (IVGameSettingManager.SoundEffect == OnOffOption.Off || Instance._isMute)
		{
			return;
		}

		// A dedicated source keeps the flight sound separate from effect volume changes. A call
		// while it is playing neither restarts it nor changes its volume.
		if (!Instance._ballFlightSource.isPlaying)
		{
			if (Instance._audipClips.TryGetValue("speech_ball_flight", out AudioClip clip))
			{
				Instance._ballFlightSource.clip = clip;
				Instance._ballFlightSource.volume = volume;
				Instance._ballFlightSource.Play();
			}
		}
	}

	public static void StopBallFlight()
	{
		if (Quitting || Instance == null) return;

		if (Instance._ballFlightSource.isPlaying)
		{
			Instance._ballFlightSource.Stop();
		}
	}
}
