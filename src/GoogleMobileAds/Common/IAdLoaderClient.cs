/*
 * Platform client contract for native ads: LoadAd starts a request, and the result arrives through
 * one of the two events.
 */
using GoogleMobileAds.Api;
using System;

namespace GoogleMobileAds.Common
{
    internal interface IAdLoaderClient
    {
        event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;

        event EventHandler<CustomNativeEventArgs>
                OnCustomNativeTemplateAdLoaded;

        void LoadAd(AdRequest request);
    }
}
