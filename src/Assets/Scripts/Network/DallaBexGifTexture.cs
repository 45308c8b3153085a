/*
 * Plays an animated GIF on a GameObject's UITexture by loading a zneGIF clip from a URL, a
 * streaming-assets path, a texture's name or raw bytes, then stepping through its frames. Each
 * constructor stores the settings, loads the clip, may start playback and disables the UITexture.
 * The UITexture then stays hidden until a frame flagged as last arrives, when SetTexture shows it
 * and raises onLoadIsCompleted. The owner must call Update every frame: it pumps the clip, adds
 * scaled time and dispatches by loop type to a step method that asks the clip for the next or
 * previous frame.
 */
using UnityEngine;
using System.IO;
using zneGIF;

public class DallaBexGifTexture
{
    public delegate void OnLoadIsCompleted(GameObject target);
    /// <summary>
    /// Static, so it is shared by every instance, which is why the target is passed along. It is
    /// raised when a hidden UITexture is first shown, and again after Stop hides it and a last
    /// frame is reached anew.
    /// </summary>
    public static event OnLoadIsCompleted onLoadIsCompleted;
    public delegate void OnAnimationIsEnded(GameObject target);
    /// <summary>
    /// Raised each time a frame flagged as last is shown while the UITexture is already enabled, so
    /// a looping clip raises it once per pass.
    /// </summary>
    public static event OnAnimationIsEnded onAnimationIsEnded;

    /// <summary>
    /// Holds the texture last pushed to the UITexture. In the Texture2D constructor it starts as
    /// the passed texture, whose name also picks the file to load.
    /// </summary>
    public Texture2D MainTexture
    {
        get
        {
            return _mainTexture;
        }
    }

    public  GameObject Target { get { return _target; } }

    /// <summary>
    /// The Reverse values step backwards through GetPreviousFrame, and Once and ReverseOnce pause
    /// at the end.
    /// </summary>
    public enum LoopType { Once = 0, Loop, Pingpong, ReverseOnce, ReverseLoop, ReversePingpong }

    /// <summary>
    /// Resets the ping-pong direction, which is forward only for Pingpong, so ReversePingpong
    /// starts moving backwards. The current frame is kept.
    /// </summary>
    public void SetLoopType(LoopType loop_tye) 
    { 
        _loopType = loop_tye;
        _pingpong_way_normal = (_loopType == LoopType.Pingpong);
    }
    public LoopType GetLoopType() { return _loopType; }
    /// <summary>
    /// Multiplies Time.deltaTime in Update_Frame, so 0 freezes frame advance and 2 doubles it.
    /// </summary>
    public void SetSpeed(float speed) { _speed = speed; }
    public float GetSpeed() { return _speed; }
    public bool IsPlaying { get { return _playing; } }

    private string _url = string.Empty;
    private Texture2D _mainTexture = null;   
    private GameObject _target = null;
    
    /// <summary>
    /// Applies to file and stream loads; LoadGifClipByUrl switches it to NO_FRAME_AT_FIRST, and it
    /// stays that way for later loads.
    /// </summary>
    private zneGIF.LOAD_METHOD _loadMethod = zneGIF.LOAD_METHOD.ONE_FRAME_AT_FIRST;
    private FilterMode _textureFilterMode = FilterMode.Bilinear;
    private TextureWrapMode _textureWrapMode = TextureWrapMode.Clamp;
    private bool _playOnAwake = true;
    private float _speed = 1f;
    private LoopType _loopType = LoopType.Loop;
    private bool _playing = false;
    private zneGIF.Clip _clip = null;
    /// <summary>
    /// The frame currently shown, or null before the first frame or after Stop or a reload.
    /// </summary>
    private zneGIF.Frame _frame = null;
    /// <summary>
    /// Scaled time accumulated since the last frame change; SetFrame resets it to zero.
    /// </summary>
    private float _frame_time = 0.0f;
    /// <summary>
    /// True while ping-pong runs forward; flipped at the frame flagged last and at index 0.
    /// </summary>
    private bool _pingpong_way_normal = true;

