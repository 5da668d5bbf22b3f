// Stand-in for the AdMob Android plugin, not the service: no ad is fetched. A banner and an interstitial
// are flags, each call prints one line, and a banner arrives (receivedAdEvent) on the next frame.
using System;
using System.Collections;
using UnityEngine;

public enum AdMobAndroidAd
{
	smartBanner
}

public enum AdMobAdPlacement
{
	BottomCenter
}

public static class AdMobAndroidManager
{
	public static event Action receivedAdEvent;
	
	internal static IEnumerator Arrive()
	{
		yield return null;
		if (AdMobAndroid.banner)
		{
			receivedAdEvent?.Invoke();
		}
	}
}

public static class AdMobAndroid
{
	internal static bool banner;
	internal static bool interstitial;
	
	public static void createBanner(string adUnitId, AdMobAndroidAd type, AdMobAdPlacement placement)
	{
		banner = true;
		Debug.Log("banner up");
		Engine.StartCoroutine(null, AdMobAndroidManager.Arrive(), null);
	}
	
	public static void destroyBanner()
	{
		if (banner)
		{
			Debug.Log("banner down");
		}
		banner = false;
	}
	
	public static void requestInterstital(string adUnitId)
	{
		interstitial = true;
		Debug.Log("interstitial loaded");
	}
	
	public static bool isInterstitalReady() => interstitial;
	
	public static void displayInterstital()
	{
		interstitial = false;
		Debug.Log("interstitial shown");
	}
}
