/*
 * Native ad kinds that can be requested; custom templates are the only kind.
 */
using GoogleMobileAds.Common;
using UnityEngine;

namespace GoogleMobileAds.Api
{
    public enum NativeAdType
    {
        CustomTemplate
    }

}
