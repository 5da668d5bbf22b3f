// The host: does the engine's part. It builds the scene, runs frames and takes commands from standard
// input, one a line (see README).
using System;
using System.Globalization;
using UnityEngine;

public static class Program
{
	/// <summary>
	/// The constructor makes the object an active scene root; a parent that reads false leaves it
	/// there, otherwise it moves under the parent and keeps its world position. Components added to
	/// an inactive object are not woken.
	/// </summary>
	static GameObject Make(string name, GameObject parent = null, bool active = true)
	{
		var made = new GameObject(name);
		if (parent)
		{
			made.transform.parent = parent.transform;
		}
		made.SetActive(active);
		return made;
	}
	
	// Builds a fresh scene, in place of the game's scene file, and returns its MenuManager.
	public static MenuManager Build()
	{
		// Clears an earlier Build's scene, routines, time scale and ad flags, so each test starts
		// fresh.
		Engine.Reset();
		GameObject camera = Make("Main Camera");
		camera.tag = "MainCamera";
		camera.AddComponent<Camera>();
		camera.AddComponent<CameraController>();
		
		// Prefab takes the object out of the roots and files it by name for Resources.Load, so it
		// and its children never run; only Instantiate copies wake.
		GameObject explosion = Engine.Prefab(Make("Explosion"));
		GameObject bike = Engine.Prefab(Make("Motorcycle"));
		bike.tag = "Player";
		bike.AddComponent<Collider>();
		bike.AddComponent<Rigidbody>();
		Motorcycle_Controller controller = bike.AddComponent<Motorcycle_Controller>();
		// The wheels are children of the bike, so Instantiate repoints these fields at each copy's
		// own wheels.
		controller._FrontWheel = Make("FrontWheel", bike).AddComponent<Rigidbody>();
		controller._RearWheel = Make("RearWheel", bike).AddComponent<Rigidbody>();
		controller._FrontWheel.isKinematic = controller._RearWheel.isKinematic = true;
		for (int i = 1; i <= 12; i++)
		{
			GameObject level = Engine.Prefab(Make("Level" + i));
			level.tag = "Level";
			Make("StartPosition", level).transform.position = new Vector3(0, 1, 0);
			Make("CameraSpline", level).AddComponent<Spline>();
			GameObject checkpoint = Make("Checkpoint", level);
			checkpoint.transform.position = new Vector3(50, 0, 0);
			checkpoint.AddComponent<Collider>();
			GameObject mine = Make("Mine", level);
			mine.transform.position = new Vector3(20, 0, 0);
			// The explosion lies outside the level's hierarchy, so a copied mine still points at
			// the explosion prefab.
			mine.AddComponent<MineController>()._Explosion = explosion;
		}
		foreach (MoreGamesButton.Platforms platform in Enum.GetValues<MoreGamesButton.Platforms>())
		{
			Make(platform.ToString()).AddComponent<MoreGamesButton>().Platform = platform;
		}
		
		// Menu is an active root, so MenuManager's Awake and OnEnable run here, before the fields
		// below are set; Start waits for the first Engine.Step.
		MenuManager menu = Make("Menu").AddComponent<MenuManager>();
		menu._MotorCyclePrefab = bike;
		// Each screen goes to the inspector field of its name; only the main menu is up.
		foreach (string screen in "MainMenu LevelSelect LoadScreen PausedScreen WinScreen CrashedScreen GameScreen1 GameScreen2 BGPanel".Split())
		{
			// Needs a public field named with the underscore; without one, GetField returns null
			// and SetValue throws.
			typeof(MenuManager).GetField("_" + screen).SetValue(menu, Make(screen, null, screen == "MainMenu"));
		}
		menu._LevelPages = new GameObject[6];
		for (int i = 0; i < 6; i++)
		{
			menu._LevelPages[i] = Make("Page" + i, menu._LevelSelect, i == 1);
		}
		menu._TapToContinue = Make("TapToContinue", menu._CrashedScreen, false);
		menu._SkipLevel = Make("SkipLevel", menu._CrashedScreen, false);
		menu._TimeLabel = Make("TimeLabel", menu._GameScreen1).AddComponent<UILabel>();
		menu._AirTimerLabel = Make("AirTimer Label", menu._GameScreen1).AddComponent<UILabel>();
		menu._LevelLabel = Make("LevelLabel", menu._GameScreen1).AddComponent<UILabel>();
		menu._MoreGamesLabel = Make("MoreGamesLabel", menu._WinScreen).AddComponent<UILabel>();
		menu._WinLabel = Make("WinLabel", menu._WinScreen).AddComponent<UILabel>();
		menu._LoadingLabel = Make("LoadingLabel", menu._LoadScreen).AddComponent<UILabel>();
		menu._RestartLevel = Make("RestartLevel", menu._GameScreen2).AddComponent<UIButton>();
		menu._SoundButton = Make("SoundButton", menu._MainMenu).AddComponent<UIButton>();
		menu._Overlay = Make("Overlay").AddComponent<TweenAlpha>();
		menu._CameraShake = camera.AddComponent<CameraShake>();
		menu._SFXSource = Make("SFX").AddComponent<AudioSource>();
		menu._AmbienceSource = Make("Ambience").AddComponent<AudioSource>();
		menu._MusicAudioSource = Make("Music").AddComponent<AudioSource>();
		menu._MusicAudioSource.volume = 0;
		// PlayOneShot prints 'sound: ' and the clip's name, which is how the tests read it.
		menu._CountDownClip = new AudioClip { name = "countdown" };
		menu._CrashedClip = new AudioClip { name = "crash" };
		menu._WinClip = new AudioClip { name = "win" };
		return menu;
	}
	
