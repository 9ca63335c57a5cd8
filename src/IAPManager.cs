/*
 * Connects the game's five coin packs to the Android billing client: it registers the products,
 * connects, and once setup succeeds loads product details and consumes any packs still owned. A
 * purchase runs from purchase to the OnProductPurchased callback to consume. Coins are only added
 * in the OnProductConsumed callback, which updates both LevelManager and PlayerPrefs. All state is
 * static, so products, listeners and the connection are set up at most once per process, however
 * many instances run Awake. isInited turns true only after both the connection and the product
 * retrieval succeed.
 */
using UnityEngine;

public class IAPManager : MonoBehaviour
{
    /// <summary>
    /// These IDs are passed to the billing client and matched again against purchase.SKU in the
    /// callbacks, so a mismatch makes the switches fall through without consuming or granting
    /// anything.
    /// </summary>
    public const string COINS_25K = "coins_25k";
    public const string COINS_50K = "coins_50k";
    public const string COINS_100K = "coins_100k";
    public const string COINS_250K = "coins_250k";
    public const string COINS_500K = "coins_500k";

    private const string LICENSE_KEY = "YOUR_GOOGLE_PLAY_LICENSE_KEY";

    /// <summary>
    /// Guards init so products are added, the three handlers subscribed and Connect called at most
    /// once; it is set only after Connect returns.
    /// </summary>
    private static bool ListnersAdded;
    /// <summary>
    /// Set only by OnRetrieveProductsFinised on success; if connection or retrieval fails it stays
    /// false for the session, because the guard stops init from running again.
    /// </summary>
    private static bool _isInited = false;

    public static bool isInited
    {
        get
        {
            return _isInited;
        }
    }

    void Awake()
    {
        init();
    }

    /// <summary>
    /// Products are registered and handlers subscribed before Connect, so they are in place for
    /// whatever the connection reports.
    /// </summary>
    public static void init()
    {
        if (ListnersAdded)
            return;


        AndroidInAppPurchaseManager.Client.AddProduct(COINS_25K);
        AndroidInAppPurchaseManager.Client.AddProduct(COINS_50K);
        AndroidInAppPurchaseManager.Client.AddProduct(COINS_100K);
        AndroidInAppPurchaseManager.Client.AddProduct(COINS_250K);
        AndroidInAppPurchaseManager.Client.AddProduct(COINS_500K);

        AndroidInAppPurchaseManager.ActionProductPurchased += OnProductPurchased;
        AndroidInAppPurchaseManager.ActionProductConsumed += OnProductConsumed;
        AndroidInAppPurchaseManager.ActionBillingSetupFinished += OnBillingConnected;

        AndroidInAppPurchaseManager.Client.Connect(LICENSE_KEY);
        ListnersAdded = true;
    }

    /// <summary>
    /// Only starts the purchase; no coins are granted here, and the result arrives later through
    /// OnProductPurchased.
    /// </summary>
    public static void purchase(string SKU)
    {
        AndroidInAppPurchaseManager.Client.Purchase(SKU);
    }

    /// <summary>
    /// Runs after a successful purchase and for packs found owned at startup; it requests the
    /// consume, then at once writes the AdsRemoved flag and hides the banner, before the consume
    /// result is known.
    /// </summary>
    public static void consume(string SKU)
    {
        AndroidInAppPurchaseManager.Client.Consume(SKU);
        PlayerPrefs.SetInt("AdsRemoved", 1);
        FindObjectOfType<AndroidAdMobBanner>().HideBanner();
    }

    /// <summary>
    /// UI entry point that maps a button index to a pack, 0 for 25k up to 4 for 500k; any other
    /// index does nothing.
    /// </summary>
    public void Purchase(int SKUIndex)
    {
        switch(SKUIndex)
        {
            case 0:
                purchase(COINS_25K);
                break;
            case 1:
                purchase(COINS_50K);
                break;
            case 2:
                purchase(COINS_100K);
                break;
            case 3:
                purchase(COINS_250K);
                break;
            case 4:
                purchase(COINS_500K);
                break;
        }
    }

    /// <summary>
    /// Consuming the bought pack is what leads OnProductConsumed to grant its coins; an unknown SKU
    /// is ignored.
    /// </summary>
    private static void OnProcessingPurchasedProduct(GooglePurchaseTemplate purchase)
    {
        switch (purchase.SKU)
        {
            case COINS_25K:
                consume(COINS_25K);
                break;
            case COINS_50K:
                consume(COINS_50K);
                break;
            case COINS_100K:
                consume(COINS_100K);
                break;
            case COINS_250K:
                consume(COINS_250K);
                break;
            case COINS_500K:
                consume(COINS_500K);
                break;
        }
    }

