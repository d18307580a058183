/*
 * Tests for the store UI components run against an IAPManager whose products and special offers
 * are set in the constructor. FakeStore lists five store products with price strings and metadata
 * before the manager is made. Each test builds components, calls Engine.Frame to let them update,
 * and then checks their texts, active states and purchase results. Dispose unloads the engine,
 * clears the store and resets the platform, so each test starts from the same state.
 */
using System;
using System.Collections.Generic;
using System.IO;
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
using Xunit;

// The engine and the store stand-ins are shared state, so the tests run one at a time in this class.
public class StoreScreenTests : IDisposable
{
    readonly IAPManager manager;
    /// <summary>
    /// This offer keeps its default EndHour, and the tests expect it to be running.
    /// </summary>
    readonly DailyOffer offer = new DailyOffer { ID = "offer", ProductId = "coins_offer" };
    /// <summary>
    /// The tests treat EndHour 0 as not running. Setting it to 24 starts the offer, as the
    /// OnNewOffer test shows.
    /// </summary>
    readonly DailyOffer closedOffer = new DailyOffer { ID = "closed", ProductId = "coins_offer", EndHour = 0 };

    public StoreScreenTests()
    {
        // The store price strings are what the labels show. The float Price on each product is
        // what the tests' ordering relies on.
        foreach (var (id, price) in new[] { ("coins_small", "$0.99"), ("coins_big", "$4.99"), ("coins_bag", "US$4.99"), ("no_ads", "$2.99"), ("coins_offer", "$1.99") })
            FakeStore.List(id, new ProductMetadata(price, id + " title", id + " description"));
        manager = Make<IAPManager>(m =>
        {
            m.Products = new IAPProduct[]
            {
                new IAPProduct { ID = "plain" },
                new DefaultProduct { ID = "coins_small", ProductGroup = "coins", Price = 0.99f },
                new DefaultProduct { ID = "coins_big", ProductGroup = "coins", Price = 4.99f },
                new DefaultProduct { ID = "coins_bag", ProductGroup = "coins", Price = 4.99f },
                new DefaultProduct { ID = "no_ads", Price = 2.99f, Sprite = new Sprite { name = "no_ads" } },
                new SpecialOfferProduct { ID = "coins_offer", ProductGroup = "coins", Price = 1.99f, Discount = "-60%" },
            };
            m.SpecialOffers = new SpecialOfferBase[] { offer, closedOffer };
        });
    }

    public void Dispose()
    {
        Engine.Unload();
        FakeStore.Clear();
        // Resets the platform that the restore-button test changes.
        Application.platform = RuntimePlatform.LinuxPlayer;
    }

    /// <summary>
    /// Leaves the object inactive. The inspector test draws components that were never activated.
    /// </summary>
    static T Build<T>() where T : Component
    {
        GameObject gameObject = new GameObject();
        gameObject.SetActive(false);
        return gameObject.AddComponent<T>();
    }

    /// <summary>
    /// Fields are filled while the object is inactive and activated only afterwards, so anything
    /// that runs on activation sees them set.
    /// </summary>
    static T Make<T>(Action<T> fill) where T : Component
    {
        T component = Build<T>();
        fill(component);
        component.gameObject.SetActive(true);
        return component;
    }

    static Text Label() => new GameObject().AddComponent<Text>();

    /// <summary>
    /// The caller's fill runs after the standard labels and image are set, so it can add fields or
    /// replace them.
    /// </summary>
    static T Button<T>(string id, ButtonState state, Action<T> fill = null) where T : IAPButtonDefault => Make<T>(b =>
    {
        b.ProductId = id;
        b.ProductPurchaseState = state;
        b.PriceText = Label();
        b.TitleText = Label();
        b.DescriptionText = Label();
        b.Image = new GameObject().AddComponent<Image>();
        fill?.Invoke(b);
    });

    /// <summary>
    /// This relies on a UIButton sitting on the same object as the component.
    /// </summary>
    static void Click(Component button) => button.GetComponent<UIButton>().OnPointerClick();

    [Fact]
    public void PriceLabelShowsTheStoresPriceFromStart()
    {
        IAPGetPrice label = Make<IAPGetPrice>(l => { l.IAPProduct = "no_ads"; l.PriceText = Label(); });
        // A frame must pass before the label holds the store price.
        Engine.Frame();
        Assert.Equal("$2.99", label.PriceText.text);
    }

