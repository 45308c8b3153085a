/*
 * Displays one reward as an amount, a localized caption and an icon fitted inside the icon's
 * original size. NewInstance instantiates the prefab and stores the values. Awake, which runs
 * during Instantiate, looks up the child widgets. Start runs later, after the values are set, and
 * pushes them into those widgets.
 */
using System;
using UnityEngine;
using CyteTec.Localization;

public class RewardBehaviour : MonoBehaviour
{
    public int amount { get; private set; }
    public string text { get; private set; }
    public string sprite { get; private set; }

    private UILabel labelAmount;
    private UILabel labelText;
    private UISprite spriteIcon;

    public static RewardBehaviour NewInstance(int amount, string text = null, string sprite = null)
    {
        GameObject instance = Instantiate(Resources.Load("Reward")) as GameObject;
        RewardBehaviour reward = instance.GetComponent<RewardBehaviour>();
        reward.amount = amount;
        // The caption is localized once here, at creation.
        reward.text = Localization.Localize(text);
        reward.sprite = sprite;
        return reward;
    }

    public void Awake()
    {
        labelAmount = transform.Find("Amount").GetComponent<UILabel>();
        labelText = transform.Find("Text").GetComponent<UILabel>();
        spriteIcon = transform.Find("Icon").GetComponent<UISprite>();
    }

    public void Start()
    {
        SetAmount(amount);
        SetText(text);
        SetSprite(sprite);
    }

    private void SetAmount(int amount)
    {
        // Zero or negative amounts show nothing. A positive amount gets a plus sign and culture
        // grouping, so 12500 becomes "+12,500" in an English culture.
        labelAmount.text = (amount <= 0) ? String.Empty : "+" + amount.ToString("N0", Localization.instance.CurrentCultureInfo);
    }

    private void SetText(string text)
    {
        labelText.text = (text != null) ? text : String.Empty;
    }

    private void SetSprite(string sprite)
    {
        // The icon's prior scale acts as a bounding box. The sprite is first set at native pixel
        // size and then shrunk uniformly by the tighter ratio, and it is never enlarged. For
        // example, a 100x50 box with a 200x50 sprite gives ratios 0.5 and 1, so the icon ends up
        // 100x25.
        float prevWidth = spriteIcon.transform.localScale.x;
        float prevHeight = spriteIcon.transform.localScale.y;

        spriteIcon.transform.localScale = Vector3.one;
        spriteIcon.spriteName = sprite != null ? sprite : String.Empty;
        spriteIcon.MakePixelPerfect();

        float newScale = Mathf.Min((spriteIcon.transform.localScale.x > prevWidth) ? prevWidth / spriteIcon.transform.localScale.x : 1.0f,
                                   (spriteIcon.transform.localScale.y > prevHeight) ? prevHeight / spriteIcon.transform.localScale.y : 1.0f);
        spriteIcon.transform.localScale *= newScale;
    }
}
