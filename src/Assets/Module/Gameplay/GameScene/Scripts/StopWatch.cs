using UnityEngine;

/// <summary>
/// Cuenta atrás: StartCoundown(segundos) y, al llegar a cero, llama a onCountDown una vez.
/// </summary>
public class StopWatch : MonoBehaviour
{
    public delegate void OnCountDown(StopWatch stopWatch);
    public OnCountDown onCountDown;

    private float remaining;
    private bool running;

    public void StartCoundown(int seconds)
    {
        remaining = seconds;
        running = true;
    }

    void Update()
    {
        if (!running)
            return;
        remaining -= Time.deltaTime;
        if (remaining <= 0f)
        {
            running = false;
            if (onCountDown != null)
                onCountDown(this);
        }
    }
}
