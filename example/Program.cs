// The start: does the engine's part for a store screen and no more. It builds a scene as the engine loads
// one, draws the inspector of the price label and the product buttons, runs frames, prints what the screen
// shows, clicks a product button and the restore button, and prints again. The engine, the editor and the
// store are the stand-ins in stubs/; the store answers unpaid, so the purchase fails and restores nothing.
using System;
using UnityEditor;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using WelbeVel.IAP;
using WelbeVel.IAP.Products;
using WelbeVel.IAP.SpecialOffers;
using WelbeVel.IAP.SpecialOffers.UI;
using WelbeVel.IAP.UI;
using WelbeVel.UI;

// Objects are built inactive and filled in as a scene loads them; Activate wakes them in this order.
T Build<T>(string name) where T : Component
{
    // AddComponent wakes a behaviour at once only on an active object, so deactivating first lets
    // the caller set fields such as ProductId before Awake, which IAPButton uses to look up its
    // product.
    GameObject gameObject = new GameObject(name);
    gameObject.SetActive(false);
    return gameObject.AddComponent<T>();
}
Text Label(string name) => new GameObject(name).AddComponent<Text>();

// The store reads these listings when it connects, inside IAPManager.Start on the first frame, so
// they must be in place by then; an unlisted ID would get an empty price, title and description.
FakeStore.List("coins_small", new ProductMetadata("$0.99", "Coins", "100 coins"));
FakeStore.List("coins_big", new ProductMetadata("$4.99", "Chest of coins", "1000 coins"));
FakeStore.List("no_ads", new ProductMetadata("$2.99", "No ads", "Removes the ads"));
FakeStore.List("coins_offer", new ProductMetadata("$1.99", "Offer: chest of coins", "1000 coins for less"));

IAPManager manager = Build<IAPManager>("IAPManager");
// coins_small, coins_big and coins_offer share the group coins, so GetProductGroup("coins")
// returns those three in this order; no_ads keeps the empty group.
manager.Products = new IAPProduct[]
{
    new DefaultProduct { ID = "coins_small", ProductGroup = "coins", Price = 0.99f, Sprite = new Sprite { name = "coins_small.png" } },
    new DefaultProduct { ID = "coins_big", ProductGroup = "coins", Price = 4.99f, Sprite = new Sprite { name = "coins_big.png" } },
    new DefaultProduct { ID = "no_ads", Price = 2.99f, Sprite = new Sprite { name = "no_ads.png" } },
    new SpecialOfferProduct { ID = "coins_offer", ProductGroup = "coins", Price = 1.99f, Discount = "-60%", Sprite = new Sprite { name = "offer.png" } },
};
// offer_all_day keeps StartHour 0 and EndHour 24, so every hour of the day falls in [0, 24) and
// the first Update raises OnNewOffer with true; offer_closed has EndHour 0, so no hour is below it
// and, since running starts false, its OnNewOffer never fires.
manager.SpecialOffers = new SpecialOfferBase[]
{
    new DailyOffer { ID = "offer_all_day", ProductId = "coins_offer" },
    new DailyOffer { ID = "offer_closed", ProductId = "coins_offer", EndHour = 0 },
};

IAPGetPrice priceLabel = Build<IAPGetPrice>("PriceLabel");
priceLabel.IAPProduct = "no_ads";
priceLabel.PriceText = Label("PriceLabel.Text");

T ProductButton<T>(string name, string productId) where T : IAPButtonDefault
{
    T button = Build<T>(name);
    button.ProductId = productId;
    button.ProductPurchaseState = ButtonState.DisableInteractable;
    button.PriceText = Label(name + ".Price");
    button.TitleText = Label(name + ".Title");
    button.DescriptionText = Label(name + ".Description");
    button.Image = new GameObject(name + ".Image").AddComponent<Image>();
    return button;
}
IAPButtonDefault noAdsButton = ProductButton<IAPButtonDefault>("NoAdsButton", "no_ads");

IAPButtonSpecialOffer coinsButton = ProductButton<IAPButtonSpecialOffer>("CoinsButton", "coins_small");
coinsButton.TimerText = Label("CoinsButton.Timer");
coinsButton.TimerObject = coinsButton.TimerText.gameObject;
coinsButton.DefaultPrice = Label("CoinsButton.FullPrice");
coinsButton.DefaultPriceGameObject = coinsButton.DefaultPrice.gameObject;
coinsButton.DiscountText = Label("CoinsButton.Discount");
coinsButton.DiscountGameObject = coinsButton.DiscountText.gameObject;

