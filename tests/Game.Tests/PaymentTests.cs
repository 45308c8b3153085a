/*
 * Tests the coins shop, the payment ways, the polling of pending transactions and VIP against the
 * running program and its backend. Ask passes action parameters straight to Host.Backend.Handle
 * and decodes the "message" part of its JSON answer, which lets tests read the server-side view of
 * credits and transactions without going through the client. SetStore changes the configured Store
 * through reflection, so Dispose sets it back to "google", clears any queued store purchase and
 * removes the log callback. StartLoggedIn keeps a user logged in and Start builds the scene,
 * waiting until the account is post-loaded, after which the tests open the shop, click and poll.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using com.valravo.CyteTec.Payment;
using UnityEngine;
using Xunit;

public class PaymentTests : GameTest
{
    private const string SHOP = "PerpetuousObject/Screens/ShopCoinsMenu(Clone)";
    private const string POPUP = "PerpetuousObject/Screens/MessagePopup(Clone)";

    public override void Dispose()
    {
        // Puts back the store and the empty purchase queue, so the next test starts with the
        // google store and no prepared purchase.
        SetStore("google");
        Soomla.StoreController.GiveNextPurchase(null);
        Application.RegisterLogCallback(null);
        base.Dispose();
    }

    /// <summary>The settings' Store for this test (ConfigAsset keeps one instance for the process).</summary>
    private static void SetStore(string store)
    {
        // Reaches the private items list through reflection. A missing "Store" item would make
        // Find return null and the assignment throw.
        var items = (List<ConfigAssetItem>)typeof(ConfigAsset).GetField("items", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(ConfigAsset.Instance);
        items.Find(i => i.Id == "Store").Value = store;
    }

    /// <summary>The backend stand-in's answer ("message") to an action, as the game's server side sees it.</summary>
    private static Dictionary<string, object> Ask(params object[] pairs)
    {
        var parameters = new Dictionary<string, string>();
        // pairs alternate between a name and a value, and values are turned into strings. For
        // example, ("action", "GetEntityObjects", "userId", 7) gives action=GetEntityObjects and
        // userId="7". An odd count throws on pairs[i + 1].
        for (int i = 0; i < pairs.Length; i += 2) parameters[(string)pairs[i]] = Convert.ToString(pairs[i + 1]);
        return (Dictionary<string, object>)((Dictionary<string, object>)MiniJSON.JsonDecode(Host.Backend.Handle(parameters)))["message"];
    }

    private static int BackendCredits(int userId)
    {
        var objects = (List<object>)Ask("action", "GetEntityObjects", "userId", userId, "objects", "credits")["objects"];
        // Reads the amount of the first object returned, which is the credits object asked for.
        return Convert.ToInt32(((Dictionary<string, object>)objects[0])["amount"]);
    }

    private static List<Dictionary<string, object>> Pending(int userId)
    {
        return ((List<object>)Ask("action", "ConsultTransactions", "userId", userId)["transactions"]).Cast<Dictionary<string, object>>().ToList();
    }

    private static int Guest(string name)
    {
        // An anonymous registration creates a guest, and its new userId is returned.
        return Convert.ToInt32(Ask("action", "CreateUser", "register", "anonymous", "username", name, "gameName", AlbeRixConfig.GameName)["userId"]);
    }

    /// <summary>The program started as the host does, with the user logged in by a former session, until the account is loaded.</summary>
    private static PerpetuousObjectBehaviour StartLoggedIn(int userId)
    {
        KeepLoggedIn(userId);
        return Start();
    }

    /// <summary>The program started as the host does, until the account kept by a former session is loaded.</summary>
    private static PerpetuousObjectBehaviour Start()
    {
        PerpetuousObjectBehaviour game = Host.BuildScene();
        // Fails the test with "account not loaded" if the account is not post-loaded within 30 s.
        Assert.True(FrameLoop.RunUntil(() => game.IsPostLoaded, 30f), "account not loaded");
        return game;
    }

    /// <summary>Opens the coins shop as the HUD's coins button does; its pack rows (labels, [x] when chosen) once listed.</summary>
    private static string[] OpenShop()
    {
        Menus.GoToPopup("ShopCoinsMenu");
        // Waits for the first pack row to exist, then gives the rows half a second more so their
        // labels and checkbox states are set.
        FrameLoop.RunUntil(() => GameObject.Find(SHOP + "/FrontPanel/OptionsGrid/CoinsItem(Clone)") != null, 10f);
        FrameLoop.RunFor(0.5f);
        return GameObject.Find(SHOP + "/FrontPanel/OptionsGrid").GetComponentsInChildren<UICheckbox>()
            .Select(c => string.Join(" ", c.GetComponentsInChildren<UILabel>().Select(l => l.text)) + (c.isChecked ? " [x]" : "")).ToArray();
    }

    /// <summary>A tap on a pack row (the rows share one name, so no path tells them apart).</summary>
    private static void ClickPack(int index)
    {
        GameObject.Find(SHOP + "/FrontPanel/OptionsGrid").transform.GetChild(index).gameObject.SendMessage("OnClick");
        FrameLoop.RunFor(Host.SECONDS_AFTER_ACTION);
    }

    private static string PopupText()
    {
        GameObject label = GameObject.Find(POPUP + "/Popup/FrontPanel/Warning Label");
        // null means no popup is open. The text is trimmed so it can be compared exactly.
        return label == null ? null : label.GetComponent<UILabel>().text.Trim();
    }

    [Fact]
    public void BuyCoins_ListsTheStorePacks_UnpaidBuyCreditsNothing_PaidBuyIsRegisteredAndCredited()
    {
        int id = CreateUser("payer", "secret1");
        PerpetuousObjectBehaviour game = StartLoggedIn(id);

        // Three packs are listed, and the first one is preselected.
        Assert.Equal(new[] { "1.000 ≠ 1,99 € [x]", "5.000 ≠ 7,99 €", "12.000 ≠ 14,99 €" }, OpenShop());
        // With no purchase queued, buying leaves the shop open and credits both the client and the
        // backend with nothing.
        Assert.Equal("", Click(SHOP + "/FrontPanel/BuyButton"));
        Assert.NotNull(GameObject.Find(SHOP));
        Assert.Equal(1000, game.Account.Credits);
        Assert.Equal(1000, BackendCredits(id));

        ClickPack(1);
        // Queues a paid answer with this id for the next store purchase. It must be queued before
        // the buy click.
        Soomla.StoreController.GiveNextPurchase("GPA.0001");
        Click(SHOP + "/FrontPanel/BuyButton");
        // The second pack adds 5000 to the starting 1000, giving 6000. The shop then closes back
        // to the main menu.
        Assert.True(FrameLoop.RunUntil(() => game.Account.Credits == 6000, 5f), "credits: " + game.Account.Credits);
        Assert.Null(GameObject.Find(SHOP));
        Assert.Equal("MainMenu", Screen());
        Assert.Equal(6000, BackendCredits(id));
        // The backend records the transaction with status 1.
        Assert.Equal(1, Convert.ToInt32(Ask("action", "ConsultTransaction", "transactionId", "GPA.0001")["status"]));
    }

    [Fact]
    public void CoinsShop_GuestGetsTheJoinPopup()
    {
        PerpetuousObjectBehaviour game = StartLoggedIn(Guest("Guest"));
        Assert.Equal(3, OpenShop().Length);
        // A purchase is queued, but a guest is shown the join popup instead and their credits stay
        // at 1000.
        Soomla.StoreController.GiveNextPurchase("GPA.0002");
        Click(SHOP + "/FrontPanel/BuyButton");
        Assert.Equal("Regístrate para guardar tu progreso.", PopupText());
        Assert.Equal(1000, game.Account.Credits);
    }

    [Fact]
    public void CoinsShop_BackendErrorShowsTheConnectionTrialPopupAndRetries()
    {
        SetStore("backend");
        StartLoggedIn(CreateUser("bob", "secret1"));
        // The backend is stopped before the shop opens, so the shop cannot list packs and shows
        // the reconnect popup.
        Host.Backend.Stop();
        Menus.GoToPopup("ShopCoinsMenu");
        FrameLoop.RunFor(1f);
        Assert.Equal("Intentando reconectar...", PopupText());
        Assert.Null(GameObject.Find(SHOP + "/FrontPanel/OptionsGrid/CoinsItem(Clone)"));

        // Restarting on the configured port lets the shop's retry succeed. finally stops this
        // backend whatever the outcome.
        var backend = StandIns.BackendStandIn.Start(ConfigAsset.Instance.GetValue<int>("BackendPort"));
        try
        {
            Assert.True(FrameLoop.RunUntil(() => GameObject.Find(SHOP + "/FrontPanel/OptionsGrid/CoinsItem(Clone)") != null, 5f), "no retry");
        }
        finally { backend.Stop(); }
    }

    [Fact]
    public void CoinsShop_StoreThatDoesNotAnswerThePacksShowsTheConnectionTrialPopupAndRetries()
    {
        StartLoggedIn(CreateUser("bob", "secret1"));
        // The store drops its next answer, so the shop waits for its timeout before showing the
        // reconnect popup and then retrying.
        Soomla.StoreController.LoseNextAnswer();
        Menus.GoToPopup("ShopCoinsMenu");
        Assert.True(FrameLoop.RunUntil(() => PopupText() != null, 8f), "no end to the wait");   // the timeout is 5 s
        Assert.Equal("Intentando reconectar...", PopupText());
        Assert.True(FrameLoop.RunUntil(() => GameObject.Find(SHOP + "/FrontPanel/OptionsGrid/CoinsItem(Clone)") != null, 5f), "no retry");
    }

    [Fact]
    public void BackendPaymentWay_ShopListsTheBackendSkus_BuyOpensTheCheckoutUrlAndStaysUnpaid()
    {
        SetStore("backend");
        int id = CreateUser("bea", "secret1");
        PerpetuousObjectBehaviour game = StartLoggedIn(id);
        // With the backend store, the second pack carries an offer label.
        Assert.Equal(new[] { "1.000 ≠ 1,99 € [x]", "5.000 ≠ 7,99 € ¡Oferta!", "12.000 ≠ 14,99 €" }, OpenShop());
        // Chooses the third pack, the 12000 one.
        ClickPack(2);

        string output = Printed(() => Click(SHOP + "/FrontPanel/BuyButton"));

        // The buy creates exactly one transaction with status 0 and amount 12000. Its id appears
        // in the checkout URL that was opened, and no credits change.
        Dictionary<string, object> pending = Pending(id).Single();
        Assert.Equal(0, Convert.ToInt32(pending["status"]));
        Assert.Equal(12000, Convert.ToInt32(pending["amount"]));
        Assert.Contains("OpenURL " + Host.Backend.BaseUrl + "/checkout?transactionId=" + pending["id"], output);
        Assert.Null(GameObject.Find(SHOP));
        Assert.Equal(1000, game.Account.Credits);
        Assert.Equal(1000, BackendCredits(id));
    }

    [Fact]
    public void WebPaymentWay_TheCoinsButtonOpensTheWolopayCheckout()
    {
        SetStore("web");
        int id = CreateUser("wes", "secret1");
        StartLoggedIn(id);
        IDictionary<string, string> asked = null;
        // Records the parameters of the BuySku request as the backend receives it.
        Host.Backend.Received = p => { if (p["action"] == "BuySku") asked = p; };

        // With the web store, the HUD coins button buys directly and opens the checkout, without
        // showing the shop.
        string output = Printed(() => { Click("HUD/SocialButtons/MiniProfile/Coins"); FrameLoop.RunFor(1f); });

        Assert.Equal(new[] { "wolopay", id.ToString(), "standin-client" }, new[] { asked["payway"], asked["userId"], asked["wo_clientId"] });
        Assert.Contains("OpenURL " + Host.Backend.BaseUrl + "/checkout?transactionId=" + Pending(id).Single()["id"], output);
        Assert.Null(GameObject.Find(SHOP));
    }

    [Fact]
    public void GooglePaymentWay_InitSkusAndBuyGoThroughTheStore_UnpaidAnswersReachTheirCallbacks()
    {
        int id = CreateUser("gil", "secret1");
        PaymentWay way = PaymentWay.Instance;
        // "none" marks that the init callback has not run yet, so null can mean success.
        string initError = "none";
        List<PaymentWaySkuItem> skus = null;
        var bought = new List<PaymentWayTransaction>();

        way.Init(new Dictionary<object, object> { { "Store", "google" }, { "Sku_type", Sku_type.inapp } }, (ok, error) => initError = ok ? null : error);
        Assert.True(FrameLoop.RunUntil(() => initError != "none", 10f));
        Assert.Null(initError);
        way.GetSkus(new Dictionary<object, object> { { "userId", id } }, list => skus = list);
        Assert.True(FrameLoop.RunUntil(() => skus != null, 10f));
        // The price is printed with the invariant culture, so the decimal point is '.' whatever
        // the machine's locale.
        Assert.Equal(new[] { "toros_1000 1000 1.99 EUR €", "toros_5000 5000 7.99 EUR €", "toros_12000 12000 14.99 EUR €" },
            skus.Select(k => string.Join(" ", k.ItemId, k.Amount, k.Price.ToString(System.Globalization.CultureInfo.InvariantCulture), k.Currency, k.CurrencySymbol)));

        // Two buys without any queued purchase: a listed sku, and an unknown sku with null
        // parameters. Both report failure with no id and no bought sku.
        way.Buy(skus[1], new Dictionary<object, object>(), bought.Add);
        way.Buy(new PaymentWaySkuItem("toros_99", -1, "TorosX99", 99f, 0.99f, false, "EUR", "€", id, Sku_type.inapp), null, bought.Add);
        Assert.True(FrameLoop.RunUntil(() => bought.Count == 2, 15f));
        Assert.All(bought, t => { Assert.False(t.Success); Assert.Null(t.Id); Assert.Null(t.SkuBought); });
        // The failed result for the listed sku still points back to that exact sku instance.
        Assert.Same(skus[1], bought[0].SkuOriginal);
        Assert.False(way.IsManaged());
        Assert.Equal(1000, BackendCredits(id));
    }

    [Theory]
    [InlineData(true, "¡Compra realizada! Tus monedas ya están en tu cuenta.", 6000)]
    [InlineData(false, "La transacción TX1 ha fallado (error -1).", 1000)]
    public void PendingTransaction_IsPolledUntilSettled_ItsPopupShows_AndClosingItNotifiesTheBackend(bool paid, string text, int credits)
    {
        int id = CreateUser("eva", "secret1");
        // bought at the gateway's checkout in a former session
        Assert.Equal("TX1", Ask("action", "BuySku", "userId", id, "gameName", AlbeRixConfig.GameName, "itemId", "toros_5000")["transactionId"]);
        PerpetuousObjectBehaviour game = StartLoggedIn(id);
        FrameLoop.RunFor(3f);
        // While TX1 is unsettled, three seconds of polling raise no popup.
        Assert.Null(PopupText());
        TransactionChecker.Instance.TransactionCompleted(); // as a store purchase does: the pending one is consulted once still

        Host.Backend.SettleTransaction("TX1", paid);
        Assert.True(FrameLoop.RunUntil(() => PopupText() != null, 5f), "no popup");
        // A paid TX1 adds 5000 to the starting 1000 and shows the success text. A failed one keeps
        // 1000 and shows the failure text.
        Assert.Equal(text, PopupText());
        Assert.Equal(credits, game.Account.Credits);
        Assert.Equal(credits, BackendCredits(id));
        // The transaction stays listed as pending until the popup is closed.
        Assert.Single(Pending(id));

        Assert.Equal("", Click(POPUP + "/Popup/FrontPanel/Action Button"));
        FrameLoop.RunFor(2f);
        Assert.Null(PopupText());
        Assert.Equal(credits, game.Account.Credits);
        // Closing the popup notifies the backend, which then clears the pending transaction within
        // 3 s. Credits are not added a second time.
        Assert.True(FrameLoop.RunUntil(() => Pending(id).Count == 0, 3f), "not notified");
    }

    [Fact]
    public void Vip_AGatewaySubscriptionMakesTheUserVip_TheVipButtonsOpenTheVipPopup()
    {
        int id = CreateUser("vic", "secret1");
        PerpetuousObjectBehaviour game = StartLoggedIn(id);
        Assert.False(game.Account.IsVIP);

        // the subscription through the backend's payment gateway, as the VIP offer buys it
        PaymentWay way = PaymentWay.Instance;
        List<PaymentWaySkuItem> skus = null;
        PaymentWayTransaction bought = null;
        // The init callback asserts success.
        way.Init(new Dictionary<object, object> { { "Store", "backend" }, { "Sku_type", Sku_type.subs } }, (ok, error) => Assert.True(ok));
        // skus is used right away on the next line, so GetSkus must call back before it returns.
        way.GetSkus(new Dictionary<object, object> { { "userId", id }, { "gameName", AlbeRixConfig.GameName } }, list => skus = list);
        way.Buy(skus.Single(), new Dictionary<object, object> {
            { "gameName", AlbeRixConfig.GameName }, { "payGWGameId", AlbeRixConfig.PaygwGameId }, { "payGWArticleId", AlbeRixConfig.PaygwArticleId },
            { "payGWLogin", AlbeRixConfig.PaygwLogin }, { "payGWPass", AlbeRixConfig.PaygwPass }, { "payGWCategory", AlbeRixConfig.PaygwCategory } }, t => bought = t);
        Assert.True(FrameLoop.RunUntil(() => bought != null, 5f));
        Assert.True(bought.Success);
        string tx = (string)Pending(id).Single()["id"];
        Assert.EndsWith("/checkout?transactionId=" + tx, bought.Url);
        Host.Backend.SettleTransaction(tx, true);
        // Settles and notifies the backend directly, marking the subscription paid.
        Ask("action", "NotifyTransaction", "userId", id, "transactionId", tx);

        // Restarts with reloaded preferences, so the VIP flag must come from the account reloaded
        // from the backend.
        FrameLoop.Reset();
        PlayerPrefs.Reload();
        game = Start();
        Assert.True(game.Account.IsVIP);
        OpenShop();
        // The shop's VIP button closes the shop and opens the VIP popup.
        Assert.Equal("", Click(SHOP + "/FrontPanel/VipButton"));
        Assert.Equal("VipPopup", Screen());
        Assert.Null(GameObject.Find(SHOP));

        // the settings panel's VIP button
        Menus.Hide(GameObject.Find("PerpetuousObject/Screens/VipPopup(Clone)"), MenuShownAs.Popup);
        FrameLoop.RunFor(0.5f);
        Assert.NotEqual("VipPopup", Screen());
        // The VIP button is built on a new GameObject, and clicking it opens the VIP popup again.
        new GameObject("VipButton").AddComponent<RegisterVipButtonBehaviour>();
        Assert.Equal("", Click("VipButton"));
        Assert.Equal("VipPopup", Screen());
    }

    [Fact]
    public void Vip_ForAGuestTheVipButtonGoesToCreateAccount()
    {
        PerpetuousObjectBehaviour game = StartLoggedIn(Guest("Guest"));
        Assert.False(game.Account.IsVIP);
        new GameObject("VipButton").AddComponent<RegisterVipButtonBehaviour>();
        // For a guest the VIP button leads to account creation instead of the VIP popup.
        Click("VipButton");
        Assert.NotEqual("VipPopup", Screen());
        Assert.Equal("MenuCreateAccount", Screen());
    }
}