	// What a player would see: the screens and labels that are up, the time scale and the music volume.
	static void Show(MenuManager menu)
	{
		string screens = "", labels = "";
		foreach (var field in typeof(MenuManager).GetFields())
		{
			object value = field.GetValue(menu);
			// A GameObject[] field is walked element by element; any other field becomes one
			// GameObject or null, which the implicit bool skips, as it skips destroyed ones.
			foreach (GameObject screen in value as GameObject[] ?? new[] { value as GameObject })
			{
				screens += screen && screen.activeInHierarchy ? " " + screen.name : "";
			}
			labels += value is UILabel label && label.gameObject.activeInHierarchy ? " " + label.gameObject.name + "=" + label.text : "";
		}
		Console.WriteLine("up:" + screens + " |" + labels + " | time scale " + Time.timeScale + " | music " + menu._MusicAudioSource.volume.ToString("F2"));
	}
	
	public static void Main()
	{
		MenuManager menu = Build();
		Engine.Step();
		Show(menu);
		string line;
		while ((line = Console.ReadLine()) != null)
		{
			// At most three words, the third keeping the rest of the line: 'Menu LoadLevel 3'
			// gives Menu, LoadLevel and 3; a blank line gives none.
			string[] words = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 0)
			{
				continue;
			}
			// A missing word, unknown key or bad number throws inside Guard, which prints it; the
			// loop goes on.
			Engine.Guard(() =>
			{
				switch (words[0])
				{
					case "tap":
						Engine.Tap();
						break;
					case "press":
						Engine.Press(Enum.Parse<KeyCode>(words[1]));
						break;
					case "release":
						Engine.Release(Enum.Parse<KeyCode>(words[1]));
						break;
					case "wait":
						// Runs Math.Round(seconds * 60) frames, so 'wait 0.5' is 30, with no extra
						// step after.
						Engine.Run(float.Parse(words[1], CultureInfo.InvariantCulture));
						return;
					default:
						GameObject target = GameObject.Find(words[0]);
						if (!target || words.Length < 2)
						{
							Console.WriteLine("no object or method: " + line);
							return;
						}
						object arg = null;
						if (words.Length > 2)
						{
							// An integer is passed as an int; any other word names an object whose
							// Collider, or null, is passed.
							arg = int.TryParse(words[2], out int number) ? (object)number : GameObject.Find(words[2])?.GetComponent<Collider>();
						}
						// Runs in the current frame on every script of the target that has the
						// method.
						target.SendMessage(words[1], arg);
						return;
				}
				// A tap or key reaches the scripts in the next frame.
				Engine.Step();
			});
			Show(menu);
		}
	}
}