    [Theory]
    [InlineData(ButtonState.DisableObject, false, false)]
    [InlineData(ButtonState.DisableInteractable, true, false)]
    [InlineData(ButtonState.DoNothing, true, true)]
    public void ProductButtonShowsItsProductAndFollowsItsPurchase(ButtonState state, bool active, bool interactable)
    {
        IAPButtonDefault button = Button<IAPButtonDefault>("no_ads", state);
        Engine.Frame();
        Assert.Equal(("$2.99", "no_ads title", "no_ads description", "no_ads"),
            (button.PriceText.text, button.TitleText.text, button.DescriptionText.text, button.Image.sprite.name));

        // Clicking while the store has no payment leaves the product unbought.
        Click(button);
        Assert.False(manager.GetProduct("no_ads").IsPurchased);

        FakeStore.MarkPaid("no_ads");
        Click(button);
        Assert.True(manager.GetProduct("no_ads").IsPurchased);
        // The expected flags depend on the ButtonState. DisableObject hides the button,
        // DisableInteractable only greys it out, and DoNothing leaves both as they were.
        Assert.Equal((active, interactable), (button.gameObject.activeSelf, button.GetComponent<UIButton>().Interactable));
    }

    [Theory]
    [InlineData(RuntimePlatform.LinuxPlayer, false)]
    [InlineData(RuntimePlatform.IPhonePlayer, true)]
    public void RestoreButtonRestoresWhatTheUserOwnsAndHidesItselfWithDisableIfNotIOS(RuntimePlatform platform, bool shownWithDisableIfNotIOS)
    {
        Application.platform = platform;
        IAPButtonDefault product = Button<IAPButtonDefault>("no_ads", ButtonState.DisableObject);
        // The restore component is added to an object that already has a UIButton, so Click can
        // reach it.
        IAPButtonRestorePurchases restore = Make<UIButton>(_ => { }).gameObject.AddComponent<IAPButtonRestorePurchases>();
        restore.DisableIfNotIOS = false;
        // This one keeps its default DisableIfNotIOS. The expected visibility changes with the
        // platform: hidden on Linux, shown on iPhone.
        IAPButtonRestorePurchases iosOnly = Make<UIButton>(_ => { }).gameObject.AddComponent<IAPButtonRestorePurchases>();
        Engine.Frame();
        Assert.Equal(shownWithDisableIfNotIOS, iosOnly.gameObject.activeSelf);

        // A restore with nothing paid must leave the product button visible.
        Click(restore);
        Assert.True(product.gameObject.activeSelf);

        FakeStore.MarkPaid("no_ads");
        Click(restore);
        Assert.True(manager.GetProduct("no_ads").IsPurchased);
        Assert.False(product.gameObject.activeSelf);
    }

    [Fact]
    public void ReceiptTheStoreHoldsAtStartMarksTheProductBought()
    {
        // Marking the product paid before the button and the first frame exist stands for a
        // receipt the store already holds at start.
        FakeStore.MarkPaid("no_ads");
        IAPButtonDefault button = Button<IAPButtonDefault>("no_ads", ButtonState.DisableInteractable);
        Engine.Frame();
        Assert.True(manager.GetProduct("no_ads").IsPurchased);
        Assert.False(button.GetComponent<UIButton>().Interactable);
    }

    /// <summary>
    /// DoNothing keeps the button active after a purchase, so its texts can be checked afterwards.
    /// </summary>
    IAPButtonSpecialOffer SpecialOfferButton(string id) => Button<IAPButtonSpecialOffer>(id, ButtonState.DoNothing, b =>
    {
        b.TimerText = Label();
        b.DefaultPrice = Label();
        b.DiscountText = Label();
        b.DiscountGameObject = b.DiscountText.gameObject;
    });

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void SpecialOfferButtonShowsARunningOfferOfItsGroupUntilItEndsOrIsBought(bool buyOffer)
    {
        // The button is built for coins_small, yet it shows the running offer of its group: $1.99
        // with -60%.
        IAPButtonSpecialOffer button = SpecialOfferButton("coins_small");
        Engine.Frame();
        Assert.Equal(("$1.99", "-60%", true), (button.PriceText.text, button.DiscountText.text, button.DiscountGameObject.activeSelf));
        Assert.Matches(@"^\d\d:\d\d:\d\d$", button.TimerText.text);
        // The timer must be counting down rather than already expired.
        Assert.NotEqual("00:00:00", button.TimerText.text);

        if (buyOffer)
        {
            FakeStore.MarkPaid("coins_offer");
            Click(button);
        }
        else
        {
            // Ending the offer must return the button to its own product.
            offer.EndHour = 0;
            Engine.Frame();
            Assert.Equal("coins_small", button.IAPProduct.ID);
        }
        // Both paths must show coins_small's own price and hide the discount.
        Assert.Equal(("$0.99", false), (button.PriceText.text, button.DiscountGameObject.activeSelf));
    }

