/*
 * Holds the settings of a message popup: text, button labels, icon, stack trace, whether quitting
 * is allowed, icon rotation, and optional icon and doll image URLs. The constructor reads these
 * from a string-keyed dictionary and leaves each field at its default when its key is absent. The
 * static scaleTexture shrinks a transform so that it fits a width and height box.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using CyteTec;
using CyteTec.Concurrent;

public class MessagePopupConfig
{
    //datos configurables del popup
    #region CONSTANTS
    public static string DEFAULT_DOLL = "default";
    public static string CRYING_DOLL = "crying";
    public static string WORKER_DOLL = "worker";
    #endregion

    private string id = "default";
    public string Id{ get{return id;} set{ id = value; }}

    private string text = string.Empty;
    public string Text { get { return text; } set { text = value; } }
    
    private string accept;
    public string Accept { get { return accept; } set { accept = value; } }
    
    private string cancel;
    public string Cancel { get { return cancel; } set { cancel = value; } }
    
    private string unlokedicon;
    public string Unlokedicon { get { return unlokedicon; } set { unlokedicon = value; } }
    
    private string stacktrace;
    public string Stacktrace { get { return stacktrace; } set { stacktrace = value; } }
    
    private bool enableQuit = true;
    public bool EnableQuit { get { return enableQuit; } set { enableQuit = value; } }
    
    private bool rotate;
    public bool Rotate { get { return rotate; } set { rotate = value; } }

    //datos para las imagenes de tienda y swap
    public string IconUrl { get; private set; }
    public bool IconIsUrl{ get{ return this.isIcon;} }
    private int widthDoll = 225; 
    private int heightDoll = 352;
    private bool isDoll;

    private int widthIcon = 150;
    private int heightIcon = 150;
    private bool isIcon;
    
    public string DollUrl { get; private set; }
    public bool DollIsUrl{ get{ return (this.DollUrl != null);} }


    public static void scaleTexture(Transform transform, int width, int height)
    {
        // An axis factor drops below 1 only when the current scale exceeds its limit, and the
        // smaller factor is applied to both axes so the aspect ratio holds. For example, a scale
        // of 300×200 into 150×150 gives factors 0.5 and 0.75, and 0.5 yields 150×100; a transform
        // already inside the box keeps factor 1 and is not enlarged.
        float scaleFactorWidth = transform.localScale.x > (float)width ? (float)width / transform.localScale.x : 1f;
        float scaleFactorHeight = transform.localScale.y > (float)height ? (float)height / transform.localScale.y : 1f;
        float scaleFactorMin = Math.Min(scaleFactorWidth, scaleFactorHeight);

        transform.localScale = new Vector2(transform.localScale.x * scaleFactorMin, transform.localScale.y * scaleFactorMin);
    }


    public MessagePopupConfig(Dictionary<string, object> configObjects = null)
    {
        // A null argument becomes an empty dictionary, so every property keeps its default: id
        // "default", empty text and quitting enabled.
        if (configObjects == null) configObjects = new Dictionary<string, object>();

        if (configObjects.ContainsKey("id"))
        {
            // The as cast gives null when the value is present but is not a string, and this also
            // applies to the other string keys below.
            this.id = configObjects["id"] as string;
        }

        if (configObjects.ContainsKey("text"))
        {
            this.text = configObjects["text"] as string;
        }
        
        if (configObjects.ContainsKey("accept"))
        {
            this.accept = configObjects["accept"] as string;
        }

        if (configObjects.ContainsKey("cancel"))
        {
            this.cancel = configObjects["cancel"] as string;
        }

        if (configObjects.ContainsKey("unlokedicon"))
        {
            this.unlokedicon = configObjects["unlokedicon"] as string;
        }

        if (configObjects.ContainsKey("stacktrace"))
        {
            this.stacktrace = configObjects["stacktrace"] as string;
        }

        if (configObjects.ContainsKey("enableQuit"))
        {
            // Unlike the string keys, this is a direct unboxing cast: a value that is not a bool
            // throws InvalidCastException, and a null value throws NullReferenceException.
            this.enableQuit = (bool)configObjects["enableQuit"];
        }

        if (configObjects.ContainsKey("rotateIcon"))
        {
            // Read from the key "rotateIcon", not "rotate".
            this.rotate = (bool)configObjects["rotateIcon"];
        }

        this.IconUrl = configObjects.ContainsKey("urlIcon") ? configObjects["urlIcon"] as string : null;

        // DollIsUrl is true only when this ends up non-null, that is, when dollIcon is present and
        // holds a string.
        this.DollUrl = configObjects.ContainsKey("dollIcon") ? configObjects["dollIcon"] as string : null;
    }

}
