using System;
using System.Collections.Generic;
using System.Reflection;
using Galnovia.IAPs;
using Galnovia.Interfaces;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

// PurchaseProduct prices and IAPsManagerEditor's simulated store.
public class PurchaseProductTests
{
    [Theory]
    [InlineData("€1,99", 1.99f)]      // comma as point, leading symbol skipped
    [InlineData("1.234,50", 1.234f)]  // a second point ends the number
    [InlineData(".5 zł", 5f)]         // a point before the first digit is skipped
    [InlineData("3.", 3f)]            // trailing point
    [InlineData("USD", -1f)]          // no digits
    public void String2Float_ReadsTheFirstNumber(string text, float expected)
    {
        Assert.Equal(expected, PurchaseProduct.PriceData.String2Float(text), 4);
    }

    // As PurchaseController does: the clone gets the store price, the original shows it too; no item resets it.
    [Fact]
    public void Clone_SharesThePriceThatSetPriceWrites()
    {
        var product = new PurchaseProduct();
        product.SetProduct("ios.sub", "android.sub", "Sub", false);
        var clone = product.Clone();

        clone.SetPrice(new StoreItemVO { price = "€4,99", formattedPrice = "4,99 €", currencyCode = "EUR", currencySymbol = "€" });

        Assert.Equal(4.99f, product.Price.Value, 4);
        Assert.Equal("4,99 €", product.Price.FormattedStringValue);
        Assert.Equal("EUR", product.Price.CurrencyCode);

        product.SetPrice(null);
        Assert.Equal("BUY", clone.Price.FormattedStringValue);
        Assert.Equal(int.MaxValue, clone.Price.Value);
    }
}

public class IAPsManagerTests
{
    class Host : MonoBehaviour, ICoroutable { }

    const string SUB = "sub.monthly", COIN = "coins", GEM = "gems";

    // The manager's static instance outlives a world reset.
    static T NewManager<T>(Func<IAPsManager> get) where T : IAPsManager
    {
        typeof(IAPsManager).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        return (T)get();
    }

    static ICoroutable NewHost() => new GameObject("iap host").AddComponent<Host>();

    static List<ProductVO> Ids(params string[] ids) => new List<string>(ids).ConvertAll(id => new ProductVO(id, id != GEM && id != SUB));

    class Events
    {
        public readonly List<string> Log = new List<string>();
        public List<StoreItemVO> Items;
        public IAPTransactionData Data;

        public Events(IAPsManager m)
        {
            m.initializeSuccessEvent += () => Log.Add("init");
            m.initializeFailEvent += e => Log.Add("initFail:" + e);
            m.availableProductsReceivedEvent += l => { Items = l; Log.Add("products"); };
            m.availableProductsFailedEvent += e => Log.Add("productsFail:" + e);
            m.purchaseSuccessEvent += (id, d) => { Data = d; Log.Add("bought:" + id); };
            m.purchaseFailedEvent += (e, id, d) => { Data = d; Log.Add("buyFail:" + id + ":" + e); };
            m.productRestoredEvent += (id, d) => { Data = d; Log.Add("restored:" + id); };
            m.restoreFailedEvent += e => Log.Add("restoreFail:" + e);
        }
    }

    static (IAPsManager, Events) Started(params string[] priced)
    {
        foreach (string id in priced) StandInStore.SetPrice(id, "$1.99");
        var m = NewManager<IAPsManager>(IAPsManagerAndroid.GetInstance);
        var ev = new Events(m);
        Assert.True(m.Initialize(NewHost(), Ids(COIN, GEM), Ids(SUB)));
        EngineHost.Step(1 / 30f);
        return (m, ev);
    }

    // As PurchaseController does: initialize, then buy a subscription the player pays for.
    [Fact]
    public void Android_InitializeThenApprovedPurchase_Succeeds()
    {
        Fresh.World();
        var (m, ev) = Started(SUB);

        StandInStore.ApproveNextPurchase();
        Assert.True(m.PurchaseProduct(SUB, false, "shop", "tap"));
        EngineHost.Step(1 / 30f);

        Assert.Equal(new[] { "init", "bought:" + SUB }, ev.Log);
        Assert.Equal("shop", ev.Data.transactionSource);
        Assert.Contains("\"productId\":\"" + SUB + "\"", ev.Data.receipt);
        Assert.False(string.IsNullOrEmpty(ev.Data.receiptSignature));
        Assert.Equal(ev.Data.transactionID, ev.Data.orderID);
        Assert.True(m.GetSubscriptionExpirationDate(SUB) > DateTime.UtcNow);
    }

