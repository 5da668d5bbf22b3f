/*
 * Opens a store or publisher page chosen by the Platform value set on the component, so one button
 * script serves every build target.
 */
using UnityEngine;

public class MoreGamesButton : MonoBehaviour {

	public enum Platforms
	{
		GooglePlay,
		Amazon,
		iTunes,
		WebPlayer,
		WindowsPhone
	}
	
	public Platforms Platform;
	
	public void OpenStore()
	{
		// Each of the five platforms opens its own address; the switch has no default case.
		switch (Platform)
		{
			case Platforms.Amazon:
				Application.OpenURL("amzn://apps/android?s=Example%20Publisher");
				break;
			case Platforms.GooglePlay:
				Application.OpenURL("https://play.google.com/store/apps/developer?id=Example+Publisher");
				break;
			case Platforms.iTunes:
				Application.OpenURL("https://itunes.apple.com/us/artist/example-publisher/id000000000");
				break;
			case Platforms.WebPlayer:
				Application.OpenURL("http://www.publisher.example/tag/unity");
				break;
			case Platforms.WindowsPhone:
				Application.OpenURL("http://www.windowsphone.com/en-GB/store/publishers?publisherId=Example%20Publisher");
				break;
		}
	}
}