IAPButtonCurrentSpecialOffer OfferButton(string name, string offerId)
{
    // ProductId here carries a special-offer ID from the manager's SpecialOffers, not a product
    // ID.
    IAPButtonCurrentSpecialOffer button = ProductButton<IAPButtonCurrentSpecialOffer>(name, offerId);
    button.ProductPurchaseState = ButtonState.DisableObject;
    button.TimerText = Label(name + ".Timer");
    button.TimerObject = button.TimerText.gameObject;
    button.DiscountText = Label(name + ".Discount");
    button.DiscountGameObject = button.DiscountText.gameObject;
    button.SpecialOfferGameObject = new GameObject(name + ".Panel");
    return button;
}
IAPButtonCurrentSpecialOffer allDayButton = OfferButton("AllDayOfferButton", "offer_all_day");
IAPButtonCurrentSpecialOffer closedButton = OfferButton("ClosedOfferButton", "offer_closed");

IAPButtonRestorePurchases RestoreButton(string name, bool disableIfNotIOS)
{
    // The UIButton is added on the still inactive object, so both components wake together when it
    // is activated.
    IAPButtonRestorePurchases button = Build<UIButton>(name).gameObject.AddComponent<IAPButtonRestorePurchases>();
    button.DisableIfNotIOS = disableIfNotIOS;
    return button;
}
// Application.platform keeps its default LinuxPlayer, so the two restore buttons differ only in
// DisableIfNotIOS.
IAPButtonRestorePurchases restoreButton = RestoreButton("RestoreButton", false);
IAPButtonRestorePurchases iosRestoreButton = RestoreButton("RestoreButtonIOSOnly", true);

// The manager comes first: each button's Awake reaches IAPManager.Instance, which finds the
// manager only on an active object. Each object runs Awake then OnEnable here; Start waits for the
// first frame.
Component[] scene = { manager, priceLabel, noAdsButton, coinsButton, allDayButton, closedButton, restoreButton, iosRestoreButton };
foreach (Component component in scene)
    component.gameObject.SetActive(true);

Console.WriteLine("== Inspector (the price label's dropdown is set to coins_big) ==");
// Only the next popup takes Pick, which then resets, so later dropdowns keep their value. The
// drawing follows activation because the drawer finds the manager by FindObjectOfType, which skips
// inactive objects; any Awake has already read the IDs set above.
EditorGUI.Pick = "coins_big";
foreach (Component component in new Component[] { priceLabel, noAdsButton, coinsButton, allDayButton, closedButton })
    Inspector.Draw(component);

void Print(string heading)
{
    Console.WriteLine("== " + heading + " ==");
    Console.WriteLine($"PriceLabel: {priceLabel.PriceText.text}");
    foreach (IAPButtonDefault button in new IAPButtonDefault[] { noAdsButton, coinsButton, allDayButton, closedButton })
        Console.WriteLine($"{button.gameObject.name}: active={button.gameObject.activeSelf} interactable={button.GetComponent<UIButton>().Interactable} "
            + $"price={button.PriceText.text} title={button.TitleText.text} description={button.DescriptionText.text} sprite={button.Image.sprite?.name} bought={button.IAPProduct?.IsPurchased}");
    Console.WriteLine($"CoinsButton offer: discount={coinsButton.DiscountText.text} (shown={coinsButton.DiscountGameObject.activeSelf}) "
        + $"full price={coinsButton.DefaultPrice.text} (shown={coinsButton.DefaultPriceGameObject.activeSelf}) timer={coinsButton.TimerText.text} (shown={coinsButton.TimerObject.activeSelf})");
    foreach (IAPButtonCurrentSpecialOffer button in new[] { allDayButton, closedButton })
        Console.WriteLine($"{button.gameObject.name} offer: panel={button.SpecialOfferGameObject.activeSelf} discount={button.DiscountText.text} (shown={button.DiscountGameObject.activeSelf}) timer={button.TimerText.text}");
    Console.WriteLine($"RestoreButton: active={restoreButton.gameObject.activeSelf}; RestoreButtonIOSOnly: active={iosRestoreButton.gameObject.activeSelf}");
}

// No frame has run, so IAPManager.Start has not connected the store: no product has metadata yet
// and any GetProductMetadata callbacks are still queued.
Print("Loaded, before the first frame");
// Start runs in creation order, so the manager connects to the store before the buttons start;
// with nothing paid, no product is marked bought. The second frame shows that offers raise
// OnNewOffer only on a change.
Engine.Frame();
Engine.Frame();
Print("After two frames");

Console.WriteLine("== Click NoAdsButton, then RestoreButton ==");
// While the UIButton is interactable, the click reaches IAPButton.OnPointerClick, registered in
// Awake, then BuyProduct("no_ads"); no_ads has no receipt, so the store calls OnPurchaseFailed,
// which only logs, and IsPurchased stays false.
noAdsButton.GetComponent<UIButton>().OnPointerClick();
// No product is marked paid in the store, so its RestoreTransactions replays no purchase and only
// reports success to its callback.
restoreButton.Button.OnPointerClick();
// One more frame lets Update run after the clicks, before the last print.
Engine.Frame();
Print("After the clicks");