    // Before initialization: offline calls get the connection error, online ones the not-initialized error.
    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void Android_BeforeInitialization_CallsAreRefused(bool offline)
    {
        Fresh.World();
        var m = NewManager<IAPsManager>(IAPsManagerAndroid.GetInstance);
        var ev = new Events(m);
        if (offline) Application.internetReachability = NetworkReachability.NotReachable;

        Assert.False(m.PurchaseProduct(COIN, true, "s", "r"));
        Assert.False(m.GetAvailableProducts());
        Assert.Equal(default, m.GetSubscriptionExpirationDate(SUB));
        Assert.Equal(!offline, m.Initialize(NewHost(), Ids(COIN), null));

        string net = IAPsManager.Error.INTERNET_NOT_REACHABLE;
        Assert.Equal(offline
            ? new[] { "buyFail:coins:" + net, "productsFail:" + net, "initFail:" + net }
            : new[] { "buyFail:coins:" + IAPsManager.Error.IAPS_UNINITIALIZED, "productsFail:No products available yet. IAPs not initialized." },
            ev.Log);
        Assert.Equal("s", ev.Data.transactionSource);
    }

    // A products query made while the store starts is answered once it is ready (only products on sale)
    // or failed with the initialization error; a repeated Initialize starts nothing new.
    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void Android_ProductsQueryDuringInitialization_IsAnsweredByItsOutcome(bool anyPriced)
    {
        Fresh.World();
        if (anyPriced) StandInStore.SetPrice(GEM, "0,99 €", "EUR");
        var m = NewManager<IAPsManager>(IAPsManagerAndroid.GetInstance);
        var ev = new Events(m);

        Assert.True(m.Initialize(NewHost(), Ids(COIN, GEM), Ids(SUB)));
        Assert.True(m.GetAvailableProducts());
        Assert.True(m.Initialize(NewHost(), Ids(COIN), null));
        EngineHost.Run(0.2f);

        Assert.Single(StandInLog.Entries.FindAll(e => e.StartsWith("Store: initialize coins")));
        Assert.Equal(anyPriced, m.IsInitialized);
        if (anyPriced)
        {
            Assert.Equal(new[] { "init", "products" }, ev.Log);
            var item = Assert.Single(ev.Items);
            Assert.Equal((GEM, "0,99 €", "EUR"), (item.itemID, item.price, item.currencyCode));
        }
        else
        {
            string e = IAPsManager.Error.NO_PRODUCTS_AVAILABLE;
            Assert.Equal(new[] { "initFail:" + e, "productsFail:" + e }, ev.Log);
        }
    }

    // After initialization: an unsold product, a second purchase while one runs and a declined one fail;
    // each failure clears the way for the next purchase.
    [Fact]
    public void Android_PurchaseGuardsAndDecline_ReportFailuresAndFreeTheNextPurchase()
    {
        Fresh.World();
        var (m, ev) = Started(COIN);

        Assert.False(m.PurchaseProduct(GEM, true, "shop"));
        Assert.Equal("shop", ev.Data.transactionSource);
        Assert.True(m.PurchaseProduct(COIN, true, "shop"));
        Assert.False(m.PurchaseProduct(COIN));
        EngineHost.Step(1 / 30f);
        Assert.True(m.PurchaseProduct(COIN));

        Assert.Equal(new[] { "init", "buyFail:gems:" + IAPsManager.Error.PRODUCT_NOT_AVAILABLE,
            "buyFail:coins:" + IAPsManager.Error.ANOTERR_PURCHASE_PENDING,
            "buyFail:coins:" + IAPsManager.Error.PURCHASE_CANCELED }, ev.Log);
        Assert.Equal("shop", ev.Data.transactionSource);
    }

    // An owned product the store hands to a new install is a restore, not a purchase; the subscription
    // counts from its stored receipt; an explicit restore is refused on Android.
    [Fact]
    public void Android_OwnedProductAtInitialization_IsRestored()
    {
        Fresh.World();
        var (m, _) = Started(SUB);
        StandInStore.ApproveNextPurchase();
        m.PurchaseProduct(SUB, false);
        EngineHost.Step(1 / 30f);

        EngineHost.Reset(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "voxeltests", Guid.NewGuid().ToString("N")));
        var (again, ev) = Started();
        again.RestoreProducts();

