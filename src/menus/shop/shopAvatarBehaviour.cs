/*
 * Backs the avatar shop mannequin. At start it tells the mannequin which owned complements are
 * switched on. It derives the cart from shown slots whose complement the account does not own. Buy
 * runs a three-stage chain of callbacks: buy the cart for credits on the backend, write each
 * complement's on or off state with its colour, scale and offset, then composite the shown layers
 * into one PNG, upload it and store the returned URL as the account avatar. One InProgressObjects
 * drives the progress HUD across the stages, and OnPurchaseFinish closes the chain.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

public class shopAvatarBehaviour : MonoBehaviour {
    public MannequinReferenceBehaviour mannequinReference;

    void Awake() {
        if (null == mannequinReference) {
            throw new System.NullReferenceException("mannequinReference");
        }
    }

    // Use this for initialization
    void Start () {
        // Only owned avatarcomplement3 entities marked on by IsComplementOn are passed to the
        // mannequin as initially worn.
        AccountBehaviour accountBehaviour = PerpetuousObjectBehaviour.Instance.Account;
        ICollection<BackendEntityObject> complementsOn = new LinkedList<BackendEntityObject>();
        foreach (BackendEntityObject entityObject in accountBehaviour.GetUserObjectsByType(AlbeRixGameObjectType.avatarcomplement3.ToString())) {
            if (IsComplementOn(entityObject)) {
                complementsOn.Add(entityObject);
            }
        }
        mannequinReference.InitComplementsOn(complementsOn);
    }

    /// <summary>
    /// Keeps the mannequin's SlotsInOrder order; CombineTextures depends on this order for layer
    /// stacking.
    /// </summary>
    public IEnumerable<AvatarSlotBehaviour> GetSlotsOn() {
        ICollection<AvatarSlotBehaviour> slotsOn = new LinkedList<AvatarSlotBehaviour>();
        foreach (AvatarSlotBehaviour slotBehaviour in mannequinReference.SlotsInOrder) { 
            if (slotBehaviour.IsShown()) {
                slotsOn.Add(slotBehaviour);
            }
        }
        return slotsOn;
    }

    /// <summary>
    /// Shown slots whose complement is not avatarcomplement3 are ignored. A complement for which
    /// GetUserObjectAmount reports zero or less is treated as not owned, and its id goes into the
    /// cart.
    /// </summary>
    public IEnumerable<int> GetCart() {
        ICollection<int> cart = new LinkedList<int>();
        AccountBehaviour accountBehaviour = PerpetuousObjectBehaviour.Instance.Account;
        IEnumerable<AvatarSlotBehaviour> slotsOn = GetSlotsOn();
        foreach (AvatarSlotBehaviour slot in slotsOn) {
            if (AlbeRixGameObjectType.avatarcomplement3.ToString() != slot.Complement.Type) {
                continue;
            }
            if (0 >= accountBehaviour.GetUserObjectAmount(slot.Complement.Id, -1)) {
                cart.Add(slot.Complement.Id);
            }
        }
        return cart;
    }

    public void Buy() {
        AccountBehaviour accountBehaviour = PerpetuousObjectBehaviour.Instance.Account;
        // Credits are checked locally against the mannequin's TotalPrice before any backend call.
        // Short funds show the popup, and no purchase starts.
        if (accountBehaviour.Credits < mannequinReference.TotalPrice) {
            MessagePopupPredefined.ShowWhenNoToros();
            return;
        }
        DoBuy();
    }

    public void DoBuy() {
        // The HUD gets 100 units up front. The stages take shares of it: 100/6, about 16.7, for
        // the purchase, and 100/3, about 33.3, each for configuration and for the upload. Each
        // stage removes its share as it goes.
        float totalSteps = 100.0f;
        float slices = 3;
        InProgressObjects inProgressBuy = new InProgressObjects("AvatarSho.DoBuy");
        inProgressBuy.AddAnonymous(100.0f);
        PerpetuousObjectBehaviour.Instance.progressHUD.Show(inProgressBuy);

        // An exception thrown while the chain is starting ends the purchase as failed. Stage
        // failures reported through callbacks take the else branches below instead.
        try {
            // Step 1: Buy the complements
            float stepsPurchase = totalSteps / (slices * 2);
            PurchaseNewComplements(inProgressBuy, stepsPurchase, delegate(bool okPurchase) {
                if (okPurchase) {
                    inProgressBuy.RemoveAnonymous(stepsPurchase);
                        
                    // Step 2: Set the on/off state of each layer
                    float stepsConfigAvatar = totalSteps / slices;
                    UpdateConfiguration(inProgressBuy, stepsConfigAvatar, delegate (bool okConfig, IEnumerable<AvatarSlotBehaviour> slots) {
                        if (okConfig) {
                            // Step 3: Create and upload the new avatar's PNG
                            float stepsUploadAvatar = totalSteps / slices;
                            UploadNewAvatar(inProgressBuy, stepsUploadAvatar, slots, delegate (bool okUpload, string avatarUrl) {
                                // The URL is stored on the account even when the later user-info
                                // update failed; okUpload alone decides whether the failure popup
                                // shows.
                                if (null != avatarUrl) {
                                    PerpetuousObjectBehaviour.Instance.Account.Avatar = avatarUrl;
                                }
                                OnPurchaseFinish(okUpload);
                            });
                        } else {
                            OnPurchaseFinish(false);
                        }
                    });
                } else {
                    OnPurchaseFinish(false);
                }
            });
        } catch (Exception exception) {
            OnPurchaseFinish(false);
            Logging.LogError(exception.ToString(), exception);
        }
    }

    /// <summary>
    /// Sends one buy consecution: each cart id with amount 1, plus the credits id with minus
    /// TotalPrice. For example, cart {7, 9} at a total of 50 sends definitions [7, 9, credits] and
    /// amounts [1, 1, -50]. An empty cart skips the backend and reports success at once.
    /// </summary>
    public void PurchaseNewComplements(InProgressObjects inProgress, float steps, System.Action<bool> onDone) {
        AccountBehaviour accountBehaviour = PerpetuousObjectBehaviour.Instance.Account;
        BackendGameObjects idInfo = PerpetuousObjectBehaviour.Instance.GameInfo.GameObjects;
        IEnumerable<int> cart = GetCart();
        List<int> newComplementsId = new List<int>(cart);
        if (0 < newComplementsId.Count) {
            // Add the credits consumption
            List<int> newComplementsTotals = new List<int>();
            for (int index = 0, count = newComplementsId.Count; index < count; index++) {
                newComplementsTotals.Add(1);
            }
            List<int> definitions = new List<int>(newComplementsId);
            List<int> amounts = new List<int>(newComplementsTotals);
            int totalPrice = (int)mannequinReference.TotalPrice;
            definitions.Add(idInfo.GetId("credits")); amounts.Add(-totalPrice);
            BackendMethods3.NotifyObjectsConsecution3(accountBehaviour.UserId,
                ConsecutionMotiveV3.buy, AlbeRixConfig.GameName, definitions, amounts, null,
                delegate (bool ok, BackendResponse response) {
                    if (ok) {
                        // On success the local credits drop by the same price. The response's
                        // amounts list is paired with the cart ids by position, and the trailing
                        // credits entry is not read.
                        PerpetuousObjectBehaviour.Instance.Account.Credits -= totalPrice;
                        ICollection<int> totals = new LinkedList<int>();
                        using (IEnumerator<int> complementIdEnumerator = newComplementsId.GetEnumerator()) {
                            IEnumerator finalAmountEnumerator = (response.Response["amounts"] as IEnumerable).GetEnumerator();
                            while (complementIdEnumerator.MoveNext()) {
                                finalAmountEnumerator.MoveNext();
                                totals.Add((int)finalAmountEnumerator.Current);
                            }
                        }
                        StartCoroutine(PurchaseNewComplementsProcessOk(inProgress, steps, newComplementsId, totals, onDone));
                    } else {
                        Logging.LogError(response.Error.ToString(), (Exception)null);
                        onDone(ok);
                    }
                });
        } else {
            onDone(true);
        }
    }

    /// <summary>
    /// Records each bought complement locally with its amount from the backend, one per frame,
    /// removing steps / count from the progress each time. It then refreshes the catalogue entries
    /// for the new ids, removes the whole steps share, and reports the refresh result.
    /// </summary>
    IEnumerator PurchaseNewComplementsProcessOk(InProgressObjects inProgress, float steps, IEnumerable<int> newComplementsId, ICollection<int> totals, System.Action<bool> onDone) {
        AccountBehaviour accountBehaviour = PerpetuousObjectBehaviour.Instance.Account;
        float step = steps / totals.Count;
        using (IEnumerator<int> complementIdEnumerator = newComplementsId.GetEnumerator()) {
            using (IEnumerator<int> totalEnumerator = totals.GetEnumerator()) {
                while (complementIdEnumerator.MoveNext()) {
                    totalEnumerator.MoveNext();
                    BackendEntityObject newEntityObject = new BackendEntityObject(complementIdEnumerator.Current,
                        totalEnumerator.Current, null, AlbeRixGameObjectType.avatarcomplement3.ToString(), null);
                    accountBehaviour.SetUserObjectAmount(newEntityObject);
                    inProgress.RemoveAnonymous(step);
                    yield return null;
                }
            }
        }

        PerpetuousObjectBehaviour.Instance.GameInfo.RefreshGameRemoteList(newComplementsId, delegate (bool ok) {
            inProgress.Remove(steps);
            onDone(ok);
        });
    }
        
    /// <summary>
    /// Builds an entry for every complement. Shown slots are on with their colour, scale and
    /// vertical offset. Initial complements that are no longer shown are off with neutral values.
    /// The progress share is split evenly over the entries; for example, 33.3 over 4 entries gives
    /// about 8.3 each.
    /// </summary>
    void UpdateConfiguration(InProgressObjects inProgress, float steps, System.Action<bool, IEnumerable<AvatarSlotBehaviour>> onDone) {
        IEnumerable<AvatarSlotBehaviour> slots = GetSlotsOn();
        IEnumerable<BackendGameObjectInfo> initialComplements = mannequinReference.InitialComplements;
        HashSet<int> complementsIdUnused = new HashSet<int>();
        foreach (BackendGameObjectInfo initialItem in initialComplements) {
            complementsIdUnused.Add(initialItem.Id);
        }
        Dictionary<int, BackendExtraData> idToExtradata = new Dictionary<int, BackendExtraData>();
        // Start with the ON state
        foreach (AvatarSlotBehaviour slot in slots) {
            int id = slot.Complement.Id;
            // Removing the shown ids leaves only the initial complements that were taken off.
            complementsIdUnused.Remove(id);
            idToExtradata[id] = EntityObjectAccessor.BuildAvatarComplement(true,
                slot.GetColor(), slot.ScaledPercentage, slot.MovedPixels.y);
        }
        // Continue with the OFF state
        foreach (int id in complementsIdUnused) {
            idToExtradata[id] = EntityObjectAccessor.BuildAvatarComplement(false, new Color(), 1.0f, 0.0f);
        }
        StartCoroutine(SetConfiguration(inProgress, steps / idToExtradata.Count, idToExtradata, delegate (bool ok) {
            onDone(ok, slots);
        }));
    }

    /// <summary>
    /// Handles one dictionary entry per pass. It takes whichever entry enumerates first, removes
    /// it, waits a frame, and sends UpdateOwnership. On success it updates the local entity's extra
    /// data and starts itself again on the smaller dictionary. The first failure ends the chain,
    /// and an empty or null dictionary reports success. The dictionary passed in is emptied as it
    /// goes.
    /// </summary>
    IEnumerator SetConfiguration(InProgressObjects inProgress, float step, Dictionary<int, BackendExtraData> idToExtradata,
                System.Action<bool> onDone) {
        if (null != idToExtradata && 0 < idToExtradata.Count) {
            Dictionary<int, BackendExtraData>.Enumerator firstEntry = idToExtradata.GetEnumerator();
            firstEntry.MoveNext();
            int id = firstEntry.Current.Key;
            BackendExtraData extraData = firstEntry.Current.Value;
            idToExtradata.Remove(id);
            inProgress.RemoveAnonymous(step);
            yield return null;
            BackendMethods3.UpdateOwnership(PerpetuousObjectBehaviour.Instance.Account.UserId,
                new BackendObjectDefinition(id), extraData, ConsecutionMotiveV3.buy, null,
                delegate (bool ok, BackendResponse resposne) {
                    if (ok) {
                        BackendEntityObject entityObject = PerpetuousObjectBehaviour.Instance.Account.GetUserObject(id);
                        entityObject.ExtraData.Update(extraData);
                        StartCoroutine(SetConfiguration(inProgress, step, idToExtradata, onDone));
                    } else {
                        onDone(ok);
                    }
                });
        } else {
            onDone(true);
        }
    }

    /// <summary>
    /// A complement counts as on only when its avatarcomplement_is_on extra data reads as the long
    /// 1. Null entities and other types count as off.
    /// </summary>
    bool IsComplementOn(BackendEntityObject entityObject) {
        return null != entityObject
            && AlbeRixGameObjectType.avatarcomplement3.ToString() == entityObject.Type
            && 1 == EntityObjectAccessor.GetExtraData<long>(entityObject, AlbeRixEntityObjectTypeInfo.avatarcomplement_is_on, null);
    }

    /// <summary>
    /// Composites the shown layers, uploads the PNG, and when a URL comes back saves it in the
    /// backend user info. onDone gets the user-info result with the URL, or false with null when
    /// the upload gave no URL.
    /// </summary>
    void UploadNewAvatar(InProgressObjects inProgress, float steps, IEnumerable<AvatarSlotBehaviour> slots, System.Action<bool, string> onDone) {
        StartCoroutine(CombineTextures(inProgress, steps, slots, delegate(Texture2D combined) {
            StartCoroutine(UploadTexture(CreateUploadTextureWWW(combined), delegate (string avatarUrl) {
                if (null != avatarUrl) {
                    BackendUserInfo newInfo = new BackendUserInfo(new Dictionary<string, object>() {
                        { BackendUserInfoKey.userId.ToString(), PerpetuousObjectBehaviour.Instance.Account.UserId },
                        { BackendUserInfoKey.avatar.ToString(), avatarUrl }
                    });
                    BackendMethods3.SetUserInfo(newInfo, delegate (bool ok, BackendResponse response) {
                        onDone(ok, avatarUrl);
                    });
                } else {
                    onDone(false, avatarUrl);
                }
            }));
        }));
    }

    /// <summary>
    /// The first pass rescales each slot's complement texture, and its model texture when present,
    /// by ScaledPercentage and caches it by id. The largest width and height seen set baseX and
    /// baseY to half of each, a shared centre. For example, widths 200 and 300 give baseX 150, so a
    /// 200-wide texture with zero offset starts at x 50. Each pass removes half of steps from
    /// progress and waits a frame.
    /// </summary>
    IEnumerator CombineTextures(InProgressObjects inProgress, float steps, IEnumerable<AvatarSlotBehaviour> slots, System.Action<Texture2D> onDone) {
        float step = steps / 2;

        // Load models
        Dictionary<int, Texture2D> idToTexture = new Dictionary<int, Texture2D>();
        float baseX = 0.0f;
        float maxWidth = float.MinValue;
        float baseY = 0.0f;
        float maxHeight = float.MinValue;
        using (IEnumerator<AvatarSlotBehaviour> slot = slots.GetEnumerator()) {
            while (slot.MoveNext()) {
                float scale = slot.Current.ScaledPercentage;
                Texture2D textureSource = (Texture2D) slot.Current.TextureComplement.mainTexture;
                int newWidth = (int) (textureSource.width * scale);
                int newHeight = (int) (textureSource.height * scale);
                // A scale of exactly 1 reuses the source texture without resampling.
                Texture2D slotTexture = (1.0f != scale) ? UtilTexture.BilinearScale(textureSource, newWidth, newHeight) :
                    textureSource;
                if (slotTexture.width > maxWidth) {
                    maxWidth = slotTexture.width; baseX = maxWidth / 2;
                }
                if (slotTexture.height > maxHeight) {
                    maxHeight = slotTexture.height; baseY = maxHeight / 2;
                }
                idToTexture[slot.Current.Complement.Id] = slotTexture;
                if (null != slot.Current.TextureModel.mainTexture) {
                    textureSource = (Texture2D) slot.Current.TextureModel.mainTexture;
                    newWidth = (int) (textureSource.width * scale);
                    newHeight = (int) (textureSource.height * scale);
                    slotTexture = (1.0f != scale) ? UtilTexture.BilinearScale(textureSource, newWidth, newHeight) :
                        textureSource;
                    if (slotTexture.width > maxWidth) {
                        maxWidth = slotTexture.width; baseX = maxWidth / 2;
                    }
                    if (slotTexture.height > maxHeight) {
                        maxHeight = slotTexture.height; baseY = maxHeight / 2;
                    }
                    idToTexture[slot.Current.Model.Id] = slotTexture;
                }
            }
        }

        inProgress.RemoveAnonymous(step);
        yield return null;

        // Combine
        List<Texture2DOffset> textures2DOffset = new List<Texture2DOffset>();
        // Each insert goes to index 0, so later slots come first in the final list, and a slot's
        // complement sits just before its model.
        using (IEnumerator<AvatarSlotBehaviour> slot = slots.GetEnumerator()) {
            while (slot.MoveNext()) {
                Texture slotTexture = null;
                if (null != slot.Current.TextureModel.mainTexture) {
                    slotTexture = idToTexture[slot.Current.Model.Id];
                    textures2DOffset.Insert(0, new Texture2DOffset((Texture2D) slotTexture,
                        (int) (slot.Current.ModelOffset.x - slotTexture.width / 2 + baseX),
                        (int) (slot.Current.ModelOffset.y - slotTexture.height / 2 + baseY), slot.Current.TextureModel.color));
                }
                slotTexture = idToTexture[slot.Current.Complement.Id];
                textures2DOffset.Insert(0, new Texture2DOffset((Texture2D) slotTexture,
                    (int) (slot.Current.Offset.x + slot.Current.MovedPixels.x - slotTexture.width / 2 + baseX),
                    (int) (slot.Current.Offset.y + slot.Current.MovedPixels.y - slotTexture.height / 2 + baseY), slot.Current.GetColor()));
            }
        }

        inProgress.RemoveAnonymous(step);
        yield return null;

        onDone(UtilTexture.Combine(new List<Texture2DOffset>(textures2DOffset).ToArray()));
    }

    /// <summary>
    /// Encodes the texture as PNG and returns the WWW that uploads it. The file name carries the
    /// account's user name and the pixel size, as in avatar_{user}_256x512.png.
    /// </summary>
    public static WWW CreateUploadTextureWWW(Texture2D texture) {
        byte[] png = texture.EncodeToPNG();
        string fileName = string.Format("avatar_{0}_{1}x{2}.png",
                                PerpetuousObjectBehaviour.Instance.Account.UserName, texture.width, texture.height);
        Web web = new Web();
        return web.UploadFile(ImageFile.InstanceNew(png, fileName));
    }

    /// <summary>
    /// Waits for the upload through Web.YieldWWW, then expects a JSON body whose boolean result is
    /// true and whose message object holds the url. Any failed step leaves the URL null, and onDone
    /// receives that null.
    /// </summary>
    public static IEnumerator UploadTexture(WWW wwwUpload, System.Action<string> onDone) {
        bool ok = true;
        Web web = new Web();
        return web.YieldWWW(wwwUpload, delegate(bool uploadOk, WWW www) {
            string avatarUrl = null;
            ok = uploadOk;
            if (ok) {
                Dictionary<string, object> deserialized = null;
                if (ok) {
                    deserialized = (Dictionary<string, object>) MiniJSON.JsonDecode(www.text);
                    ok = (bool) deserialized["result"];
                }
                if (ok) {
                    Dictionary<string, object> dictMessage = (Dictionary<string, object>) deserialized["message"];
                    avatarUrl = (string) dictMessage["url"];
                }
            }
            onDone(avatarUrl);
        });
    }

    /// <summary>
    /// Each outcome of the chain in DoBuy ends here. The progress HUD is hidden in every case, and
    /// a connection popup is shown on failure.
    /// </summary>
    void OnPurchaseFinish(bool ok) {
        PerpetuousObjectBehaviour.Instance.progressHUD.Hide();
        if (!ok) {
            MessagePopupPredefined.ShowNeedConnection(null);
        }
    }
}
