// Stand-in for the AdMob Android plug-in and its ad service, which are not here: the banner is
// only logged, shown and removed.
using UnityEngine;

public enum AdMobAndroidAd { Banner }
public enum AdMobAdPlacement { TopCenter }

public static class AdMobAndroid {
	public static void createBanner(string adUnitId, AdMobAndroidAd adType, AdMobAdPlacement placement) {
		Debug.Log("Ad banner shown: " + adUnitId + " " + adType + " at " + placement);
	}

	public static void destroyBanner() {
		Debug.Log("Ad banner removed");
	}
}
