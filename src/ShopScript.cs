/*
 * Sets up Unity IAP once for three product ids and acts as the store's listener. The first Awake
 * starts initialization, and OnInitialized keeps the controller in a static field shared by later
 * instances. ProcessPurchase passes each bought id to Deliver and then reports it complete. Until
 * the controller exists, Buy only logs and GetPrecioOferta returns an empty string.
 */
using UnityEngine;
using UnityEngine.Purchasing;

// The in-app shop over the store: the offer's price, and the remove-ads and premium roulette purchases.
public class ShopScript : MonoBehaviour, IStoreListener
{
    const string Offer = "offer";
    const string NoAds = "no_ads";
    const string Roulette = "premium_roulette";

    static IStoreController store;

    void Awake()
    {
        // The controller is static, so once one instance has it, later instances skip
        // initializing.
        if (store != null)
            return;
        ConfigurationBuilder builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
        builder.AddProduct(Offer, ProductType.Consumable);
        builder.AddProduct(NoAds, ProductType.NonConsumable);
        builder.AddProduct(Roulette, ProductType.Consumable);
        UnityPurchasing.Initialize(this, builder);
    }

    public static string GetPrecioOferta()
    {
        Product offer = store == null ? null : store.products.WithID(Offer);
        return offer == null ? "" : offer.metadata.localizedPriceString;
    }

    public void BuyNoAds()
    {
        Buy(NoAds);
    }

    public void BuyRoulette()
    {
        Buy(Roulette);
    }

    void Buy(string id)
    {
        if (store != null)
            store.InitiatePurchase(id);
        else
            Debug.Log("The store is not available");
    }

    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        store = controller;
    }

    public void OnInitializeFailed(InitializationFailureReason error)
    {
        Debug.Log("Store init failed: " + error);
    }

    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
    {
        Deliver(e.purchasedProduct.definition.id);
        // Complete is returned after Deliver has run, so the store treats the purchase as
        // finished.
        return PurchaseProcessingResult.Complete;
    }

    // What a paid purchase of the product gives.
    void Deliver(string id)
    {
        if (id == NoAds)
        {
            // The flag is saved on the device first, then the panel closes. UpdateUserData sends
            // the profile up only when signed in.
            DataSaveManager.AdsOff = true;
            DataSaveManager.SaveData();
            TopPannelInfo.CloseRemoveAds();
            PlayerDataUpdater.UpdateUserData();
        }
        else if (id == Roulette)
            RouletteScript.Instance.PremiumPurchaseDone();
    }

    public void OnPurchaseFailed(Product product, PurchaseFailureReason reason)
    {
        Debug.Log("Purchase of " + product.definition.id + " failed: " + reason);
    }
}