    /// <summary>
    /// The target must carry a UITexture, since GetComponent is used without a null check. For http
    /// and https URLs LoadGifClip calls Play itself, so such clips play even when playOnAwake is
    /// false.
    /// </summary>
    public DallaBexGifTexture(string url, GameObject target,
        bool playOnAwake = true, float speed = 1.0f, LoopType loopType = LoopType.Loop,
        FilterMode filter = FilterMode.Bilinear,
        TextureWrapMode wrapMode = TextureWrapMode.Clamp)
    {
        _url = url;
        _playOnAwake = playOnAwake;
        _speed = speed;
        _loopType = loopType;
        _textureFilterMode = filter;
        _textureWrapMode = wrapMode;

        _target = target;

        LoadGifClip();

        if (_playOnAwake)
        {
            Play();
        }

        // Set after loading and Play, so the starting direction depends only on the loop type.
        _pingpong_way_normal = (_loopType == LoopType.Pingpong);

        // Hidden until SetTexture meets a frame flagged as last.
        _target.GetComponent<UITexture>().enabled = false;
    }

    /// <summary>
    /// The texture's name selects a file in streaming assets; for example, a texture named spinner
    /// loads streamingAssetsPath + "/spinner.gif". _url stays empty, so it is always a filename
    /// load.
    /// </summary>
    public DallaBexGifTexture(Texture2D texture, GameObject target,
        bool playOnAwake = true, float speed = 1.0f, LoopType loopType = LoopType.Loop,
        FilterMode filter = FilterMode.Bilinear,
        TextureWrapMode wrapMode = TextureWrapMode.Clamp)
    {
        _url = _url;
        _playOnAwake = playOnAwake;
        _speed = speed;
        _loopType = loopType;
        _textureFilterMode = filter;
        _textureWrapMode = wrapMode;

        _target = target;
        _mainTexture = texture;

        LoadGifClip();

        if (_playOnAwake)
        {
            Play();
        }

        _pingpong_way_normal = (_loopType == LoopType.Pingpong);

        _target.GetComponent<UITexture>().enabled = false;
    }

    /// <summary>
    /// Loads from a MemoryStream over the bytes. With null or empty bytes no clip is created, and
    /// Update then does nothing.
    /// </summary>
    public DallaBexGifTexture(byte[] bytes, GameObject target,
        bool playOnAwake = true, float speed = 1.0f, LoopType loopType = LoopType.Loop,
        FilterMode filter = FilterMode.Bilinear,
        TextureWrapMode wrapMode = TextureWrapMode.Clamp)
    {
        _url = _url;
        _playOnAwake = playOnAwake;
        _speed = speed;
        _loopType = loopType;
        _textureFilterMode = filter;
        _textureWrapMode = wrapMode;

        _target = target;

        LoadGifClipByBytes(bytes);

        if (_playOnAwake)
        {
            Play();
        }

        _pingpong_way_normal = (_loopType == LoopType.Pingpong);

        _target.GetComponent<UITexture>().enabled = false;
    }

    private zneGIF.AnimClip GetAnimClip()
    {
        return (zneGIF.AnimClip)_clip;
    }

    /// <summary>
    /// Needs a created clip, because GetAnimClip casts _clip and calls through it without a null
    /// check.
    /// </summary>
    public string GetError()
    {
        return GetAnimClip().GetError();
    }

    /// <summary>
    /// Initialize the specified url, target, playOnAwake, speed and loopType.
    /// </summary>
    /// <param name="url">URL.</param>
    /// <param name="target">Target.</param>
    /// <param name="playOnAwake">If set to <c>true</c> play on awake.</param>
    /// <param name="speed">Speed.</param>
    /// <param name="loopType">Loop type.</param>
    public static DallaBexGifTexture Initialize(string url, GameObject target, 
        bool playOnAwake = true, float speed = 1.0f, LoopType loopType = LoopType.Loop,
        FilterMode filter = FilterMode.Bilinear,
        TextureWrapMode wrapMode = TextureWrapMode.Clamp)
    {
        return new DallaBexGifTexture(url, target, playOnAwake, speed, loopType, filter, wrapMode); 
    }

