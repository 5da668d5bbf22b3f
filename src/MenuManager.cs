/*
 * Runs the whole game flow of a level-based motorcycle game from one scene-wide instance: menu and
 * screen switching, level loading with a countdown, crash and finish handling, timers, ad calls,
 * music fades and input forwarding. Screens are GameObjects toggled on and off, and several
 * methods decide what to do from which screen is currently active. Progress, best times and
 * checkpoints live in PlayerPrefs under keys suffixed with the level number. Level load, crash and
 * music changes run as coroutines, so a new load or a return to level select first stops any
 * running crash coroutine and resets Time.timeScale.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Advertisements;

public class MenuManager : MonoBehaviour
{
	/// <summary>
	/// Set in Awake so other components can reach this manager without a reference.
	/// </summary>
	public static MenuManager Instance;
	public int LevelPage = 1;
	public bool _IsOnGround = true;
	
	private int PlayFirstTime;
	
	/// <summary>
	/// Negative means the restart button is not held; from zero upward it counts held seconds in
	/// Update.
	/// </summary>
	private float _RestartTimer = -1f;
	
	public GameObject[] _LevelPages;
	public GameObject _MainMenu;
	public GameObject _LevelSelect;
	public GameObject _LoadScreen;
	public GameObject _PausedScreen;
	public GameObject _WinScreen;
	public GameObject _CrashedScreen;
	public GameObject _GameScreen1;
	public GameObject _GameScreen2;
	public GameObject _BGPanel;
	public GameObject _TapToContinue;
	public GameObject _SkipLevel;
	public int _LevelNumber;
	public GameObject _MotorCyclePrefab;
	
	public bool _Crashed;
	
	public UIButton _RestartLevel;
	public UIButton _SoundButton;
	
	public float _LevelTimer;
	public float _AirTimer;
    public UILabel _TimeLabel;
    public UILabel _AirTimerLabel;
	public UILabel _LevelLabel;
	public UILabel _MoreGamesLabel;
	public UILabel _WinLabel;
	
	public TweenAlpha _Overlay;
    public UILabel _LoadingLabel;
	
	public CameraShake _CameraShake;
	
	public AudioSource _SFXSource;
	public AudioSource _AmbienceSource;
	public AudioSource _MusicAudioSource;
	public AudioClip _CountDownClip;
	public AudioClip _CrashedClip;
	public AudioClip _WinClip;
	
	private string _ZoneId;
	
	private bool _ShowVideoAd = true;
	
	/// <summary>
	/// Counts crashes since the last DeleteCheckpoint call and unlocks the skip-level button once
	/// it reaches _DeathCountMax.
	/// </summary>
	private int _DeathCount;
	
	private string _WorldBestTime = string.Empty;
	
	void Awake()
    {
        if (Advertisement.isSupported)
        {
            Advertisement.Initialize(_UnityAdsID, false);
        }
        else
        {
            Debug.Log("Platform not supported");
        }
		
		Instance = this;
    }
	
	void OnEnable()
    {
        AdMobAndroidManager.receivedAdEvent += adViewDidReceiveAdEvent;
    }
	
	
    void OnDisable()
    {
        AdMobAndroidManager.receivedAdEvent -= adViewDidReceiveAdEvent;
    }
	
	/// <summary>
	/// A banner that arrives while the level select or the running game is on screen is removed at
	/// once.
	/// </summary>
	private void adViewDidReceiveAdEvent()
	{
		if (_LevelSelect.activeSelf || _GameScreen1.activeSelf)
		{
			AdMobAndroid.destroyBanner();
		}
	}

	// Use this for initialization
	void Start ()
	{
		// The first run unlocks level 1 only.
		if (!PlayerPrefs.HasKey("levelMax"))
		{
			PlayerPrefs.SetInt("levelMax", 1);
			PlayerPrefs.Save();
		}
		
		PlayFirstTime = PlayerPrefs.GetInt("PlayFirstTime", 0);
		
		StartCoroutine(FadeMusic(true));
	}
	
	// Update is called once per frame
	void Update ()
	{	
		// After WatchAdToSkip clears the flag, the first frame with an ad showing sets it again
		// and skips to the next level, so the skip happens once per request.
		if (!_HasWatchedIncentiveAd)
		{
			if (Advertisement.isShowing)
			{
				_HasWatchedIncentiveAd = true;
				LoadNextLevel();
			}
		}
		
		if (_MainMenu.activeSelf && Input.GetMouseButtonDown(0))
		{
			LoadLevelSelect ();
			return;
		}
		else if(!_LoadScreen.activeSelf)
		{
			// The level clock runs only when the load screen is hidden, so it starts after the
			// countdown, and it stops while paused because Time.deltaTime is zero at timeScale 0.
			_LevelTimer += Time.deltaTime;
			
			if (_TimeLabel)
			{
				// Hours are dropped and milliseconds become hundredths, e.g. 75.456 s shows as
				// 01:15:45.
				TimeSpan t = TimeSpan.FromSeconds(_LevelTimer);
                
			    _TimeLabel.text = string.Format("{0:D2}:{1:D2}:{2:D2}",
			                    t.Minutes, 
			                    t.Seconds, 
			                    t.Milliseconds/10);
			}
			
			// Air time counts only after the first second of the level and shows once the bike has
			// been airborne for over a second.
			if (_LevelTimer > 1f && _AirTimerLabel && !_IsOnGround)
			{
				_AirTimer += Time.deltaTime;
				
				if (_AirTimer > 1f)
				{
					_AirTimerLabel.gameObject.SetActive(true);
					_AirTimerLabel.text = "AIR TIME: " + _AirTimer.ToString("F2") + " S";
				}
			}
			
			if (Input.GetKeyDown (KeyCode.UpArrow))
			{
				AccelerateStart ();
			}
			else if (Input.GetKeyUp (KeyCode.UpArrow))
			{
				AccelerateStop ();
			}
			
			if (Input.GetKeyDown (KeyCode.DownArrow))
			{
				BrakeStart ();
			}
			else if (Input.GetKeyUp (KeyCode.DownArrow))
			{
				BrakeStop ();
			}
			
			if (Input.GetKeyDown (KeyCode.LeftArrow))
			{
				LeftStart ();
			}
			else if (Input.GetKeyUp (KeyCode.LeftArrow))
			{
				LeftStop ();
			}
			
			if (Input.GetKeyDown (KeyCode.RightArrow))
			{
				RightStart ();
			}
			else if (Input.GetKeyUp (KeyCode.RightArrow))
			{
				RightStop ();
			}
		}
		
		// A hold longer than one second restarts the course from the start without waiting for
		// release.
		if (_RestartTimer >= 0f)
		{
			_RestartTimer += Time.deltaTime;
			
			if (_RestartTimer > 1f)
			{
				_RestartTimer = -1;
				RestartCourse();
			}
		}
		
	}
	
	public void LoadMainMenu()
	{
		_MainMenu.SetActive(true);
		_PausedScreen.SetActive(false);
		_Overlay.to = 0;
		_Overlay.ResetToBeginning();
		
		GameObject oldPlayer = GameObject.FindGameObjectWithTag ("Player");
		if (oldPlayer)
		{
			Destroy (oldPlayer);
		}
		
		Time.timeScale = 1;
		StartCoroutine(FadeMusic(true));
	}
	
	public void LoadLevelSelect()
	{
		StartCoroutine(LoadLevelSelectCoroutine());
	}
	
	private IEnumerator LoadLevelSelectCoroutine()
	{
		StopCoroutine("CrashedCoroutine");
		DeleteCheckpoint();
		AdMobAndroid.destroyBanner();
		
		Time.timeScale = 1;
		StartCoroutine(FadeMusic(true));
		GameObject oldPlayer = GameObject.FindGameObjectWithTag ("Player");
		if (oldPlayer)
		{
			Destroy (oldPlayer);
		}
		
		_WinScreen.SetActive (false);
		_PausedScreen.SetActive(false);
		_GameScreen1.SetActive (false);
		_GameScreen2.SetActive (false);
		
		// Both branches open the level select; the first visit also records that the game has been
		// played.
		if (PlayFirstTime == 0)
		{
			PlayerPrefs.SetInt ("PlayFirstTime", 1);
			
			_MainMenu.SetActive (false);
			_LevelSelect.SetActive (true);
		}
		else
		{
			_MainMenu.SetActive (false);
			_LevelSelect.SetActive(true);
		}
			
		// Requested here so Finished can show it when a level is won.
		AdMobAndroid.requestInterstital(_MTInter);
		
		yield return null;
	}
	
	public void NextPage ()
	{
		if(LevelPage < 5)
		{	
			LevelPage++;
			PlayerPrefs.SetInt ("LevelPage",LevelPage);
			AdjustLevelSelection();
		}
	}
	
	public void LastPage ()
	{
		// Pages range from 0 to 5 in steps of one, matching the six entries AdjustLevelSelection
		// walks.
		if(LevelPage > 0)
		{	
			LevelPage--;
			PlayerPrefs.SetInt ("LevelPage",LevelPage);
			AdjustLevelSelection();
		}
	}
	
	public void AdjustLevelSelection ()
	{
		// Disable all pages, enable on page that is on
		for (int i = 0; i < 6; i++)
		{
			if (i == LevelPage)
			{
				_LevelPages[i].SetActive (true);
			}
			else
			{
				_LevelPages[i].SetActive (false);
			}
		}
	}
	
	public void Restart ()
	{
		LoadLevel (_LevelNumber);
	}
	
	public void RestartButtonStart()
	{
		_RestartTimer = 0;
	}
	
	/// <summary>
	/// A release after a hold of one second or more clears the checkpoint; a short tap reloads the
	/// level from the saved checkpoint if there is one. Once Update has restarted the course for a hold,
	/// the release does nothing more.
	/// </summary>
	public void RestartButtonEnd()
	{
		if (_RestartTimer >= 1f)
		{
			RestartCourse();
		}
		else if (_RestartTimer >= 0f)
		{
			Restart();
		}
		
		_RestartTimer = -1;
	}
	
	public void RestartCourse()
	{
		DeleteCheckpoint ();
		
		LoadLevel(_LevelNumber);
	}
	
	public void PlayAgain()
	{
		LoadLevel (_LevelNumber);
	}

	public void LoadNextLevel()
	{
		DeleteCheckpoint();
		_WinScreen.SetActive(false);
		
		int levelMax = PlayerPrefs.GetInt ("levelMax");
		
		// Finishing the highest unlocked level unlocks the next, e.g. clearing level 3 with
		// levelMax 3 stores 4.
		if (_LevelNumber >= levelMax)
		{		
			PlayerPrefs.SetInt ("levelMax", _LevelNumber + 1);
			PlayerPrefs.Save ();
		}
		
		_LevelNumber++;
		// Levels 1 to 12 exist; passing level 12 returns to the main menu.
		if(_LevelNumber < 13)
		{
			LoadLevel(_LevelNumber);
		}
		else
		{
			_MainMenu.SetActive(true);
		}
	}
	
	public void LoadLevel(int levelNumber)
	{
		StartCoroutine(LoadLevelCoroutine(levelNumber));
	}
	
	private IEnumerator LoadLevelCoroutine(int levelNumber)
	{		
		// Works by name because Crashed starts the coroutine by name; without it a pending crash
		// slowdown could keep changing timeScale in the new run.
		StopCoroutine("CrashedCoroutine");
		// Reset before any WaitForSeconds, which runs on scaled time and would stall if paused or
		// slowed.
		Time.timeScale = 1;
		_Overlay.to = 0f;
		_Overlay.ResetToBeginning();
		AdMobAndroid.createBanner(_MTBanner, AdMobAndroidAd.smartBanner, AdMobAdPlacement.BottomCenter);
		Camera.main.nearClipPlane = 2;
		_LoadingLabel.text = "LOADING";
		
		_LoadScreen.SetActive(true);
		_PausedScreen.SetActive(false);
		_LevelSelect.SetActive (false);
		_CrashedScreen.SetActive (false);
		_GameScreen1.SetActive (false);
		_GameScreen2.SetActive (false);
		
		_LevelNumber = levelNumber;
		
		GameObject oldPlayer = GameObject.FindGameObjectWithTag ("Player");
		if (oldPlayer)
		{
			Destroy (oldPlayer);
		}
		
		// The old player is removed first and the old level a second later, then the new level is
		// loaded from Resources by its "Level" plus number name.
		yield return new WaitForSeconds(1f);
		
		GameObject[] oldLevels = GameObject.FindGameObjectsWithTag ("Level");
		foreach (GameObject old in oldLevels)
		{
			Destroy (old);
		}
		
		GameObject level = Resources.Load ("Level" + levelNumber) as GameObject;
		
		yield return new WaitForSeconds(1f);
		
		Instantiate (level, Vector3.zero, Quaternion.identity);
		
		GameObject startPosition = GameObject.Find ("StartPosition");
		GameObject player;
		// A saved checkpoint is found by the object name stored for this level; the bike spawns
		// two units above it and the clock resumes from the stored time.
		if (PlayerPrefs.HasKey ("CheckPoint" + _LevelNumber))
		{
			GameObject checkpoint = GameObject.Find (PlayerPrefs.GetString ("CheckPoint" + _LevelNumber));
			player = Instantiate (_MotorCyclePrefab, checkpoint.transform.position + new Vector3 (0,2,0), Quaternion.Euler (0,90,0)) as GameObject;
			_LevelTimer = PlayerPrefs.GetFloat ("CheckPointTime" + _LevelNumber);
		}
		else
		{
			player = Instantiate (_MotorCyclePrefab, startPosition.transform.position, Quaternion.Euler (0,90,0)) as GameObject;
			_LevelTimer = 0f;
		}
		
		_LevelLabel.text = "Level " + _LevelNumber;
		
		
		TimeSpan t = TimeSpan.FromSeconds(_LevelTimer);
        
	    _TimeLabel.text = string.Format("{0:D2}:{1:D2}:{2:D2}",
	                    t.Minutes, 
	                    t.Seconds, 
	                    t.Milliseconds/10);
		
		_AirTimerLabel.gameObject.SetActive(false);
		
		_Crashed = false;
		
		// Each level prefab is expected to contain objects named StartPosition and CameraSpline.
		CameraController.Instance._CameraSpline = GameObject.Find ("CameraSpline").GetComponent<Spline>();
		_Overlay.Play ();
		
		StartCoroutine(FadeMusic(false));
		
		_LoadingLabel.text = "3";
		
		yield return new WaitForEndOfFrame();	
		
		// Countdown runs 3, 2, 1, GO one second apart; the wheels unfreeze on GO and the load
		// screen hides half a second later, which starts the level clock.
		_SFXSource.PlayOneShot (_CountDownClip);
		
		yield return new WaitForSeconds(1f);
		
        _LoadingLabel.text = "2";
		
		AdMobAndroid.destroyBanner();
		
		yield return new WaitForSeconds(1f);
		
		_LoadingLabel.text = "1";
		
		
		_GameScreen1.SetActive (true);
		
		yield return new WaitForSeconds(1f);
		
		_LoadingLabel.text = "GO";
		player.GetComponent<Motorcycle_Controller>().UnFreezeWheels();
		
		_GameScreen2.SetActive (true);
		
		yield return new WaitForSeconds(0.5f);
		
		_LoadScreen.SetActive(false);
	}
	
	public void Crashed()
	{
		if (_PausedScreen.activeSelf)
		{
			return;
		}
		
		// The flag stops repeat hits from restarting the crash sequence; LoadLevelCoroutine clears
		// it.
		if (!_Crashed)
		{
			_Crashed = true;
			
			StartCoroutine("CrashedCoroutine");
		}
	}
	
	private IEnumerator CrashedCoroutine()
	{
		_SkipLevel.SetActive(false);
		
		_DeathCount++;
		
		_TapToContinue.SetActive (false);
		
		_CameraShake.DoShake(0.1f);
		_CrashedScreen.SetActive (true);
		_GameScreen1.SetActive (false);
		_GameScreen2.SetActive (false);
		
		_SFXSource.PlayOneShot (_CrashedClip);
		
		Time.timeScale = 0.8f;
		
		// Because deltaTime itself shrinks with timeScale, the slowdown from 0.8 to 0.3 eases out
		// rather than dropping linearly.
		while (Time.timeScale > 0.3f)
		{
			Time.timeScale -= Time.deltaTime * 0.5f;
			yield return new WaitForEndOfFrame();
		}
		
		// The skip option appears only after three crashes in a row on this level and only when a
		// video ad is ready.
		if(_DeathCount >= _DeathCountMax && Advertisement.isSupported && Advertisement.IsReady(null))
		{
			_SkipLevel.SetActive(true);
		}
		
		_TapToContinue.SetActive (true);
		
		yield return null;
	}
	
	private int _DeathCountMax = 3;
	
	public void Finished()
	{
		int levelMax = PlayerPrefs.GetInt ("levelMax");
		
		if (_LevelNumber >= levelMax)
		{		
			PlayerPrefs.SetInt ("levelMax", _LevelNumber + 1);
			PlayerPrefs.Save ();
		}
		
		_GameScreen1.SetActive (false);
		_GameScreen2.SetActive (false);
		_WinScreen.SetActive (true);
		DeleteCheckpoint ();
		
		// A time is stored as best only when none exists yet or it beats the stored one.
		if (PlayerPrefs.HasKey ("best" + _LevelNumber))
		{
			if (_LevelTimer < PlayerPrefs.GetFloat ("best" + _LevelNumber))
			{
				PlayerPrefs.SetFloat ("best" + _LevelNumber, _LevelTimer);
				PlayerPrefs.Save ();
			}
		}
		else
		{
			PlayerPrefs.SetFloat ("best" + _LevelNumber, _LevelTimer);
			PlayerPrefs.Save ();
		}
		
		_SFXSource.PlayOneShot (_WinClip);
		
		// Reuses the formatted clock text so the shown time matches the game screen exactly.
		_WinLabel.text = "YOUR TIME: " + _TimeLabel.text;
		
		if (_WorldBestTime != string.Empty)
		{
			_WinLabel.text += "\nWORLD BEST: " + _WorldBestTime;
		}
		
		if( AdMobAndroid.isInterstitalReady() )
		{
			AdMobAndroid.displayInterstital();
		}
		
	}
	
	public void PausePressed()
	{
		_PausedScreen.SetActive (true);
		_GameScreen1.SetActive (false);
		_GameScreen2.SetActive (false);
		
		// Freezes physics, scaled waits and the level clock until a load or menu call sets
		// timeScale back to 1.
		Time.timeScale = 0;
		
		AdMobAndroid.createBanner(_MTBanner, AdMobAndroidAd.smartBanner, AdMobAdPlacement.BottomCenter);
	}
	
	public void OnGround ()
	{
		_IsOnGround = true;
		// The label hides only if the bike is still grounded two seconds later, so a quick bounce
		// keeps it visible.
		StartCoroutine(HideAirTimer());
	}
	
	public void OffGround ()
	{
		_IsOnGround = false;
		// Each new jump starts its air time from zero.
		_AirTimer = 0;
	}
	
	private IEnumerator HideAirTimer()
	{
		yield return new WaitForSeconds(2f);
		if (_IsOnGround && _AirTimerLabel)
		{
			_AirTimerLabel.gameObject.SetActive(false);
		}
	}
	
	public void MoreGamesButton()
	{
		Application.OpenURL ("https://play.google.com/store/apps/developer?id=Example+Studio");
	}

	/// <summary>
	/// Each control pair sets or clears a static flag on Motorcycle_Controller; both left and right
	/// write the shared leftORright flag.
	/// </summary>
	public void AccelerateStart()
	{
		Motorcycle_Controller.accelerate = true;
	}
	public void AccelerateStop()
	{
		Motorcycle_Controller.accelerate = false;
	}
	public void BrakeStart()
	{
		Motorcycle_Controller.brake = true;
	}
	public void BrakeStop()
	{
		Motorcycle_Controller.brake = false;
	}
	public void LeftStart()
	{
		Motorcycle_Controller.left = true;
		Motorcycle_Controller.leftORright = true;
	}
	public void LeftStop()
	{
		Motorcycle_Controller.left = false;
		Motorcycle_Controller.leftORright = false;
	}
	public void RightStart()
	{
		Motorcycle_Controller.right = true;
		Motorcycle_Controller.leftORright = true;
	}
	public void RightStop()
	{
		Motorcycle_Controller.right = false;
		Motorcycle_Controller.leftORright = false;
	}
	
	private IEnumerator FadeMusic(bool fadeIn)
	{
		if (fadeIn)
		{
			// Volume rises by deltaTime per frame, so a fade from 0 to 0.5 takes about half a
			// second.
			while (_MusicAudioSource.volume < 0.5f)
			{
				_MusicAudioSource.volume += Time.deltaTime;
				yield return new WaitForEndOfFrame();	
			}
		}
		else
		{
			while (_MusicAudioSource.volume > 0f)
			{
				_MusicAudioSource.volume -= Time.deltaTime;
				yield return new WaitForEndOfFrame();	
			}
		}
		
		yield return null;
	}
	
	public void SoundButton()
	{
		// Any volume other than exactly 1 counts as muted, so the next press restores full volume.
		if (AudioListener.volume == 1)
		{
			AudioListener.volume = 0;
			_SoundButton.defaultColor = Color.gray;
		}
		else
		{
			AudioListener.volume = 1;
			_SoundButton.defaultColor = Color.white;
		}
	}
	
	public void LoadHighScores()
	{
		MoreGamesButton();
	}
	
	private bool _HasWatchedIncentiveAd;
	
	public void WatchAdToSkip()
	{
		_HasWatchedIncentiveAd = false;
		
		var options = new ShowOptions();
		
		options.resultCallback = result => {
            Debug.Log(result);
		};
        Advertisement.Show(null, options);
	}
	
	private void DeleteCheckpoint()
	{
		// Clears the crash count together with the saved checkpoint, current time and recording
		// keys, so skip offers restart per attempt.
		_DeathCount = 0;
		PlayerPrefs.DeleteKey ("recording distance");
		PlayerPrefs.DeleteKey ("recording");
		PlayerPrefs.DeleteKey ("CheckPoint" + _LevelNumber);
		PlayerPrefs.DeleteKey ("CheckPointTime" + _LevelNumber);
		PlayerPrefs.DeleteKey ("currentTime");
		PlayerPrefs.Save ();
	}
	
	private string _ATVBanner = "YOUR_ADMOB_BANNER_ID";
	private string _ATVInter = "YOUR_ADMOB_INTERSTITIAL_ID";
	
	private string _MTBanner = "YOUR_ADMOB_BANNER_ID";
	private string _MTInter = "YOUR_ADMOB_INTERSTITIAL_ID";
	
	private string _UnityAdsID = "YOUR_UNITY_ADS_GAME_ID";
	private string _GCName = "ATVINDUSTRIAL";
	
	private int _moreGamesBadgeCount = -1;
	
	private static Action<ShowResult> av;	
}
