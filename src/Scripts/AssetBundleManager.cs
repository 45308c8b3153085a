/*
 * Keeps one persistent manager that maps program ids to AssetBundleRef entries holding a URL, a
 * version, a load state and a bundle. GetAsset is a coroutine: an unregistered id or version 0
 * loads from Resources; otherwise it loads the bundle through the cache, waits for any concurrent
 * load, takes the asset, and unloads the bundle again. The result reaches the caller only through
 * onFinish, so GetAsset must be run with StartCoroutine.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class AssetBundleManager : MonoBehaviour
{
    private static AssetBundleManager instance;

    Dictionary<string, AssetBundleRef> dictAssetBundleRefs;

    public static AssetBundleManager Instance
    {
        get
        {
            if (instance == null)
            {
                // Reuses a manager already in the scene, or else creates a persistent object;
                // AddComponent runs Awake, which creates the dictionary.
                instance = FindObjectOfType(typeof(AssetBundleManager)) as AssetBundleManager;

                if (instance == null)
                {
                    GameObject container = new GameObject("AssetBundleManager");
                    DontDestroyOnLoad(container);
                    instance = container.AddComponent<AssetBundleManager>();
                }
            }

            return instance;
        }
    }

    void Awake()
    {
        // The first manager keeps itself; any later one destroys its whole GameObject.
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
            dictAssetBundleRefs = new Dictionary<string, AssetBundleRef>();
        }
        else
        {
            Destroy(gameObject);
        }
    }

    public void AddAssetBundle(string progId, string url, int version)
    {
        AssetBundleRef abRef = new AssetBundleRef(progId, url, version);

        if (dictAssetBundleRefs.ContainsKey(progId))
        {
            // Re-registering an id replaces the whole entry with a new reference.
            dictAssetBundleRefs[progId] = abRef;
        }
        else
        {
            dictAssetBundleRefs.Add(progId, abRef);
        }
    }

    public IEnumerator GetAsset(string assetName, string bundleProgId, Action<UnityEngine.Object> onFinish)
    {
        UnityEngine.Object result = null;

        if (dictAssetBundleRefs.ContainsKey(bundleProgId))
        {
            AssetBundleRef abRef = dictAssetBundleRefs[bundleProgId];
            int version = abRef.Version;

            // Version 0 means the asset is read from Resources, not from a bundle.
            if (version == 0)
                result = GetAssetFromResources(assetName);
            else
            {
                AssetBundle assetBundle = GetAssetBundle(bundleProgId);
                if (assetBundle == null)
                {
                    // Retries while the bundle is missing and its state is UNLOADED or LOADING; an
                    // ERROR state ends the loop and the result stays null.
                    do
                    {
                        yield return StartCoroutine(LoadFromCacheOrDownload(bundleProgId));
                        assetBundle = GetAssetBundle(bundleProgId);
                    } // another request may have loaded and unloaded it meanwhile: load it again
                    while (assetBundle == null && (abRef.State == AssetBundleRef.assetBundleState_t.UNLOADED
                                                   || abRef.State == AssetBundleRef.assetBundleState_t.LOADING));
                }

                if (assetBundle != null)
                    result = assetBundle.Load(assetName);
                
                // The bundle is unloaded after every request with false, keeping loaded objects,
                // so the next request loads it again through the cache.
                Unload(bundleProgId, false);
            }
        }
        else
            result = GetAssetFromResources(assetName);
        
        // Receives null when the download failed or the asset was not found.
        onFinish(result);
    }

    public UnityEngine.Object GetAssetFromResources (string assetName) {
        return Resources.Load(assetName);
    }

    public AssetBundle GetAssetBundle(string bundleProgId)
    {
        Debug.Log("GetAssetBundle");
        AssetBundle result = null;

        // Returns a bundle only in the LOADED state, so callers treat null as not ready.
        if (dictAssetBundleRefs.ContainsKey(bundleProgId) && dictAssetBundleRefs[bundleProgId].State == AssetBundleRef.assetBundleState_t.LOADED)
        {
            result = dictAssetBundleRefs[bundleProgId].BundleRef;
        }

        return result;
    }

    private IEnumerator LoadFromCacheOrDownload(string bundleProgId)
    {
        Debug.Log("LoadFromCacheOrDownload");
        if (dictAssetBundleRefs.ContainsKey(bundleProgId))
        {
            // A second caller polls each frame until the first caller's load finishes, without
            // starting another download.
            if (dictAssetBundleRefs[bundleProgId].State == AssetBundleRef.assetBundleState_t.LOADING) //Is already loading.
            {
                while (dictAssetBundleRefs[bundleProgId].State == AssetBundleRef.assetBundleState_t.LOADING) //Wait!
                {
                    yield return null;
                }
            } else {
                // Marked LOADING before the first yield so concurrent coroutines see it and wait.
                dictAssetBundleRefs[bundleProgId].State = AssetBundleRef.assetBundleState_t.LOADING;
                while (!Caching.ready)
                {
                    yield return null;
                }
                string url = dictAssetBundleRefs[bundleProgId].Url;
                int version = dictAssetBundleRefs[bundleProgId].Version;
                // The version decides whether a cached copy can be reused; disposing the WWW does
                // not drop the bundle kept in BundleRef.
                using (WWW www = WWW.LoadFromCacheOrDownload(url, version))
                {
                    yield return www;
                    if (www.error == null)
                    {
                        dictAssetBundleRefs[bundleProgId].BundleRef = www.assetBundle;
                        dictAssetBundleRefs[bundleProgId].State = AssetBundleRef.assetBundleState_t.LOADED;
                    } else
                    {
                        Logging.LogError("WWW download:" + www.error, (Exception)null);
                        // The ERROR state stops GetAsset's retry loop.
                        dictAssetBundleRefs[bundleProgId].State = AssetBundleRef.assetBundleState_t.ERROR;
                    }
                }
            }
        } else
        {
            yield return null;
        }
    }

    public void Unload(string bundleProgId, bool allObjects = false)
    {
        // The entry is always reset to UNLOADED, even if no bundle was loaded; allObjects false
        // leaves objects already taken from the bundle alive.
        if (dictAssetBundleRefs.ContainsKey(bundleProgId))
        {
            if (dictAssetBundleRefs[bundleProgId].BundleRef != null)
                dictAssetBundleRefs[bundleProgId].BundleRef.Unload(allObjects);
            dictAssetBundleRefs[bundleProgId].BundleRef = null;
            dictAssetBundleRefs[bundleProgId].State = AssetBundleRef.assetBundleState_t.UNLOADED;
        }
    }
}
