/*
 * Singleton score panel that slides down by offset when shown, slides back to its starting height
 * when hidden, and hides itself a few seconds after showing. A System.Diagnostics Stopwatch runs
 * while the panel is shown, and Update hides it once TIME_TO_HIDE seconds have passed. Separately,
 * a StopWatch countdown chain waits TIME_TO_ACTIVATE, enables a color tween on the background for
 * DURATION, then switches it off and resets the color. Showing the panel cancels that chain.
 */
using UnityEngine;
using System.Diagnostics;

public class ScoresBehaviour : MonoBehaviour
{
    #region Singleton
    private static ScoresBehaviour _instance = null;
    public static ScoresBehaviour instance 
    {
        get{ return _instance; }
    }
    #endregion

    #region ANIMATIONS

    public AudioClip soundOpen;
    public AudioClip soundClose;
    private StopWatch colorAnimWatch;
    private TweenColor tweenColor;
    private GameObject background;

    #endregion ANIMATIONS
    private const int TIME_TO_HIDE = 3;
    private float mPositionY;
    private bool mIsHidden;
    private Stopwatch mTimeToHide;
    public float offset;

    public int TIME_TO_ACTIVATE = 120;
    public int DURATION = 60;

    public void PlayColorAnimation()
    {
        colorAnimWatch = gameObject.GetComponent<StopWatch>();
        colorAnimWatch.StartCoundown(TIME_TO_ACTIVATE);
        colorAnimWatch.onCountDown = delegate(StopWatch stopWatch)
        {
            StartColorAnimation();
        };
    }

    public void StartColorAnimation()
    {
        background.GetComponent<TweenColor>().enabled = true;
        colorAnimWatch.StartCoundown(DURATION);
        colorAnimWatch.onCountDown = delegate(StopWatch stopWatch)
        {
            StopColorAnimation();
        };
    }

    public void StopColorAnimation()
    {
        // Clearing the callback cancels any pending step, so a countdown still running neither
        // starts nor stops the tween later.
        colorAnimWatch.onCountDown = null;
        background.GetComponent<TweenColor>().enabled = false;
        background.GetComponent<UITexture>().color = Color.white;
    }


	void Awake()
	{
		// The first instance to wake becomes instance, and any later one destroys its own game
		// object.
		if( _instance == null ) 
        {
            _instance = this;
        }
        else 
        {
            Destroy( gameObject );
        }
        mTimeToHide = new Stopwatch();
        background = transform.FindChild("Background").gameObject;

        colorAnimWatch = gameObject.GetComponent<StopWatch>();
	}

	void Start()
    {
        // The base height is recorded before the first Hide, which tweens back to this y.
        mPositionY = transform.localPosition.y;
        Hide();
    }

    void Update()
    {
        // Hide resets the stopwatch to zero and stops it, so this fires once per Show.
        if (mTimeToHide.Elapsed.Seconds >= TIME_TO_HIDE)
        {
            Hide();
        }
    }
	void OnDisable()
    {
        Hide();
    }
    public void AddScore()
    {

    }
    private void ShowOrHide()
    {
        if( mIsHidden )
        {
            Show();
        }
        else
        {
            Hide();
        }
    }
    private void Show()
    {
        StopColorAnimation();

        NGUITools.PlaySound(soundOpen);
        // LeanTween moves the panel to offset below the base height over one second.
        LeanTween.moveLocalY(this.gameObject, this.mPositionY - offset, 1, null );
        mIsHidden = false;
        mTimeToHide.Start();
    }
    private void Hide()
    {
        NGUITools.PlaySound(soundClose);
        LeanTween.moveLocalY(this.gameObject, this.mPositionY, 1, null );
        mIsHidden = true;
        mTimeToHide.Reset();
    }
}