    /// <summary>
    /// Initialize the specified target, playOnAwake, speed and loopType.
    /// </summary>
    /// <param name="target">Target.</param>
    /// <param name="playOnAwake">If set to <c>true</c> play on awake.</param>
    /// <param name="speed">Speed.</param>
    /// <param name="loopType">Loop type.</param>
    public static DallaBexGifTexture Initialize(Texture2D texture, GameObject target,
        bool playOnAwake = true, float speed = 1.0f, LoopType loopType = LoopType.Loop,
        FilterMode filter = FilterMode.Bilinear,
        TextureWrapMode wrapMode = TextureWrapMode.Clamp)
    {
        return new DallaBexGifTexture(texture, target, playOnAwake
            , speed, loopType, filter, wrapMode);
    }


	public static DallaBexGifTexture Initialize(byte[] bytes, GameObject target,
		bool playOnAwake = true, float speed = 1.0f, LoopType loopType = LoopType.Loop,
		FilterMode filter = FilterMode.Bilinear,
		TextureWrapMode wrapMode = TextureWrapMode.Clamp)
	{
		return new DallaBexGifTexture(bytes, target, playOnAwake, speed, loopType, filter, wrapMode); 
	}


    /// <summary>
    /// Play this gif animation.
    /// </summary>
    public void Play()
    {
        // Only sets the flag, so after Pause playback resumes from the current frame, and after
        // Stop it starts from a null frame.
        _playing = true;
    }
    
    /// <summary>
    /// Stop this gif animation.
    /// </summary>
    public void Stop()
    {
        _playing = false;
        // Clearing the frame makes the next step ask the clip for a frame from no current frame.
        _frame = null;
        _target.GetComponent<UITexture>().enabled = false;
        // Restores the starting ping-pong direction for the loop type.
        _pingpong_way_normal = (_loopType == LoopType.Pingpong);
    }
    
    /// <summary>
    /// Pause this gif animation.
    /// </summary>
    public void Pause()
    {
        _playing = false;
    }

    
    /// <summary>
    /// Update this gif animation.
    /// </summary>
    public void Update()
    {        	
        // With no clip or a failed clip nothing happens, not even the clip's own update.
        if (_clip != null && !_clip.HasError())
        {
            Update_Frame();
        }
    }
    
    /// <summary>
    /// Update this gif animation frame.
    /// </summary>
    void Update_Frame()
    {
        // Runs before the playing check, so loading keeps progressing while the clip is paused or
        // stopped.
        _clip.Update();
        
        // A clip with no frames yet, such as one still downloading, returns before any time is
        // accumulated.
        if (!_playing || _clip.GetFrameCount() <= 0)
        {
            return;
        }
        
        // For example, with a deltaTime of 0.016 and a speed of 0.5, 0.008 is added.
        _frame_time += Time.deltaTime * _speed;
        
        switch (_loopType)
        {
        case LoopType.Once:             Update_Once();              return;
        case LoopType.Loop:             Update_Loop();              return;
        case LoopType.Pingpong:         Update_PingPong();          return;
        case LoopType.ReverseOnce:      Update_ReverseOnce();       return;
        case LoopType.ReverseLoop:      Update_ReverseLoop();       return;
        case LoopType.ReversePingpong:  Update_ReversePingPong();   return;        
        default:                                                    return;
        }
    }
    
    /// <summary>
    /// Set the gif animation frame by the given zneFrame class.
    /// </summary>
    /// <param name="frame">Frame.</param>   
    void SetFrame(zneGIF.Frame frame)
    {
        _frame = frame;
        // Resets the time so it counts from the moment this frame was set.
        _frame_time = 0.0f;	
        
        if (frame != null)
        {
            SetTexture(frame._texture);
        }
    }
    