    /// <summary>
    /// Writes the new sum to PlayerPrefs and reads it back into LevelManager so both hold the same
    /// value; e.g. 10000 coins plus the 50k pack stores and shows 60000. A LevelManager must exist
    /// in the scene when this runs.
    /// </summary>
    private static void OnProcessingConsumeProduct(GooglePurchaseTemplate purchase)
    {
        switch (purchase.SKU)
        {
            case COINS_25K:
                PlayerPrefs.SetInt("PlayerCoins", LevelManager.Instance.playerCoins +  25000);
                LevelManager.Instance.playerCoins = PlayerPrefs.GetInt("PlayerCoins");
                break;
            case COINS_50K:
                PlayerPrefs.SetInt("PlayerCoins", LevelManager.Instance.playerCoins +  50000);
                LevelManager.Instance.playerCoins = PlayerPrefs.GetInt("PlayerCoins");
                break;
            case COINS_100K:
                PlayerPrefs.SetInt("PlayerCoins", LevelManager.Instance.playerCoins +  100000);
                LevelManager.Instance.playerCoins = PlayerPrefs.GetInt("PlayerCoins");
                break;
            case COINS_250K:
                PlayerPrefs.SetInt("PlayerCoins", LevelManager.Instance.playerCoins +  250000);
                LevelManager.Instance.playerCoins = PlayerPrefs.GetInt("PlayerCoins");
                break;
            case COINS_500K:
                PlayerPrefs.SetInt("PlayerCoins", LevelManager.Instance.playerCoins +  500000);
                LevelManager.Instance.playerCoins = PlayerPrefs.GetInt("PlayerCoins");
                break;
        }
    }

    /// <summary>
    /// A successful purchase moves on to consuming; a failure shows a native dialog with the
    /// response code and message. Both cases are logged.
    /// </summary>
    private static void OnProductPurchased(BillingResult result)
    {
        if (result.IsSuccess)
        {
            OnProcessingPurchasedProduct(result.Purchase);
        }
        else
        {
            AndroidMessage.Create("Product Purchase Failed", result.Response.ToString() + " " + result.Message);
        }
        Debug.Log("Purchased Responce: " + result.Response.ToString() + " " + result.Message);
    }

    private static void OnProductConsumed(BillingResult result)
    {
        if (result.IsSuccess)
        {
            OnProcessingConsumeProduct(result.Purchase);
        }
        else
        {
            AndroidMessage.Create("Product Consume Failed", result.Response.ToString() + " " + result.Message);
        }
        Debug.Log("Consume Response: " + result.Response.ToString() + " " + result.Message);
    }

    /// <summary>
    /// Unsubscribes itself first, so it runs at most once. Product details are requested only on
    /// success, and the finish handler is subscribed before the request is made.
    /// </summary>
    private static void OnBillingConnected(BillingResult result)
    {
        AndroidInAppPurchaseManager.ActionBillingSetupFinished -= OnBillingConnected;

        if (result.IsSuccess)
        {
            AndroidInAppPurchaseManager.ActionRetrieveProducsFinished += OnRetrieveProductsFinised;
            AndroidInAppPurchaseManager.Client.RetrieveProducDetails();
        }

        Debug.Log("Connection Responce: " + result.Response.ToString() + " " + result.Message);
    }

    /// <summary>
    /// On success it processes the inventory before setting isInited, so anyone who sees isInited
    /// true finds the consumes already requested.
    /// </summary>
    private static void OnRetrieveProductsFinised(BillingResult result)
    {
        AndroidInAppPurchaseManager.ActionRetrieveProducsFinished -= OnRetrieveProductsFinised;
        if (result.IsSuccess)
        {
            UpdateStoreData();
            _isInited = true;
        }
    }

    /// <summary>
    /// Logs each loaded product, then consumes every pack the inventory still reports as purchased.
    /// A purchase whose consume never completed is therefore granted now, through
    /// OnProductConsumed.
    /// </summary>
    private static void UpdateStoreData()
    {
        foreach (GoogleProductTemplate template in AndroidInAppPurchaseManager.Client.Inventory.Products)
        {
            Debug.Log("Loaded product: " + template.Title);
        }

        if (AndroidInAppPurchaseManager.Client.Inventory.IsProductPurchased(COINS_25K))
        {
            consume(COINS_25K);
        }

        if (AndroidInAppPurchaseManager.Client.Inventory.IsProductPurchased(COINS_50K))
        {
            consume(COINS_50K);
        }

        if (AndroidInAppPurchaseManager.Client.Inventory.IsProductPurchased(COINS_100K))
        {
            consume(COINS_100K);
        }

        if (AndroidInAppPurchaseManager.Client.Inventory.IsProductPurchased(COINS_250K))
        {
            consume(COINS_250K);
        }

        if (AndroidInAppPurchaseManager.Client.Inventory.IsProductPurchased(COINS_500K))
        {
            consume(COINS_500K);
        }
    }
}
