/*
 * Shows a player's mini profile during online play: avatar, level digits, country flag, a turn
 * countdown and a short message that hides itself. GamerInfo carries the data that Init reads.
 * Awake caches child objects by path and must run before Init or any update call. The message
 * timer is a Stopwatch that ShowMessage restarts and Update checks each frame.
 */
using UnityEngine;

using CyteTec.Localization;

using System;
using Diagnostics = System.Diagnostics;

public class GamerInfo
{

    public GamerInfo(int id, string avatar, string username, string country, int points = 0)
    {
        this.userid = id;
        this.avatar = avatar;
        this.username = username;
        this.country = country;
        this.points = points;
    }

	public string avatar 
    { 
        get;
        set;
    }
	public string username 
    { 
        get;
        set;
    }
	public int userid
    { 
        get;
        set;
    }
	public string country
    { 
        get;
        set;
    }
	public int points
    { 
        get;
        set;
    }
}

public class MiniProfileGameController : MonoBehaviour {
    #region const values
    private const string DEFAULT_FLAG = "http://www.flags.example/assets/upload/XX_109x77.png";
    private static string DEFAULT_COUNTRY = "XX";
    private const int TIME_TO_HIDE = 2;
    #endregion

    /// <summary>
    /// Stopped and zeroed until ShowMessage starts it, so Update hides nothing while no message is
    /// showing.
    /// </summary>
    private Diagnostics.Stopwatch mTimeToHide;
    #region cache instances
    /// <summary>
	/// Gets the sprite avatar.
	/// </summary>
	/// <value>The sprite avatar.</value>
    public Texture AvatarTexture
	{
		get
		{
            return avatar.GetComponent<UITexture>().mainTexture;
        }
	}
    #endregion

    #region [private variables]
    private StopWatch stopWatch;

    private GameObject timeObject;
    private GameObject messageObject;
    private GameObject avatar;
    private GameObject flag;

    private UISprite spriteCountDown;
    private UILabel countDown;
    private UILabel levelUnits;
    private UILabel levelTens;
    private UILabel messageLabel;
    #endregion

    void Awake()
    {
        mTimeToHide = new Diagnostics.Stopwatch();
		stopWatch = GetComponent<StopWatch>();

		timeObject = transform.FindChild("Timer").gameObject;
		countDown = transform.FindChild("Timer/Label").GetComponent<UILabel>();
		spriteCountDown = transform.FindChild("Timer/Countdown").GetComponent<UISprite>();

		avatar = transform.FindChild("Textures/Avatar").gameObject;
		flag = transform.FindChild("Textures/Country_flag").gameObject;
		levelUnits = transform.FindChild("Level/Level_number/Level_low").GetComponent<UILabel>();
		levelTens = transform.FindChild("Level/Level_number/Level_high").GetComponent<UILabel>();

        messageObject = transform.FindChild("Message").gameObject;
        messageLabel = messageObject.GetComponentInChildren<UILabel>();

        HideMessage();
    }
    
    public void Init(GamerInfo gamer)
    {
        string tmpUserId = gamer.userid.ToString();

		Texture2DCached avatarCacheTexture = Texture2DCached.NewInstance(null, true);
		avatarCacheTexture.TextureFromCacheUrl(gamer.avatar, delegate(Texture texture) 
		{
			if(texture != null)
			{
				// Takes a full-width, half-height region starting at mid-height of the downloaded
				// image.
				Texture sprite = Texture2DCached.ClipTexture((Texture2D)texture, 0, (int)(texture.height * 0.5f), texture.width, (int)(texture.height * 0.5f));

				Vector3 scale = avatar.transform.localScale;
				
				// Shrinks the image to fit the avatar's current scale but never enlarges it; e.g.
				// a 100x100 scale and a 200x100 sprite give xscale 0.5 and yscale 1, so the factor
				// is 0.5 and the new scale is 100x50.
				float xscale = sprite.width > scale.x ? scale.x / sprite.width : 1;
				float yscale = sprite.height > scale.y ? scale.y / sprite.height : 1;
				float tmpFactorEscala = Math.Min(xscale, yscale);

				avatar.GetComponent<UITexture>().mainTexture = sprite;
				avatar.transform.localScale = new Vector2(sprite.width * tmpFactorEscala, sprite.height * tmpFactorEscala);
			}
		});

        // Splits the level across two labels; e.g. 37 shows "3" and "7", while 5 shows an empty
        // tens label and "5".
        int level = System.Convert.ToInt32(FenroRel.GetLevel(gamer.points));
		int levelNum1 = level / 10;
        int levelNum2 = level % 10;
		levelTens.text = (levelNum1==0) ? "" : levelNum1.ToString();
        levelUnits.text = (level % 10).ToString();
        UpdateFlag(gamer.country);
    }

	/// <summary>
	/// Updates the country flag with cache
	/// </summary>
	/// <param name="country">Country.</param>
    void UpdateFlag(string country){
        string flagUrl = FenroRel.GetFlagUrl(country);

        flag.GetComponent<Texture2DCached>().CacheUrl(flagUrl, delegate(Texture texture)
        {
            flag.GetComponent<UITexture>().mainTexture = texture;
        });
    }
    
    public void UpdateAvatar(GamerInfo gamer)
    {
        Texture2DCached tex = Texture2DCached.NewInstance(null, true);
        // Unlike Init, this uses the whole texture with no clipping or rescaling.
        tex.TextureFromCacheUrl(gamer.avatar, delegate(Texture texture) {
            avatar.GetComponent<UITexture>().mainTexture = texture;
        });
    }

	void Update () {
        // Elapsed.Seconds is the seconds component of the TimeSpan, so the message hides once two
        // seconds have passed.
        if (mTimeToHide.Elapsed.Seconds >= TIME_TO_HIDE)
        {
            HideMessage();
        }
	}
    
	public void UpdateCountdown (int countdown) {
        Logging.LogDebug("DominoExtension - Update countdown in turn");
        // The casts avoid integer division; e.g. 15 seconds left of a 30-second turn fills the
        // sprite to 0.5.
        spriteCountDown.fillAmount = (float)countdown/(float)PlayMenuBehaviour.instance.turn_time;
		countDown.text = countdown.ToString();
	}

    public void ActivateTimer(bool active)
    {
        timeObject.SetActive(active);
    }

    public void ShowMessage(string message)
    {
        Logging.LogWarning("Show Message");
        messageLabel.text = Localization.Localize(message);
        messageObject.SetActive(true);
        // Restarting from zero gives each new message the full display time.
        mTimeToHide.Reset();
        mTimeToHide.Start();
    }

    public void HideMessage()
    {
        messageObject.SetActive(false);
        // Reset also stops the stopwatch, so Update stays idle until the next ShowMessage.
        mTimeToHide.Reset();
    }
}
