// Stand-ins for the AdMob (GoogleMobileAds.Api) and Chartboost plug-ins: no ad service is
// reached; an ad is logged as shown and the plug-ins' events are raised in their order.
using System;
using UnityEngine;

namespace GoogleMobileAds.Api
{
	public class AdRequest
	{
		public class Builder
		{
			public AdRequest Build() { return new AdRequest(); }
		}
	}

	public class AdFailedToLoadEventArgs : EventArgs
	{
		public string Message { get; set; }
	}

	// Only so the plug-in's client interfaces compile.
	public class AdSize { }
	public class CustomNativeEventArgs : EventArgs { }

	public class InterstitialAd
	{
		readonly string adUnitId;
		bool loaded;
		public event EventHandler<EventArgs> OnAdLoaded;
		public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
		public event EventHandler<EventArgs> OnAdOpening;
		public event EventHandler<EventArgs> OnAdClosed;
		public event EventHandler<EventArgs> OnAdLeavingApplication;

		public InterstitialAd(string adUnitId) { this.adUnitId = adUnitId; }
		/// <summary>
		/// Loading succeeds at once: OnAdLoaded is raised inside this call and OnAdFailedToLoad
		/// never is, whereas the AdMob plug-in loads from its service and reports the result later.
		/// </summary>
		public void LoadAd(AdRequest request)
		{
			loaded = true;
			if (OnAdLoaded != null) OnAdLoaded(this, EventArgs.Empty);
		}
		public bool IsLoaded() { return loaded; }
		public void Show()
		{
			Debug.Log("AdMob stand-in: interstitial " + adUnitId + " shown");
			loaded = false;
			if (OnAdOpening != null) OnAdOpening(this, EventArgs.Empty);
			if (OnAdClosed != null) OnAdClosed(this, EventArgs.Empty);
		}
	}
}

namespace ChartboostSDK
{
	public enum CBImpressionError { Internal, NoAdFound }

	public class CBLocation
	{
		readonly string name;
		CBLocation(string name) { this.name = name; }
		public static readonly CBLocation LevelStart = new CBLocation("Level Start");
		public override string ToString() { return name; }
	}

	public static class Chartboost
	{
		public static event Action<CBLocation, CBImpressionError> didFailToLoadInterstitial;
		public static event Action<CBLocation> didDismissInterstitial;
		public static event Action<CBLocation> didCloseInterstitial;
		public static event Action<CBLocation> didClickInterstitial;
		public static event Action<CBLocation> didCacheInterstitial;
		public static event Func<CBLocation, bool> shouldDisplayInterstitial;
		public static event Action<CBLocation> didDisplayInterstitial;

		public static void showInterstitial(CBLocation location)
		{
			if (shouldDisplayInterstitial != null && !shouldDisplayInterstitial(location)) return;
			Debug.Log("Chartboost stand-in: interstitial shown at " + location);
			if (didDisplayInterstitial != null) didDisplayInterstitial(location);
			if (didDismissInterstitial != null) didDismissInterstitial(location);
			if (didCloseInterstitial != null) didCloseInterstitial(location);
		}
	}
}
