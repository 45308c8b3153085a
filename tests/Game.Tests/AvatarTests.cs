/*
 * Tests the avatar shop for a user kept logged in. OpenShop builds the scene, waits for the
 * account and game info, adds any extra catalogue objects, and opens the shop through a top bar
 * button. The constructor points the host map at the test backend and gathers Unity log lines and
 * backend actions into one list, which tests search for exceptions or the purchase notice. Dispose
 * undoes both. Backend, Own and Amount call the backend handler directly to seed owned items and
 * read amounts, while Slot, Tiles and Text read the shop's objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using UnityEngine;
using Xunit;

/// <summary>The avatar shop's jobs, from a kept login and the top bar's shop button.</summary>
public class AvatarTests : GameTest
{
    const string SHOP = "PerpetuousObject/Screens/ShopAvatarMenu(Clone)/";
    readonly List<string> log = new List<string>();
    /// <summary>
    /// Kept so that Dispose can restore whatever value the variable had before the test.
    /// </summary>
    readonly string hostMap = Environment.GetEnvironmentVariable("UNITY_HOST_MAP");

    public AvatarTests()
    {
        // Maps a host name to the test backend's local port. The unreachable-host test removes
        // this mapping so that the avatar upload fails.
        Environment.SetEnvironmentVariable("UNITY_HOST_MAP", "www.gameserver.example=127.0.0.1:" + Host.Backend.Port);
        // Unity log text, and each backend action below, go into the same list, which tests clear
        // and search.
        Application.RegisterLogCallback((text, stack, type) => log.Add(text));
        Host.Backend.Log = action => log.Add(action);
    }

    public override void Dispose()
    {
        Application.RegisterLogCallback(null);
        Environment.SetEnvironmentVariable("UNITY_HOST_MAP", hostMap);
        base.Dispose();
    }

    static Dictionary<string, object> Backend(params string[] pairs)
    {
        var p = new Dictionary<string, string>();
        for (int i = 0; i < pairs.Length; i += 2) p[pairs[i]] = pairs[i + 1];
        // Takes the same key, value pairs as request building, and an odd count throws. Only the
        // message part of the reply is returned.
        return (Dictionary<string, object>)((Dictionary<string, object>)MiniJSON.JsonDecode(Host.Backend.Handle(p)))["message"];
    }

    /// <summary>The user owns the item, worn or not, as a former purchase saved it.</summary>
    static void Own(int user, int item, bool on, string colour = "FFFFFFFF", string scale = "1", string offsetY = "0")
    {
        // A worn item stores its colour, integer 1 and floats as "scale,offsetY", for example
        // "1.2,5". An item taken off stores an empty colour, 0 and no floats.
        Backend("action", "UpdateOwnership", "entityId", user.ToString(), "objectId", item.ToString(), "giveIt", "True",
            "properties", on ? colour : "", "integers", on ? "1" : "0", "floats", on ? scale + "," + offsetY : "");
    }

    static int Amount(int user, int item)
    {
        var objects = (List<object>)Backend("action", "GetEntityObjects", "entityId", user.ToString())["objects"];
        // FirstOrDefault gives 0 for an item the user lacks. Item 1 holds the credits, as the
        // purchase test compares it with account.Credits.
        return objects.Cast<Dictionary<string, object>>().Where(o => (int)o["id"] == item).Select(o => (int)o["amount"]).FirstOrDefault();
    }

    /// <summary>Starts logged in, waits for the account and game info, and taps the shop button of the top bar.</summary>
    /// <param name="catalogue">Game objects (JSON, as the backend sends them) that the loaded catalogue holds instead</param>
    void OpenShop(int user, params string[] catalogue)
    {
        KeepLoggedIn(user);
        PerpetuousObjectBehaviour game = Host.BuildScene();
        Assert.True(FrameLoop.RunUntil(() => game.Account.State == AccountBehaviour.AccountState.Loaded
            && game.GameInfo.State == GameInfoBehaviour.GameInfoState.Loaded, 30f));
        // Extra catalogue objects are added only after both loads finish, and before the shop
        // opens.
        foreach (string gameObject in catalogue)
            game.GameInfo.GameObjects.AddGameObject(new BackendGameObjectInfo((System.Collections.IDictionary)MiniJSON.JsonDecode(gameObject)));
        new GameObject("ShopButton").AddComponent<SelteZoButtonShop>();
        Click("ShopButton");
        // Waits up to 10 s for the shop screen with its top slot shown. Callers then assert on the
        // shop themselves.
        FrameLoop.RunUntil(() => Screen() == "ShopAvatarMenu" && Slot("top").IsShown(), 10f);
    }

    /// <summary>
    /// The mannequin reference looks slots up by name, such as hair, top or hat.
    /// </summary>
    static AvatarSlotBehaviour Slot(string slot) { return GameObject.Find(SHOP + "Mannequin/Reference").GetComponent<MannequinReferenceBehaviour>()[slot]; }
    /// <summary>
    /// Tile names in child order, which is their order on the page.
    /// </summary>
    static string[] Tiles() { return GameObject.Find(SHOP + "Grid/Panel/Table").transform.Cast<Transform>().Select(t => t.name).ToArray(); }
    static string Text(string path) { return GameObject.Find(SHOP + path).GetComponent<UILabel>().text; }

    /// <summary>Clicks; then the popup shows.</summary>
    void AssertClickShows(string path, string name)
    {
        // Clears the log so that only this click's messages are searched. The popup must not
        // already be up before the click.
        log.Clear();
        Assert.NotEqual(name, Screen());
        Click(path);
        FrameLoop.RunFor(3f);
        Assert.Equal(name, Screen());
    }

    [Fact]
    public void ShopButtonOpensTheShopOnceGameInfoIsLoaded()
    {
        OpenShop(CreateUser("avatarfan", "secret"));
        Assert.Equal("ShopAvatarMenu", Screen());
        Assert.Equal("Tienda de avatar", Text("Title"));
    }

    [Fact]
    public void ShopButtonWithTheBackendUnreachableShowsNeedConnection()
    {
        int user = CreateUser("avatarfan", "secret");
        KeepLoggedIn(user);
        Host.Backend.Stop();
        Host.BuildScene();
        FrameLoop.RunFor(2f);
        new GameObject("ShopButton").AddComponent<SelteZoButtonShop>();
        AssertClickShows("ShopButton", "MessagePopup");
        // When the backend is down, no shop object exists at all.
        Assert.Null(GameObject.Find(SHOP));
    }

    [Fact]
    public void MannequinWearsBodyDefaultsAndTheSavedItems()
    {
        int user = CreateUser("avatarfan", "secret");
        Own(user, 82, true, "FFFF0000", "1.2", "5");   // punk hair, red, scaled and moved
        Own(user, 84, false);                           // a shirt in the wardrobe, taken off
        OpenShop(user);
        // The hair is awaited on its own, since OpenShop only waited for the top slot.
        Assert.True(FrameLoop.RunUntil(() => Slot("hair").IsShown(), 5f));
        Assert.True(Slot("avatarbody_u").IsShown());
        Assert.Equal(82, Slot("hair").Complement.Id);
        Assert.Equal(1.2f, Slot("hair").ScaledPercentage, 3);
        Assert.Equal(5f, Slot("hair").MovedPixels.y, 3);
        Assert.Equal(Color.red, Slot("hair").GetColor());
        Assert.Equal(83, Slot("top").Complement.Id);      // the default t-shirt, not the shirt taken off
        Assert.False(Slot("hat").IsShown());               // removable: no default

        AvatarSlotBehaviour hair = Slot("hair");
        float ratio = hair.Ratio;                          // the body's image, 8 x 8, in the 220 x 440 reference
        // Width is image size times ratio times scale. With a ratio of 0.5 it would be 8 × 0.5 ×
        // 1.2 = 4.8.
        Assert.Equal(8 * ratio * 1.2f, hair.TextureComplement.transform.localScale.x, 3);
        hair.Show(hair.TextureComplement.mainTexture, hair.Complement, 0);   // the item's image came before the body's
        hair.Ratio = ratio;                                                  // then the body's, as the mannequin hands it on
        Assert.Equal(8 * ratio * 1.2f, hair.TextureComplement.transform.localScale.x, 3);
        // The y offset is (-60 + 5) times the ratio, so the saved 5-pixel move survives the images
        // arriving in this order.
        Assert.Equal((-60 + 5) * ratio, hair.TextureComplement.transform.localPosition.y, 3);
    }

    [Fact]
    public void AWornItemOfASlotTheMannequinLacksIsLeftOffAndTheRestIsWorn()
    {
        int user = CreateUser("avatarfan", "secret");
        Own(user, 86, true);
        Own(user, 82, true);
        // the catalogue puts the cap in a "glasses" slot that no slot object defines
        OpenShop(user, "{\"id\": 86, \"info\": {}, \"progid\": \"hat_cap\", \"type\": \"avatarcomplement3\", \"properties\": "
            + "[\"model_hat\", \"\", \"\", \"\", \"u\", \"\", \"glasses\", \"hats\", \"http://cdn.example/avatar/hat_cap.png\"], \"integers\": [100, 0, -110]}");
        Assert.Equal(82, Slot("hair").Complement.Id);
        Assert.Equal(83, Slot("top").Complement.Id);
        Assert.False(Slot("hat").IsShown());
        // Leaving the cap off must not log any exception while the other items are worn.
        Assert.DoesNotContain(log, l => l.Contains("Exception:"));
    }

    [Fact]
    public void SavedItemDataGivesEachReaderItsOwnDefault()
    {
        var off = new BackendEntityObject(86, 1, "cap", "avatarcomplement3", EntityObjectAccessor.BuildAvatarComplement(false));
        // Each reader's config supplies its own default for an item taken off. With no config, the
        // double read gives double.MinValue.
        Assert.Equal("FFFFFFFF", off.GetExtraData<string>(AlbeRixEntityObjectTypeInfo.avatarcomplement_color, new BackendGameObjectInfoConfig("FFFFFFFF")));
        Assert.Equal(1d, off.GetExtraData<double>(AlbeRixEntityObjectTypeInfo.avatarcomplement_scale, new BackendGameObjectInfoConfig(1d)));
        Assert.Equal(double.MinValue, off.GetExtraData<double>(AlbeRixEntityObjectTypeInfo.avatarcomplement_scale));
    }

    [Fact]
    public void TabsListCatalogueWardrobeAndCartInPages()
    {
        int user = CreateUser("avatarfan", "secret");
        Own(user, 82, true);
        Own(user, 84, false);
        Own(user, 86, false);
        OpenShop(user);
        Assert.Equal(new[] { "AvatarItem_82", "AvatarItem_83", "AvatarItem_84" }, Tiles());   // gender u items, 3 a page
        Click(SHOP + "Grid/PageNext");
        // The second page holds the other two, and PageNext on the last page keeps that page.
        Assert.Equal(new[] { "AvatarItem_86", "AvatarItem_88" }, Tiles());
        Click(SHOP + "Grid/PageNext");
        Assert.Equal(new[] { "AvatarItem_86", "AvatarItem_88" }, Tiles());
        Click(SHOP + "Grid/PagePrevious");
        Assert.Equal(3, Tiles().Length);
        Click(SHOP + "Tabs/TabHair");
        Assert.Equal(new[] { "AvatarItem_82" }, Tiles());
        Click(SHOP + "Tabs/TabWardrobe");
        // The wardrobe lists owned items, whether worn or not.
        Assert.Equal(new[] { "AvatarItem_82", "AvatarItem_84", "AvatarItem_86" }, Tiles());
        Click(SHOP + "Grid/PageNext");                                                      // one full page: no other
        Assert.Equal(new[] { "AvatarItem_82", "AvatarItem_84", "AvatarItem_86" }, Tiles());
        Click(SHOP + "Tabs/TabCart");
        Assert.Equal(new[] { "AvatarItem_83" }, Tiles());                                    // worn, not owned
    }

    [Fact]
    public void TappingATileTogglesItAndTheTotalCountsWornItemsNotOwned()
    {
        int user = CreateUser("avatarfan", "secret");
        Own(user, 82, false);
        OpenShop(user);
        Click(SHOP + "Tabs/TabHats");
        Click(SHOP + "Grid/Panel/Table/AvatarItem_86");
        Assert.True(Slot("hat").IsShown());
        // The cap is worn and the total becomes its price of 100.
        Assert.Equal("100", Text("TotalPrice/Label"));
        Assert.True(GameObject.Find(SHOP + "Grid/Panel/Table/AvatarItem_86/On").activeSelf);
        Click(SHOP + "Tabs/TabHair");
        Transform owned = GameObject.Find(SHOP + "Grid/Panel/Table/AvatarItem_82").transform;
        Assert.True(owned.Find("Owned").gameObject.activeSelf && !owned.Find("Price").gameObject.activeSelf);
        Click(SHOP + "Grid/Panel/Table/AvatarItem_82");
        Assert.Equal(82, Slot("hair").Complement.Id);
        // Owned hair adds nothing to the total.
        Assert.Equal("100", Text("TotalPrice/Label"));
        Click(SHOP + "Tabs/TabHats");
        Click(SHOP + "Grid/Panel/Table/AvatarItem_86");
        Assert.False(Slot("hat").IsShown());
        // The total drops to 0 while the default top 83 is still worn, so that top costs nothing.
        Assert.Equal("0", Text("TotalPrice/Label"));
        Click(SHOP + "Tabs/TabClothes");
        Click(SHOP + "Grid/Panel/Table/AvatarItem_84");                      // over the default t-shirt, no image host mapped
        Assert.Equal(84, Slot("top").Complement.Id);
        // The shirt replaces the default top and the total becomes 200.
        Assert.Equal("200", Text("TotalPrice/Label"));
    }

    [Fact]
    public void SlotToolsPickTheSlotAndMoveAndScaleItWithinItsRanges()
    {
        OpenShop(CreateUser("avatarfan", "secret"));
        Assert.Equal("Pelo", Text("Configurator/SlotName"));            // the body has nothing to edit
        Click(SHOP + "Configurator/SlotPrevious");
        Assert.Equal("Sombrero", Text("Configurator/SlotName"));
        // Click returns a text starting with "disabled" for a button that cannot be used.
        Assert.StartsWith("disabled", Click(SHOP + "Configurator/ToolColour"));   // hats are not colourable
        Click(SHOP + "Configurator/SlotNext");
        Click(SHOP + "Configurator/SlotNext");
        Assert.Equal("Parte de arriba", Text("Configurator/SlotName"));
        // Three presses end at the range limit of 10, not beyond it.
        for (int i = 0; i < 3; i++) Click(SHOP + "Configurator/ToolMoveUp");
        Assert.Equal(10f, Slot("top").MovedPixels.y, 3);                    // range 10
        for (int i = 0; i < 3; i++) Click(SHOP + "Configurator/ToolScaleUp");
        Assert.Equal(1.2f, Slot("top").ScaledPercentage, 3);                 // range 1.2
        // Five presses down stop at the lower bound, 1 / 1.2 ≈ 0.833.
        for (int i = 0; i < 5; i++) Click(SHOP + "Configurator/ToolScaleDown");
        Assert.Equal(1 / 1.2f, Slot("top").ScaledPercentage, 3);
        Assert.StartsWith("disabled", Click(SHOP + "Configurator/ToolLarger"));
    }

    [Fact]
    public void ATileFitsItsItemAndModelImagesInItsBox()
    {
        OpenShop(CreateUser("avatarfan", "secret"));
        Click(SHOP + "Tabs/TabHats");
        FrameLoop.RunFor(1f);
        // the cap's 8 x 8 image 110 below its model's: 118 high together, in a 100 x 100 box
        Assert.Equal(100f / 118, GameObject.Find(SHOP + "Grid/Panel/Table/AvatarItem_86/Textures").transform.localScale.x, 3);
    }

    [Fact]
    public void ColourToolPreviewsOnHoverAndTintsOnClick()
    {
        int user = CreateUser("avatarfan", "secret");
        Own(user, 82, true);
        OpenShop(user);
        Click(SHOP + "Configurator/ToolColour");                              // hair
        Assert.Equal("ColorPalettePanel", Screen());
        Transform[] swatches = GameObject.Find("PerpetuousObject/Screens/ColorPalettePanel(Clone)/Items").transform.Cast<Transform>().ToArray();
        Assert.Equal(4, swatches.Length);
        // Hovering previews a swatch's colour on the hair. Clicking another swatch applies its
        // colour to the slot and the tile and leaves the palette.
        swatches[1].gameObject.SendMessage("OnHover", true);
        Color hovered = swatches[1].GetComponent<ColorPaletteItemBehaviour>().Color;
        Assert.Equal(hovered, Slot("hair").GetColor());
        Color picked = swatches[3].GetComponent<ColorPaletteItemBehaviour>().Color;
        Click("PerpetuousObject/Screens/ColorPalettePanel(Clone)/Items/" + swatches[3].name);
        Assert.Equal(picked, Slot("hair").GetColor());
        Assert.Equal(picked, GameObject.Find(SHOP + "Grid/Panel/Table/AvatarItem_82/Textures/Texture").GetComponent<UITexture>().color);
        Assert.Equal("ShopAvatarMenu", Screen());
    }

    [Fact]
    public void ColourToolOnASlotWhosePaletteIsNotSetShowsNoPalette()
    {
        // the catalogue gives the top slot a "skin" palette, which the shop's palettes don't hold
        OpenShop(CreateUser("avatarfan", "secret"), "{\"id\": 71, \"info\": {}, \"progid\": \"top\", \"type\": \"slot\", "
            + "\"properties\": [\"\", \"\", \"\", \"\", \"\", \"skin\"], \"integers\": [0, 1, 1], \"floats\": [1.2, 10.0]}");
        Click(SHOP + "Configurator/SlotPrevious");                    // the slot given again comes last
        Assert.Equal("Parte de arriba", Text("Configurator/SlotName"));
        log.Clear();
        // An empty reply means the click went through, yet no palette opens.
        Assert.Equal("", Click(SHOP + "Configurator/ToolColour"));
        Assert.Equal("ShopAvatarMenu", Screen());
        Assert.DoesNotContain(log, l => l.Contains("Exception:"));
    }

    [Fact]
    public void BuyingTakesTheCreditsRecordsOwnershipAndSavesTheAvatar()
    {
        int user = CreateUser("avatarfan", "secret");
        OpenShop(user);
        Click(SHOP + "Grid/Panel/Table/AvatarItem_82");                      // punk hair 150
        Click(SHOP + "Grid/PageNext");
        Click(SHOP + "Grid/Panel/Table/AvatarItem_86");                      // cap 100
        Click(SHOP + "Buy");
        var account = PerpetuousObjectBehaviour.Instance.Account;
        // The avatar URL contains a files path once the image is uploaded, which marks the end of
        // the purchase.
        Assert.True(FrameLoop.RunUntil(() => account.Avatar.Contains("/files/"), 10f));
        Assert.Contains(log, l => l.StartsWith("NotifyObjectsConsecution"));
        // 750 is 1000 less the hair's 150 and the cap's 100. The worn default top 83 is bought
        // along with them at no cost.
        Assert.Equal(750, Amount(user, 1));
        Assert.Equal(750, account.Credits);
        Assert.Equal(new[] { 1, 1, 1 }, new[] { Amount(user, 82), Amount(user, 83), Amount(user, 86) });
        var info = Backend("action", "GetUserInfo", "userId", user.ToString(), "objectIds", "82");
        Assert.Equal(account.Avatar, info["avatar"]);
        Assert.Equal(new List<object> { 1 }, ((Dictionary<string, object>)info["82"])["integers"]);  // worn
        // The stored avatar is downloaded and must begin with the PNG signature.
        byte[] png = new HttpClient().GetByteArrayAsync(account.Avatar).Result;
        Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, png.Take(4).ToArray());
    }

    [Fact]
    public void BuyingWhenTheUploadHostIsUnreachableKeepsThePurchaseButNotTheAvatar()
    {
        int user = CreateUser("avatarfan", "secret");
        OpenShop(user);
        // Removed after the shop opened, so only the avatar upload fails.
        Environment.SetEnvironmentVariable("UNITY_HOST_MAP", null);
        Click(SHOP + "Grid/Panel/Table/AvatarItem_82");
        AssertClickShows(SHOP + "Buy", "MessagePopup");
        // The hair is still bought: 850 is 1000 less its 150, while the stored avatar stays empty.
        Assert.Equal(new[] { 850, 1 }, new[] { Amount(user, 1), Amount(user, 82) });
        Assert.Equal("", Backend("action", "GetUserInfo", "userId", user.ToString())["avatar"]);
    }

    [Fact]
    public void UploadTakesAJpgFileAndSendsItOverHttps()
    {
        // A unique temp name keeps runs apart, and finally deletes the file.
        string file = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "avatar-" + Guid.NewGuid().ToString("N") + ".jpg");
        System.IO.File.WriteAllBytes(file, new byte[] { 0xFF, 0xD8, 0xFF, 0xD9 });
        try
        {
            WWW upload = new Web().UploadFile(file);
            Assert.StartsWith("https://", upload.url);
            Assert.True(FrameLoop.RunUntil(() => upload.isDone, 10f));
            Assert.Null(upload.error);
            // The reply's message holds a url that keeps the .jpg extension.
            Assert.EndsWith(".jpg", (string)((Dictionary<string, object>)((Dictionary<string, object>)MiniJSON.JsonDecode(upload.text))["message"])["url"]);
        }
        finally { System.IO.File.Delete(file); }
    }

    [Fact]
    public void BuyingWithTooFewCreditsShowsNotEnoughCoinsAndBuysNothing()
    {
        int user = CreateUser("avatarfan", "secret");
        OpenShop(user);
        Click(SHOP + "Tabs/TabHats");
        Click(SHOP + "Grid/Panel/Table/AvatarItem_88");                      // crown 2000, credits 1000
        AssertClickShows(SHOP + "Buy", "MessagePopup");
        // The crown's 2000 is more than the 1000 credits, so no purchase notice reaches the
        // backend. Credits stay at 1000 and the crown at 0.
        Assert.DoesNotContain(log, l => l.StartsWith("NotifyObjectsConsecution"));   // the client checks first
        Assert.Equal(new[] { 1000, 0 }, new[] { Amount(user, 1), Amount(user, 88) });
    }
}