    [Fact]
    public void SpecialOfferButtonShowsTheFirstDearestProductOfItsGroupAsFullPrice()
    {
        IAPButtonSpecialOffer button = SpecialOfferButton("coins_small");
        Engine.Frame();
        Assert.Equal("$4.99", button.DefaultPrice.text);
    }

    [Fact]
    public void CurrentOfferButtonFollowsItsOffer()
    {
        // For these buttons the id is an offer ID, not a product ID.
        IAPButtonCurrentSpecialOffer Current(string offerId, bool showDefaultOffer) => Button<IAPButtonCurrentSpecialOffer>(offerId, ButtonState.DisableObject, b =>
        {
            b.ShowDefaultOffer = showDefaultOffer;
            b.TimerText = Label();
            b.TimerObject = b.TimerText.gameObject;
            b.DiscountText = Label();
            b.DiscountGameObject = b.DiscountText.gameObject;
            b.SpecialOfferGameObject = new GameObject();
        });
        IAPButtonCurrentSpecialOffer running = Current("offer", false);
        IAPButtonCurrentSpecialOffer closed = Current("closed", false);
        IAPButtonCurrentSpecialOffer closedShown = Current("closed", true);
        Engine.Frame();

        Assert.Equal(("$1.99", "-60%", true), (running.PriceText.text, running.DiscountText.text, running.SpecialOfferGameObject.activeSelf));
        Assert.StartsWith("<size=14>ENDS IN</size> <color=red>", running.TimerText.text);
        // A closed offer without ShowDefaultOffer hides its whole offer object.
        Assert.False(closed.SpecialOfferGameObject.activeSelf);
        // With ShowDefaultOffer, the product and price stay visible while the discount and timer
        // are hidden.
        Assert.Equal(("$1.99", true, false, false), (closedShown.PriceText.text, closedShown.SpecialOfferGameObject.activeSelf,
            closedShown.DiscountGameObject.activeSelf, closedShown.TimerObject.activeSelf));

        FakeStore.MarkPaid("coins_offer");
        // The store holds a payment, but a click on the closed offer must still not buy it.
        Click(closed);
        Assert.False(manager.GetProduct("coins_offer").IsPurchased);
        Click(running);
        Assert.True(manager.GetProduct("coins_offer").IsPurchased);
    }

    [Fact]
    public void OfferRaisesOnNewOfferOnceWhenItStartsAndOnceWhenItEnds()
    {
        List<bool> raised = new List<bool>();
        closedOffer.OnNewOffer += (_, running) => raised.Add(running);
        // The repeated frames with no change in between check that the event is raised only on a
        // change, not on every frame.
        Engine.Frame();
        closedOffer.EndHour = 24;
        Engine.Frame();
        Engine.Frame();
        closedOffer.EndHour = 0;
        Engine.Frame();
        Engine.Frame();
        Assert.Equal(new[] { true, false }, raised);
    }

    [Fact]
    public void ProductDropdownOffersTheProductsItsComponentAcceptsAndKeepsTheChoice()
    {
        IAPGetPrice label = Build<IAPGetPrice>();
        StringWriter output = new StringWriter();
        // Inspector.Draw writes the dropdowns to the console, so the output is captured here.
        TextWriter console = Console.Out;
        Console.SetOut(output);
        EditorGUI.Pick = "coins_big";
        Inspector.Draw(label);
        Inspector.Draw(Build<IAPButtonDefault>());
        Inspector.Draw(Build<IAPButtonCurrentSpecialOffer>());
        // The console is restored before the asserts, so a failing assert cannot leave it
        // redirected.
        Console.SetOut(console);

        // The first line lists every product, the second lists only the DefaultProduct entries,
        // and the third lists the special offer IDs. The empty last entry comes from the trailing
        // newline.
        Assert.Equal(new[]
        {
            "IAPProduct: plain, coins_small, coins_big, coins_bag, no_ads, coins_offer (current: none)",
            "ProductId: coins_small, coins_big, coins_bag, no_ads, coins_offer (current: none)",
            "ProductId: offer, closed (current: none)",
            "",
        }, output.ToString().Split(Environment.NewLine));
        // The pick was made through the first drawn dropdown and is kept in the label's IAPProduct
        // field.
        Assert.Equal("coins_big", label.IAPProduct);
    }
}
