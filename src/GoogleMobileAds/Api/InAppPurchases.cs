/*
 * Purchase-handling contracts for Google Mobile Ads. A custom processor gets each purchase and
 * records a PurchaseResolutionType on it. A default processor supplies a public key, checks SKUs
 * and receives completed results to finish.
 */
using System;

namespace GoogleMobileAds.Api
{
    public interface ICustomInAppPurchaseProcessor
    {
        void ProcessInAppPurchase(ICustomInAppPurchase purchase);
    }

    public interface ICustomInAppPurchase
    {
        String ProductId { get; }
        void RecordResolution(PurchaseResolutionType resolution);
    }

    public interface IDefaultInAppPurchaseProcessor
    {
        string AndroidPublicKey { get; }

        void ProcessCompletedInAppPurchase(IInAppPurchaseResult result);

        bool IsValidPurchase(string sku);
    }

    public interface IInAppPurchaseResult
    {
        string ProductId { get; }

        void FinishPurchase();
    }
}
