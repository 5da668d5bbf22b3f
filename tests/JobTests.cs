/*
 * Plays the game through the host's scene: each test object redirects Console output into a
 * buffer, empties PlayerPrefs, builds a new scene and runs one frame so every Start has run. Tests
 * then send messages to the menu object and step frames, and assert on screens, PlayerPrefs, the
 * static controls and the printed lines. Messages take effect at once, while taps and keys wait
 * for the next frame. Engine.Run(s) steps round(s·60) frames of 1/60 s times the time scale, so
 * one second at full speed is 60 frames.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// The engine's state is static: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// What the game does, each played through the host's scene and frames from empty PlayerPrefs.
public class JobTests
{
	readonly StringWriter output = new StringWriter();
	readonly MenuManager menu;
	
	public JobTests()
	{
		// This comes before Build, so lines printed from Awake and the first Start are captured
		// too.
		Console.SetOut(output);
		PlayerPrefs.DeleteAll();
		menu = Program.Build();
		Engine.Step();
	}
	
	/// <summary>
	/// Returns every line printed since the constructor; TrimEnd drops the final newline so no
	/// empty last entry remains.
	/// </summary>
	string[] Lines() => output.ToString().TrimEnd().Split('\n');
	
	void Send(string method, object arg = null) => menu.gameObject.SendMessage(method, arg);
	
	// Loads the level and plays on past the countdown.
	void Play(int level)
	{
		Send("LoadLevel", level);
		Engine.Run(6);
	}
	
	/// <summary>
	/// Single also fails on zero or two bikes, so it checks that a restart or reload left exactly
	/// one.
	/// </summary>
	static GameObject Bike() => Assert.Single(GameObject.FindGameObjectsWithTag("Player"));
	
	static string Level() => Assert.Single(GameObject.FindGameObjectsWithTag("Level")).name;
	
	/// <summary>
	/// Uses activeSelf because the pages sit under LevelSelect, which may be inactive.
	/// </summary>
	string[] Pages() => menu._LevelPages.Where(p => p.activeSelf).Select(p => p.name).ToArray();
	
	static bool[] Controls() => new[] { Motorcycle_Controller.accelerate, Motorcycle_Controller.brake, Motorcycle_Controller.left, Motorcycle_Controller.right, Motorcycle_Controller.leftORright };
	
	[Fact]
	public void StartShowsTheMainMenuAndFadesTheMusicIn()
	{
		Engine.Run(1);
		Assert.Equal("Unity Ads initialised: YOUR_UNITY_ADS_GAME_ID", Lines()[0]);
		Assert.Same(menu, MenuManager.Instance);
		Assert.Equal(1, PlayerPrefs.GetInt("levelMax"));
		Assert.True(menu._MainMenu.activeSelf);
		// Build set the volume to 0; after 60 frames it must be about half.
		Assert.InRange(menu._MusicAudioSource.volume, 0.5f, 0.52f);
	}
	
	[Fact]
	public void ATapOpensLevelSelect()
	{
		PlayerPrefs.SetString("CheckPoint0", "Checkpoint");
		Engine.Tap();
		Engine.Step();
		Assert.True(menu._LevelSelect.activeSelf && !menu._MainMenu.activeSelf);
		Assert.False(PlayerPrefs.HasKey("CheckPoint0"));
		Assert.True(AdMobAndroid.isInterstitalReady());
		Assert.Equal(1, PlayerPrefs.GetInt("PlayFirstTime"));
	}
	
	[Fact]
	public void PagesTurnOneAtATimeAndStopAtZeroAndFive()
	{
		// Eight turns from Page1 overshoot both ends, so the pages must stop at 5 and then at 0.
		for (int i = 0; i < 8; i++)
		{
			Send("NextPage");
		}
		Assert.Equal(new[] { "Page5" }, Pages());
		Assert.Equal(5, PlayerPrefs.GetInt("LevelPage"));
		for (int i = 0; i < 8; i++)
		{
			Send("LastPage");
		}
		Assert.Equal(new[] { "Page0" }, Pages());
		Assert.Equal(0, PlayerPrefs.GetInt("LevelPage"));
	}
	
	[Fact]
	public void ALevelLoadsThroughTheCountdown()
	{
		Send("LoadLevel", 2);
		Assert.Equal("LOADING", menu._LoadingLabel.text);
		// 126 frames carry the test past the load into the first countdown number.
		Engine.Run(2.1f);
		Assert.Equal("3", menu._LoadingLabel.text);
		Assert.Equal(new[] { "banner up", "sound: countdown" }, Lines().TakeLast(2));
		Assert.Equal("Level2(Clone)", Level());
		Motorcycle_Controller bike = Bike().GetComponent<Motorcycle_Controller>();
		Assert.Equal(new Vector3(0, 1, 0), bike.transform.position);
		Assert.Equal("Level 2", menu._LevelLabel.text);
		Assert.Same(GameObject.Find("CameraSpline").GetComponent<Spline>(), CameraController.Instance._CameraSpline);
		Engine.Run(1);
		Assert.Equal("2", menu._LoadingLabel.text);
		Assert.Equal("banner down", Lines().Last());
		Engine.Run(1);
		Assert.Equal("1", menu._LoadingLabel.text);
		Assert.True(menu._GameScreen1.activeSelf && bike._FrontWheel.isKinematic);
		Engine.Run(1);
		Assert.Equal("GO", menu._LoadingLabel.text);
		Assert.True(menu._GameScreen2.activeSelf && menu._LoadScreen.activeSelf);
		Assert.False(bike._FrontWheel.isKinematic || bike._RearWheel.isKinematic);
		Engine.Run(0.6f);
		Assert.False(menu._LoadScreen.activeSelf);
	}
	
	[Fact]
	public void TheTimerCountsAndAirTimeShows()
	{
		Play(1);
		Engine.Run(1);
		Assert.Matches("^00:01:[0-9]{2}$", menu._TimeLabel.text);
		// After 1.5 s in the air the label reads 1 and two decimals, such as AIR TIME: 1.50 S.
		Send("OffGround");
		Engine.Run(1.5f);
		Assert.True(menu._AirTimerLabel.gameObject.activeSelf);
		Assert.Matches("^AIR TIME: 1.[0-9]{2} S$", menu._AirTimerLabel.text);
		Send("OnGround");
		// The label stays for at least 1.9 s after landing and is gone by 2.1 s.
		Engine.Run(1.9f);
		Assert.True(menu._AirTimerLabel.gameObject.activeSelf);
		Engine.Run(0.2f);
		Assert.False(menu._AirTimerLabel.gameObject.activeSelf);
	}
	
	[Fact]
	public void KeysAndButtonsSteerTheBike()
	{
		// All four keys are down for one frame, which must set all five flags; releasing them must
		// clear all five.
		Array.ForEach(Enum.GetValues<KeyCode>(), Engine.Press);
		Engine.Step();
		Assert.DoesNotContain(false, Controls());
		Array.ForEach(Enum.GetValues<KeyCode>(), Engine.Release);
		Engine.Step();
		Assert.DoesNotContain(true, Controls());
	}
	
	[Fact]
	public void ATapRestartsFromTheCheckpointAndAHoldRestartsTheCourseOnce()
	{
		Play(1);
		PlayerPrefs.SetString("CheckPoint1", "Checkpoint");
		// 83.456 s is 1 min 23.456 s, which the label must show as 01:23:45.
		PlayerPrefs.SetFloat("CheckPointTime1", 83.456f);
		Send("RestartButtonStart");
		Send("RestartButtonEnd");
		Engine.Run(2.1f);
		Assert.Equal(new Vector3(50, 2, 0), Bike().transform.position);
		Assert.Equal("01:23:45", menu._TimeLabel.text);
		Engine.Run(4);
		Send("RestartButtonStart");
		// Holding the button for 1.2 s must clear the checkpoint before the button is released.
		Engine.Run(1.2f);
		Assert.False(PlayerPrefs.HasKey("CheckPoint1"));
		Send("RestartButtonEnd");
		Engine.Run(6);
		Assert.Equal(new Vector3(0, 1, 0), Bike().transform.position);
		Level();
	}
	
	[Fact]
	public void ACrashSlowsTimeAndShakesTheCamera()
	{
		Play(1);
		Send("Crashed");
		Assert.True(menu._CrashedScreen.activeSelf);
		Assert.False(menu._GameScreen1.activeSelf || menu._GameScreen2.activeSelf);
		// Right after the message the camera is off zero; three seconds of frames must bring it
		// back and slow time from 0.8 to 0.3.
		Assert.NotEqual(Vector3.zero, Camera.main.transform.position);
		Assert.Equal("sound: crash", Lines().Last());
		Assert.InRange(Time.timeScale, 0.79f, 0.8f);
		Engine.Run(3);
		Assert.InRange(Time.timeScale, 0.29f, 0.3f);
		Assert.Equal(Vector3.zero, Camera.main.transform.position);
		Assert.True(menu._TapToContinue.activeSelf);
	}
	
	[Fact]
	public void ACrashIsIgnoredWhilePausedOrCrashedAndTheThirdOffersTheSkip()
	{
		Play(1);
		// A crash while paused must not bring up the crashed screen.
		Send("PausePressed");
		Send("Crashed");
		Assert.False(menu._CrashedScreen.activeSelf);
		for (int crash = 1; crash <= 3; crash++)
		{
			Play(1);
			Send("Crashed");
			Engine.Run(3);
			// A second crash while already crashed must not reset the slowed time; only the third
			// crash in a row on level 1 shows the skip.
			Send("Crashed");
			Assert.True(Time.timeScale <= 0.3f);
			Assert.Equal(crash == 3, menu._SkipLevel.activeSelf);
		}
	}
	
	[Fact]
	public void FinishingShowsTheTime()
	{
		// The tap to level select comes first, so an interstitial is loaded and ready to show on
		// finishing.
		Engine.Tap();
		Engine.Step();
		Play(1);
		PlayerPrefs.SetString("CheckPoint1", "Checkpoint");
		Send("Finished");
		Assert.True(menu._WinScreen.activeSelf);
		Assert.Equal(2, PlayerPrefs.GetInt("levelMax"));
		Assert.Equal(menu._LevelTimer, PlayerPrefs.GetFloat("best1"));
		Assert.Matches("^YOUR TIME: 00:00:[0-9]{2}$", menu._WinLabel.text);
		Assert.Equal(new[] { "sound: win", "interstitial shown" }, Lines().TakeLast(2));
		Assert.False(PlayerPrefs.HasKey("CheckPoint1"));
	}
	
	[Fact]
	public void ProgressAndBestTimesOnlyImprove()
	{
		// levelMax starts above the finished level and best1 below any real time, so neither may
		// change.
		PlayerPrefs.SetInt("levelMax", 5);
		PlayerPrefs.SetFloat("best1", 0.1f);
		Play(1);
		Send("Finished");
		Assert.Equal(0.1f, PlayerPrefs.GetFloat("best1"));
		PlayerPrefs.SetFloat("best1", 999);
		Send("Finished");
		Assert.Equal(menu._LevelTimer, PlayerPrefs.GetFloat("best1"));
		Send("LoadNextLevel");
		Assert.Equal(5, PlayerPrefs.GetInt("levelMax"));
	}
	
	[Fact]
	public void TheNextLevelLoadsAndTheMainMenuFollowsLevel12()
	{
		Play(11);
		Send("LoadNextLevel");
		Engine.Run(6);
		Assert.Equal("Level12(Clone)", Level());
		// Past level 12 there is no next level, so the main menu comes up.
		Send("LoadNextLevel");
		Assert.True(menu._MainMenu.activeSelf && !menu._LoadScreen.activeSelf);
	}
	
	[Fact]
	public void PauseStopsTimeAndTheMainMenuTakesOver()
	{
		Play(1);
		Send("PausePressed");
		Engine.Step();
		Assert.True(menu._PausedScreen.activeSelf);
		Assert.False(menu._GameScreen1.activeSelf || menu._GameScreen2.activeSelf);
		Assert.Equal(0, Time.timeScale);
		Assert.Equal("banner up", Lines().Last());
		Send("LoadMainMenu");
		Engine.Run(1);
		Assert.True(menu._MainMenu.activeSelf && !menu._PausedScreen.activeSelf);
		Assert.Empty(GameObject.FindGameObjectsWithTag("Player"));
		Assert.Equal(1, Time.timeScale);
		Assert.InRange(menu._MusicAudioSource.volume, 0.5f, 0.52f);
	}
	
	[Fact]
	public void TheSoundButtonMutesAndUnmutes()
	{
		Send("SoundButton");
		Assert.Equal(0, AudioListener.volume);
		Assert.Equal(Color.gray, menu._SoundButton.defaultColor);
		Send("SoundButton");
		Assert.Equal(1, AudioListener.volume);
		Assert.Equal(Color.white, menu._SoundButton.defaultColor);
	}
	
	[Fact]
	public void MoreGamesOpensTheDevelopersPage()
	{
		Send("MoreGamesButton");
		Send("LoadHighScores");
		Assert.Equal(2, Lines().Count(l => l == "open URL: https://play.google.com/store/apps/developer?id=Example+Studio"));
	}
	
	[Fact]
	public void WatchingTheAdSkipsToTheNextLevelOnce()
	{
		Play(1);
		// The ad lasts one second of game time before its callback; six seconds cover that and the
		// next load.
		Send("WatchAdToSkip");
		Engine.Run(6);
		Assert.Equal(2, menu._LevelNumber);
		Assert.Equal("Level2(Clone)", Level());
	}
	
	[Fact]
	public void ABannerArrivingOnLevelSelectOrTheFirstGameScreenIsTakenDown()
	{
		// Level select is up in the first pass, the first game screen in the second.
		Engine.Tap();
		for (int screen = 1; screen <= 2; screen++)
		{
			Engine.Step();
			// A banner created now arrives, through receivedAdEvent, in the next frame; the menu
			// must take it down there.
			AdMobAndroid.createBanner("banner", AdMobAndroidAd.smartBanner, AdMobAdPlacement.BottomCenter);
			Engine.Step();
			Assert.Equal("banner down", Lines().Last());
			Play(1);
		}
	}
	
	[Fact]
	public void AMineThrowsTheBikeUpAndExplodesUnderIt()
	{
		Send("LoadLevel", 1);
		Engine.Run(2.1f);
		GameObject mine = GameObject.Find("Mine");
		// A collider that is not the bike's must neither explode the mine nor destroy it.
		mine.SendMessage("OnTriggerEnter", GameObject.Find("Checkpoint").GetComponent<Collider>());
		Engine.Step();
		Assert.True(mine);
		Assert.Null(GameObject.Find("Explosion(Clone)"));
		// The bike's body, unlike its wheels, is not kinematic, so it can be thrown upward at
		// once.
		mine.SendMessage("OnTriggerEnter", Bike().GetComponent<Collider>());
		Assert.True(Bike().GetComponent<Rigidbody>().velocity.y > 0);
		Transform explosion = GameObject.Find("Explosion(Clone)").transform;
		Assert.Equal(mine.transform.position + Vector3.up, explosion.position);
		Assert.Same(Bike().transform, explosion.parent);
		// Destroy waits for the end of the frame, so the mine reads false only after this step.
		Engine.Step();
		Assert.False(mine);
	}
	
	[Fact]
	public void EachStoreButtonOpensItsOwnListing()
	{
		foreach (MoreGamesButton.Platforms platform in Enum.GetValues<MoreGamesButton.Platforms>())
		{
			GameObject.Find(platform.ToString()).SendMessage("OpenStore");
		}
		string[] listings = Lines().TakeLast(5).ToArray();
		Assert.Equal(5, listings.Distinct().Count());
		Assert.All(listings, listing => Assert.StartsWith("open URL: ", listing));
	}
}
