// Stand-in for the Android plug-in (billing, ads, dialogs). The billing connects and loads the product
// details, but nothing is paid: Purchase fails unless a test's own call to MarkPaid has paid for that
// product. The banner and the dialog show nothing; the dialog prints its title and message.
using System;
using System.Collections.Generic;
using UnityEngine;

public class AndroidInAppPurchaseManager
{
    public static readonly AndroidInAppPurchaseManager Client = new AndroidInAppPurchaseManager();

    public static event Action<BillingResult> ActionBillingSetupFinished, ActionRetrieveProducsFinished, ActionProductPurchased, ActionProductConsumed;

    public AndroidInventory Inventory = new AndroidInventory();
    List<string> skus = new List<string>();
    HashSet<string> paid = new HashSet<string>();

    public void AddProduct(string SKU) => skus.Add(SKU);

    public void Connect(string base64EncodedPublicKey) => ActionBillingSetupFinished?.Invoke(new BillingResult(0, "Billing connected"));

    public void RetrieveProducDetails()
    {
        Inventory.Products.Clear();
        skus.ForEach(sku => Inventory.Products.Add(new GoogleProductTemplate { Title = sku }));
        ActionRetrieveProducsFinished?.Invoke(new BillingResult(0, "Product details loaded"));
    }

    // Only tests call this: it stands for the player paying for one purchase of that product.
    public void MarkPaid(string SKU) => paid.Add(SKU);

    public void Purchase(string SKU)
    {
        if (!paid.Remove(SKU))
        {
            ActionProductPurchased?.Invoke(new BillingResult(1, "Not paid"));
            return;
        }
        Inventory.owned.Add(SKU);
        ActionProductPurchased?.Invoke(new BillingResult(0, "Purchased", SKU));
    }

    public void Consume(string SKU)
    {
        bool owned = Inventory.owned.Remove(SKU);
        ActionProductConsumed?.Invoke(owned ? new BillingResult(0, "Consumed", SKU) : new BillingResult(8, "Item not owned"));
    }
}

public class AndroidInventory
{
    public List<GoogleProductTemplate> Products = new List<GoogleProductTemplate>();
    internal HashSet<string> owned = new HashSet<string>();

    public bool IsProductPurchased(string SKU) => owned.Contains(SKU);
}

public class BillingResult
{
    public int Response;
    public string Message;
    public GooglePurchaseTemplate Purchase;

    public BillingResult(int response, string message, string SKU = null)
    {
        Response = response;
        Message = message;
        Purchase = new GooglePurchaseTemplate { SKU = SKU };
    }

    public bool IsSuccess => Response == 0;
}

public class GooglePurchaseTemplate { public string SKU; }
public class GoogleProductTemplate { public string Title; }

public class AndroidMessage
{
    public static void Create(string title, string message) => Console.WriteLine(title + ": " + message);
}

public class AndroidAdMobBanner : MonoBehaviour
{
    public bool IsVisible = true;
    public void HideBanner() => IsVisible = false;
}
