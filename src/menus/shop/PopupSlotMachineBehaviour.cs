using System;
using UnityEngine;

/// <summary>
/// The daily slot machine (the popup "PopupSlotMachine" that AccountBehaviour opens on the first login of
/// the day): Spin rolls the reel, which stops at random on one of its items; that prize is given to the
/// player and shown as a reward.
/// </summary>
public class PopupSlotMachineBehaviour : MonoBehaviour {
    [Serializable]
    public class Prize {
        public string progId;
        public int amount;
    }

    //! \brief The reel's items, in the order the reel shows them (one a child of the reel)
    public Prize[] prizes;

    private Slot reel;

    private Transform prizeRoot;

    private UIButton spinButton;

    void Awake() {
        reel = transform.Find("Popup/Reel").GetComponent<Slot>();
        prizeRoot = transform.Find("Popup/Prize");
        spinButton = transform.Find("Popup/Spin").GetComponent<UIButton>();
        // onFinish is static, so every reel's stop reaches this handler. The sender check filters
        // them, and OnDestroy unsubscribes.
        Slot.onFinish += OnReelStopped;
    }

    void Start() {
        // Stops at the shorter of prizes and reel children. Child i shows the sprite of prize i.
        for (int i = 0; i < prizes.Length && i < reel.transform.childCount; i++) {
            BackendGameObjectInfo item = PerpetuousObjectBehaviour.Instance.GameInfo.GameObjects[prizes[i].progId];
            reel.transform.GetChild(i).GetComponent<UISprite>().spriteName = item != null ? item["sprite"] as string : null;
        }
    }

    void OnDestroy() {
        Slot.onFinish -= OnReelStopped;
    }

    void Spin() {
        // Disabled so a new spin cannot start while the reel turns.
        spinButton.isEnabled = false;
        reel.StartRolling();
    }

    private void OnReelStopped(object sender, EventArgs args) {
        if (sender != reel) { return; }
        // The selected reel index indexes prizes directly, so prizes must cover every reel
        // position.
        Prize prize = prizes[reel.GetItemSelected()];
        AccountBehaviour account = PerpetuousObjectBehaviour.Instance.Account;
        BackendGameObjectInfo item = PerpetuousObjectBehaviour.Instance.GameInfo.GameObjects[prize.progId];
        BackendMethods3.NotifyObjectConsecution3(item.Id, ConsecutionMotiveV3.got, account.UserId, AlbeRixConfig.GameName, prize.amount, (ok, response) => {
            if (!ok) {
                MessagePopupPredefined.ShowError(Backend.instance.lastError);
                return;
            }
            // The local amount is set to the backend's "total", not increased locally.
            account.SetUserObjectAmount(prize.progId, (int)response.Response["total"]);
            // "showamount_in_reward" must be the text "true" or "false". "false" shows an amount
            // of 0.
            int amount = bool.Parse(item["showamount_in_reward"] as string) ? prize.amount : 0;
            RewardBehaviour reward = RewardBehaviour.NewInstance(amount, item["text_in_reward"] as string, item["sprite"] as string);
            reward.transform.parent = prizeRoot;
            reward.transform.localScale = Vector3.one;
            reward.transform.localPosition = Vector3.zero;
        });
    }

    void Close() {
        PerpetuousObjectBehaviour.Instance.MenuController.Hide(gameObject, MenuShownAs.Popup);
    }
}
