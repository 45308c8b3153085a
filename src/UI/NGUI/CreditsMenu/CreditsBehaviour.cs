/*
 * Builds a scrolling credits list from backend game objects of type "credits" and shows a version
 * string in a label. Start creates one label prefab for each entry with a non-empty description
 * and stacks them downward, adding an extra gap by level. It then measures the total height.
 * Update moves the container upward and snaps it back once it has passed that height plus the clip
 * window. OnEnable re-localizes the stored labels, but only after Start has filled them.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Text;
using CyteTec.Localization;

public class CreditsBehaviour : UnityEngine.MonoBehaviour
{
	public float speed;
    public UILabel labelVersion;

	private UnityEngine.Transform credits;
    private float heighMax;
    private UnityEngine.Vector3 posInit;
    /// <summary>
    /// Stays null until Start runs, so OnEnable uses it to tell whether the labels exist yet.
    /// </summary>
    private List<int> idCredits;

    /// <summary>
    /// Keyed by raw description text, so for duplicate texts only the first label is kept and
    /// re-localized.
    /// </summary>
    private Dictionary<string, UILabel> labels;

    public float level0Jump=20f;
    public float level1Jump=45f;

    void Awake()
    {
        if(labelVersion != null)
        {
           labelVersion.text = GetVersionText();
        }
    }

    void Start()
    {
        idCredits = PerpetuousObjectBehaviour.Instance.GameInfo.GameObjects.GetIdsByType("credits") as List<int>;
		credits = transform.FindChild("ClippingCredits/Label");
        labels = new Dictionary<string, UILabel>();
        float accMove = 0.0f;
        foreach (int creditId in idCredits)
        {
            BackendGameObjectInfo gameInfo = PerpetuousObjectBehaviour.Instance.GameInfo.GameObjects[creditId];
            int level = Convert.ToInt32(((Dictionary<string, object>)gameInfo["info"])["level"].ToString());
            string text = gameInfo["description"] as string;
            if (!string.IsNullOrEmpty(text))
            {
                // Gaps are truncated to whole units, and levels other than 0 or 1 get no extra
                // gap.
                if(level == 0)
                {
                    accMove -= (int)level0Jump;
                }
                else if(level == 1)
                {
                    accMove -= (int)level1Jump;
                }
                // The prefab path comes from the level, so level 2 loads "Credits/LabelLevel2".
                GameObject instance = (GameObject)Instantiate(Resources.Load("Credits/LabelLevel" + level.ToString()));
                instance.transform.parent = credits;
                instance.transform.localRotation = Quaternion.identity;              
                // The x scale is used for both axes, multiplied by the UIRoot's y scale, and z is
                // set to zero.
                instance.transform.localScale = new Vector3(instance.transform.localScale.x * NGUITools.FindInParents<UIRoot>(gameObject).transform.localScale.y, instance.transform.localScale.x * NGUITools.FindInParents<UIRoot>(gameObject).transform.localScale.y, 0f);
                instance.GetComponent<UILabel>().text = Localization.Localize(text);
                instance.transform.localPosition = new Vector3(0, accMove, 0);
                // Converts the label's world height into local units: a height of 0.5 at root
                // scale 0.01 gives 50, so the next label starts 50 lower.
                accMove -= (int)(NGUIMath.CalculateAbsoluteWidgetBounds(instance.transform).size.y / NGUITools.FindInParents<UIRoot>(gameObject).transform.localScale.y);
                if(!labels.ContainsKey(text))
                {
                    labels.Add(text, instance.GetComponent<UILabel>());
                }
            }
		}
       
        posInit = credits.localPosition;
        float height = NGUIMath.CalculateAbsoluteWidgetBounds(credits).size.y / NGUITools.FindInParents<UIRoot>(gameObject).transform.localScale.y;
        // Adds the panel's clip height so that the last line scrolls fully out of view before the
        // reset.
        heighMax = height + transform.FindChild("ClippingCredits").GetComponent<UIPanel>().clipRange.w;
        // Runs once, so an inspector value of 50 scrolls 0.5 units per second.
        speed = speed / 100;
    }
    void OnEnable()
    {
        // Re-localizes the texts on every enable after the first, so they follow a language
        // change.
        if (idCredits != null)
        { 
            foreach(KeyValuePair<string, UILabel> i in labels)
            {
                i.Value.text = Localization.Localize(i.Key);
            }
        }
    }
    void Update()
    {
		credits.Translate(Vector3.up * speed * Time.deltaTime);

        if (credits.localPosition.y > posInit.y + heighMax)
        {
            credits.localPosition = posInit;
        }
    }
    private string GetVersionText()
    {
        string versionName = ConfigAsset.Instance.VersionName;
        int versionNumber = ConfigAsset.Instance.VersionNumber;
        ConfigAssetVersion configAssetVersion = ConfigAsset.Instance.Version;
        // A release build shows no channel suffix.
        string version = configAssetVersion == ConfigAssetVersion.release ? null : configAssetVersion.ToString();
        string revision = ConfigAsset.Instance.VersionRevision;

        StringBuilder versionRevision = new StringBuilder();
        if (!string.IsNullOrEmpty(version))
        {
            versionRevision.AppendFormat(" {0}", version);
        }      
        if (!string.IsNullOrEmpty(revision))
        {
            versionRevision.AppendFormat(" {0}", revision);
        }
        
        // For example, name "1", number 3 and revision "r5" on release give "v.1.3 r5".
        return string.Format("v.{0}.{1}{2}", versionName, versionNumber, versionRevision.ToString());
    }
}
