// Stand-in for Unity Ads, not the service: no ad network is reached. An ad "shows" for one second of game
// time and always finishes.
using System;
using System.Collections;

namespace UnityEngine.Advertisements
{
	public enum ShowResult
	{
		Finished
	}
	
	public class ShowOptions
	{
		public Action<ShowResult> resultCallback;
	}
	
	public static class Advertisement
	{
		static bool initialized;
		internal static float showingUntil = -1;
		
		public static bool isSupported => true;
		public static bool isShowing => Time.time < showingUntil;
		
		public static void Initialize(string gameId, bool testMode)
		{
			initialized = true;
			Debug.Log("Unity Ads initialised: " + gameId);
		}
		
		public static bool IsReady(string placement) => initialized;
		
		public static void Show(string placement, ShowOptions options)
		{
			Debug.Log("ad shown");
			showingUntil = Time.time + 1;
			Engine.StartCoroutine(null, Finish(options), null);
		}
		
		static IEnumerator Finish(ShowOptions options)
		{
			yield return new WaitForSeconds(1);
			options.resultCallback(ShowResult.Finished);
		}
	}
}
