/*
 * Drives the settings panel. On first Awake it becomes the single instance and builds one button
 * per ButtonsConfig entry under Options; later copies destroy themselves. Showing rotates the
 * object tagged Engranaje to -180 degrees and slides the root to local zero. Hiding rotates it
 * back to 0 and slides the root up by 809.41, and abierto tracks which state is current.
 */
using System.Collections.Generic;
using UnityEngine;
using Framework;

public class SettingsBehaviour : MonoBehaviour
{
    public static SettingsBehaviour instance;
    public List<SettingButtonConfig> ButtonsConfig;

    GameObject engranaje, options, root;
    List<GameObject> buttons;
    bool abierto;

    public SoundConfig toolsShowSound, toolsHideSound;

    void Awake()
    {
        // Only the first SettingsBehaviour to wake builds buttons; any later one destroys its
        // whole GameObject.
        if(instance == null){

            engranaje = GameObject.FindGameObjectWithTag("Engranaje");
            root = transform.FindChild("ClippedPanel/Root").gameObject;
            options = transform.FindChild("ClippedPanel/Root/Options").gameObject;
            buttons = new List<GameObject>();

            foreach (SettingButtonConfig config in ButtonsConfig) {
                GameObject settingButton = SettingButtonBehaviour.InstantiateNew(options.transform, config);
                buttons.Add(settingButton);
            }

            // Flags the background stretcher to reposition once the buttons exist.
            root.transform.FindChild("Background").GetComponent<UIGameObjectStrech>().repositionNow = true;
            instance = this;
        }
        else if(instance != this) {
            GameObject.Destroy(gameObject);
        }
    }

    void OnDisable()
    {
        if(abierto) {
            // Closing with 0.01-second tweens snaps the panel shut, so it is not left open while
            // disabled.
            HideConfig(0.01f, 0.01f);
        }
    }

    public void SetButtonActive(string buttonName, bool active)
    {
        // An unknown button name finds nothing, and the call then does nothing.
        Transform buttonTransform = GameObjectUtil.FindChildRecursively(transform, buttonName);
        if(buttonTransform != null) {
            buttonTransform.gameObject.SetActive(active);

            Transform options = GameObjectUtil.FindChildRecursively(transform, "Options");
            UIGrid grid = options != null ? options.GetComponent<UIGrid>() : null;
            if(grid != null) {
                grid.repositionNow = true;
            }
        }
    }

    public void ClickButton(bool hide = true)
    {
        if(hide) {
            HideConfig(1,1);
        }
    }

    private void ShowHideConfig()
    {
        if(!abierto){
            NGUITools.PlaySound(toolsShowSound.clip, toolsShowSound.volume, toolsShowSound.pitch);
            ShowConfig(1,1);
        }
        else{
            NGUITools.PlaySound(toolsHideSound.clip, toolsHideSound.volume, toolsHideSound.pitch);
            HideConfig(1,1);
        }
    }

    private void ShowConfig(float wheelSpeed, float buttonsSpeed)
    {
        root.transform.FindChild("Options").GetComponent<UIGrid>().repositionNow = true;
        root.transform.FindChild("Background").GetComponent<UIGameObjectStrech>().repositionNow = true;

        RotateGear(-180, wheelSpeed);
        AdjustButtons(buttonsSpeed);

        abierto = true;
    }
    private void HideConfig(float wheelSpeed, float buttonsSpeed)
    {
        RotateGear(0, wheelSpeed, 0);
        AdjustButtons(buttonsSpeed, 0);

        abierto = false;
    }


    private void RotateGear(float degrees, float wheelSpeed, float? position = null)
    {
        TweenRotation.Begin(engranaje, wheelSpeed, Quaternion.Euler(0, 0, degrees)).method = UITweener.Method.EaseInOut;
    }

    private void AdjustButtons(float buttonsSpeed, float? position = null)
    {
        Vector3 p = new Vector3(0, 809.41f, 0);
        UITweener.Method method = UITweener.Method.EaseInOut;

        // Any non-null position, even the 0 from HideConfig, keeps the raised offset (0, 809.41,
        // 0). Only the null from ShowConfig moves the root to local zero, so the position's own
        // value is never used.
        if(position == null)
        {
            p = Vector3.zero;
        }

        TweenPosition.Begin(root, buttonsSpeed, p).method = method;
    }

    public void BackgroundReposition()
    {
        root.transform.FindChild("Background").GetComponent<UIGameObjectStrech>().repositionNow = true;
    }
}
