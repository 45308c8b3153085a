/*
 * Spins a sprite while the backend is not connected and hides it once the backend connects.
 * OnEnable applies the current backend state and then subscribes. Update turns the sprite around Z
 * each frame while it is active.
 */
using System;
using UnityEngine;

public class MiniSpriteStateBehaviour : MonoBehaviour
{
    public UISprite SpriteRotative;

    /// <summary>
    /// Degrees per second around Z. At -500 and a 0.02 s frame, the sprite turns -10 degrees that
    /// frame.
    /// </summary>
    public float SpeedRotation = -500.0f;

    void Awake()
    {
        if (null == SpriteRotative) 
        {
            Logging.LogError("RootRotative", new ArgumentNullException());
        }

        UpdateSprite(false);
    }

    void OnEnable()
    {
        OnBackendStateChanged(Backend.instance, Backend.instance.State);
        Backend.onBackendStateChange += OnBackendStateChanged;
    }

    void OnDestroy()
    {
        Backend.onBackendStateChange -= OnBackendStateChanged;
    }

    void Update()
    {
        if (SpriteRotative.gameObject.activeSelf) 
        {
            float speedToRotation = SpeedRotation * Time.deltaTime;
            SpriteRotative.transform.Rotate(0f, 0f, speedToRotation);
        }
    }
    void OnBackendStateChanged(Backend backend, Backend.BackendState previouState)
    {
        bool connected = (backend.State == Backend.BackendState.CONNECTED);
        // Changes between two non-connected states are skipped, because the sprite is already
        // shown in both.
        if (connected || previouState == Backend.BackendState.CONNECTED)
        {
            UpdateSprite(connected);
        }
    }

    void UpdateSprite(bool connected)
    {
        SpriteRotative.gameObject.SetActive(!connected);
    }
}