    void SetTexture(Texture2D texture)
    {
        if (  texture == null )
            return;
        
        // While the clip is loading, the frame is recorded by SetFrame but its texture is not
        // pushed.
        if (IsLoading() )
            return;
        
        var uiTex = _target.GetComponent<UITexture>();

        // Once visible, every frame is pushed.
        if (uiTex.enabled)
        {
            _mainTexture = texture;
            _target.GetComponent<UITexture>().mainTexture = _mainTexture;
            
            if (_frame._is_last_frame && null != onAnimationIsEnded)
            {
                onAnimationIsEnded(_target);
            }

            return;
        }

        // While the UITexture is hidden, every frame but one flagged as last is ignored, so the
        // first frame shown is the last one.
        if(!_frame._is_last_frame)
            return;
        
        uiTex.enabled = true;
        _mainTexture = texture;
        _target.GetComponent<UITexture>().mainTexture = _mainTexture;
        
        if (null != onLoadIsCompleted)
        {
            onLoadIsCompleted(_target);
        }
    }
    
    /// <summary>
    /// Update texture as "Once" loop type.
    /// </summary>
    void Update_Once()
    {
        // Once the last frame is set it pauses. A later Play pauses again on the next step unless
        // Stop has cleared _frame.
        if (_frame != null && _frame._is_last_frame)
        {
            Pause();
            return;
        }
        
        zneGIF.Frame frame = GetAnimClip().GetNextFrame(_frame, _frame_time);
        
        if (frame != null)
        {
            SetFrame(frame);
        }
    }
    
    /// <summary>
    /// Update texture as "Reverse Once" loop type.
    /// </summary>
    void Update_ReverseOnce()
    {
        // Pauses once frame 0 is reached.
        if (_frame != null && _frame._index == 0)
        {
            Pause();
            return;
        }
        
        zneGIF.Frame frame = GetAnimClip().GetPreviousFrame(_frame, _frame_time);
        
        if (frame != null)
        {
            SetFrame(frame);
        }
    }
    
    /// <summary>
    /// Update texture as "Loop" loop type.
    /// </summary>
    void Update_Loop()
    {
        // A null result leaves the current frame in place while _frame_time keeps growing.
        zneGIF.Frame frame = GetAnimClip().GetNextFrame(_frame, _frame_time);
        
        if (frame != null)
        {
            SetFrame(frame);
        }
    }
    
    /// <summary>
    /// Update texture as "Reverse Loop" loop type.
    /// </summary>
    void Update_ReverseLoop()
    {
        zneGIF.Frame frame = GetAnimClip().GetPreviousFrame(_frame, _frame_time);
        
        if (frame != null)
        {
            SetFrame(frame);
        }
    }

    /// <summary>
    /// The direction flips after a step lands on an end. With three frames the order is 0, 1, 2
    /// (flip), 1, 0 (flip), 1, 2 and so on.
    /// </summary>
    void Update_PingPong()
    {
        if (_pingpong_way_normal)
        {
            zneGIF.Frame frame = GetAnimClip().GetNextFrame(_frame, _frame_time);
            
            if (frame != null)
            {
                SetFrame(frame);

                if(frame._is_last_frame)
                {
                    _pingpong_way_normal = !_pingpong_way_normal;
                }
            }    
        }
        else
        {
            zneGIF.Frame frame = GetAnimClip().GetPreviousFrame(_frame, _frame_time);
            
            if (frame != null)
            {
                SetFrame(frame);

                if(frame._index == 0)
                {
                    _pingpong_way_normal = !_pingpong_way_normal;
                }
            } 
        }
    }

    /// <summary>
    /// Differs from Pingpong only through the starting flag, which is false for this type, so it
    /// begins moving backwards.
    /// </summary>
    void Update_ReversePingPong()
    {
        Update_PingPong();
    }