        Assert.Equal(new[] { "init", "restored:" + SUB, "restoreFail:All products will be restored during next initialization" }, ev.Log);
        Assert.Equal("undefined", ev.Data.transactionSource);
        Assert.True(again.GetSubscriptionExpirationDate(SUB) > DateTime.UtcNow);
        Assert.Equal(default, again.GetSubscriptionExpirationDate("other.sub"));
    }

    // A receipt the validator rejects fails the purchase it answers, or the restore when none is pending;
    // the transaction is completed either way.
    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void Android_ForgedReceipt_FailsVerification(bool pending)
    {
        Fresh.World();
        var (m, ev) = Started(COIN);
        if (pending) m.PurchaseProduct(COIN, true, "shop");

        var result = m.ProcessPurchase(Forged(COIN));

        Assert.Equal(PurchaseProcessingResult.Complete, result);
        string e = IAPsManager.Error.IAP_VERIFICATION_ERROR;
        Assert.Equal(pending ? "buyFail:coins:" + e : "restoreFail:" + e, ev.Log[ev.Log.Count - 1]);
        if (pending)
        {
            Assert.Equal(("shop", "{}", "sig"), (ev.Data.transactionSource, ev.Data.receipt, ev.Data.receiptSignature));
            Assert.True(m.PurchaseProduct(COIN)); // the in-progress flag was cleared
        }
    }

    // A purchase event carrying a receipt the store never issued (built through the stand-in's internals).
    static PurchaseEventArgs Forged(string id)
    {
        const BindingFlags any = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance;
        object Make(Type t, params object[] args) => Activator.CreateInstance(t, any, null, args, null);
        var definition = Make(typeof(ProductDefinition), id, ProductType.Consumable);
        var product = (Product)Make(typeof(Product), definition, Make(typeof(ProductMetadata), "$1", "USD"), true);
        typeof(Product).GetProperty("receipt").SetValue(product,
            "{\"Store\":\"GooglePlay\",\"TransactionID\":\"t1\",\"Payload\":\"{\\\"json\\\":\\\"{}\\\",\\\"signature\\\":\\\"sig\\\"}\"}");
        typeof(Product).GetProperty("transactionID").SetValue(product, "t1");
        return (PurchaseEventArgs)Make(typeof(PurchaseEventArgs), product);
    }

    // As the splash does, but the store cannot start (nothing on sale yet): the controller's next request starts it
    // again, and then it sells.
    [Fact]
    public void Controller_FailedStart_IsRetriedByTheNextRequest()
    {
        Fresh.World();
        NewManager<IAPsManager>(() => null);
        var go = new GameObject("Purchases");
        go.SetActive(false);
        var controller = go.AddComponent<PurchaseController>();
        var sub = new PurchaseProduct();
        sub.SetProduct(SUB, SUB, "Sub", false);
        EngineHost.SetField(controller, "_Products", new List<PurchaseProduct>());
        EngineHost.SetField(controller, "_Subscriptions", new List<PurchaseProduct> { sub });
        go.SetActive(true);
        EngineHost.Step(1 / 30f);
        Assert.False(controller.IsInitialized());

        StandInStore.SetPrice(SUB, "$1.99");
        controller.RequestAvailableProducts();
        EngineHost.Step(1 / 30f);
        Assert.True(controller.IsInitialized());
    }

    // The editor store: succeeds after its delays with numbered fake prices, one purchase at a time.
    [Fact]
    public void Editor_SimulatedStore_InitializesListsAndSellsAfterDelays()
    {
        Fresh.World();
        var m = NewManager<IAPsManager>(IAPsManagerEditor.GetInstance);
        var ev = new Events(m);

        Assert.False(m.PurchaseProduct(COIN));
        Assert.False(m.GetAvailableProducts());
        Assert.True(m.Initialize(NewHost(), Ids(COIN, GEM), Ids(SUB)));
        Assert.True(m.GetAvailableProducts());
        EngineHost.Run(1.9f);
        Assert.False(m.IsInitialized);
        EngineHost.Run(0.2f);

        Assert.Equal(new[] { "coins", "gems" }, ev.Items.ConvertAll(i => i.itemID));
        Assert.Equal(("2", "2.x", "USD", "$"), (ev.Items[1].price, ev.Items[1].formattedPrice, ev.Items[1].currencyCode, ev.Items[1].currencySymbol));

        Assert.True(m.PurchaseProduct(GEM, false, "shop", "tap"));
        Assert.False(m.PurchaseProduct(COIN));
        EngineHost.Run(2.1f);
        Assert.True(m.PurchaseProduct(COIN));

        Assert.Equal(new[] { "buyFail:coins:Can't purchase any products. IAPs not initialized yet.",
            "productsFail:No products available yet. IAPs not initialized.", "init", "products",
            "buyFail:coins:You need to wait till another purchase finish.", "bought:gems" }, ev.Log);
        Assert.Equal(("shop", "tap", "sampleTransactionID", "sampleReceipt", "sampleSignature"),
            (ev.Data.transactionSource, ev.Data.transactionReason, ev.Data.transactionID, ev.Data.receipt, ev.Data.receiptSignature));
        Assert.True(m.GetSubscriptionExpirationDate("any") > DateTime.UtcNow);
    }
}
