/*
 * Provides DNS lookups from a single persistent Unity component. Instance obtains it through
 * SingletoneUnity under the object name "__NetUtil__", and Awake destroys any later copy so
 * INSTANCE remains the first one.
 */
using System;
using System.Net;
using UnityEngine;
using CyteTec.Concurrent;

public class NetUtil : MonoBehaviour {

    private const string GAMEOBJECT_NAME = "__NetUtil__";
    private static NetUtil INSTANCE = null;
    private static bool    DESTROYED = false;

    public static NetUtil Instance {
        get {
            INSTANCE = SingletoneUnity.Instantiate<NetUtil>(INSTANCE, GAMEOBJECT_NAME);
            return INSTANCE;
        }
    }

    /// <summary>
    /// Blocks until Dns.GetHostAddresses returns and lets its exceptions propagate.
    /// </summary>
    public IPAddress[] NSLookUpSync(string domain)
    {
        return Dns.GetHostAddresses(domain);
    }

    /// <summary>
    /// Use NS Look to transform de domain in an IP
    /// </summary>
    /// <param name="domain"></param>
    /// <param name="onDone">params: array of ips</param>
    public void NSLookUpAsync(string domain, Action<CoroutineResult<IPAddress[]>> onDone)
    {
        // With a null onDone, nothing is started.
        if (onDone != null)
        {
            base.StartCoroutine(Coroutines.WaitAndRetry(0, () => { 
                IPAddress[] ips         = null;
                Exception   excep       = null;
                try
                {
                    ips = this.NSLookUpSync(domain);
                }
                catch (Exception e)
                {
                    excep = e;
                }

                // An exception from the lookup is carried inside the result instead of being
                // thrown, so onDone receives a result in both cases.
                CoroutineResult<IPAddress[]> result = (excep != null) ? new CoroutineResult<IPAddress[]>(excep) : new CoroutineResult<IPAddress[]>(ips);

                // Notify with onDone
                onDone(result);                
            }));
        }
    }    

    /////////////////////////////
    // Mono callbacks
    /////////////////////////////

    void Awake()
    {
        if ((null != INSTANCE) && (this != INSTANCE))
        {
            Destroy(this);
        }
        else
        {
            INSTANCE = this;
            // Keeps the component alive across scene loads.
            DontDestroyOnLoad(this);
        }
    }

    void OnDestroy()
    {
        if (this == INSTANCE)
        {
            DESTROYED = true;
        }
    }
}