    /// <summary>
    /// A set texture wins and gives "&lt;name&gt;.gif" in streaming assets. Next, URLs with http,
    /// https or file schemes are returned unchanged. Otherwise the URL is treated as relative, so
    /// "anim/a.gif" becomes streamingAssetsPath + "/anim/a.gif".
    /// </summary>
    string GetFullFilePath()
    {
        if(_mainTexture != null)
            return Application.streamingAssetsPath + "/" + _mainTexture.name + ".gif";
        else if(_url.Contains("http://") || _url.Contains("https://") || _url.Contains("file://"))
            return _url;
        else if(_url != null && _url.Length > 0)
            return Application.streamingAssetsPath + "/" + _url;
        else
            return null;
    }

	/// <summary>
	/// Returns false, leaving any earlier clip in place, when the bytes are null or empty.
	/// </summary>
	bool LoadGifClipByBytes(byte[] bytes)
	{
		if (bytes != null && bytes.Length > 0)
			LoadGifClipByStream (new MemoryStream(bytes));
		
		return (_clip != null && !_clip.HasError());		
	}
    
    /// <summary>
    /// Load gif clip base on "_url" property.
    /// </summary>
    bool LoadGifClip()
    {
        string path = GetFullFilePath();
        
		if (!string.IsNullOrEmpty(path))
        {
			if (_url.Contains("http://") || _url.Contains("https://") ) //http protocal
            {
                Play();
				return LoadGifClipByUrl(path);
            }
			
			return LoadGifClipByFilename(path);
        }
        
        return false;
    }
    
    /// <summary>
    /// A null filename leaves the previous clip and frame state untouched. The result reports
    /// whether the current clip exists without error.
    /// </summary>
    public bool LoadGifClipByFilename(string filename)
    {
        if (filename != null)
        {
            _frame_time = 0.0f;
            _frame = null;
            _clip = zneGIF.AnimClip.Create(filename, _loadMethod, _textureFilterMode, _textureWrapMode);
        }
        
        return (_clip != null && !_clip.HasError());
    }
    
    public bool LoadGifClipByStream(System.IO.Stream stream)
    {
        if (stream != null)
        {
            _frame_time = 0.0f;
            _frame = null;
            _clip = zneGIF.AnimClip.Create(stream, _loadMethod, _textureFilterMode, _textureWrapMode);
        }
        
        return (_clip != null && !_clip.HasError());
    }

    public bool LoadGifClipByUrl(string url)
    {
        if (url != null)
        {
            _frame_time = 0.0f;
            _frame = null;
            // Switches the load method before creating the clip.
            _loadMethod = zneGIF.LOAD_METHOD.NO_FRAME_AT_FIRST;
            _clip = zneGIF.AnimClip.Create(url, _loadMethod, _textureFilterMode, _textureWrapMode);
        }
        
        return (_clip != null && !_clip.HasError());
    }
    
    /// <summary>
    /// It will return true when loading gif texture.
    /// </summary>
    public bool IsLoading()
    {
        return (_clip != null && _clip.IsLoading());
    }
    
    /// <summary>
    /// It will return true when loading gifc file from url.
    /// </summary>
    public bool IsFileOpening()
    {
        // True only while the clip is in the CREATING_STREAM_BY_WWW state.
        return (_clip != null && _clip.GetStatus() == zneGIF.Clip.STATUS.CREATING_STREAM_BY_WWW);
    }
    
    /// <summary>
    /// It will return loading progress when loading gifc file from url.
    /// </summary>
    public float GetFileOpeningProgress()
    {
        // Reports the WWW progress while downloading, 1 once the status is at or beyond
        // CREATED_TEXTURES in enum order, and 0 otherwise, including when there is no clip.
        if (_clip != null)
        {
            zneGIF.Clip.STATUS status = _clip.GetStatus();  
            
            if (status == zneGIF.Clip.STATUS.CREATING_STREAM_BY_WWW)
            {
                return _clip._www.progress;
            }
            else if (status >= zneGIF.Clip.STATUS.CREATED_TEXTURES)
            {
                return 1.0f;
            }
        }
        
        return 0.0f;
    }
    
}
