using UnityEngine;
using System.Diagnostics;

public class HelpMessageBehaviour : MonoBehaviour 
{

	private static  HelpMessageBehaviour _instance = null;

	public static  HelpMessageBehaviour instance {
		get{
			return _instance;
		}
	}
	
	public const int CLOSE_TIME = 3;
	
	// Game Objects
	private GameObject messagePopup;
	
	// Labels
	private UILabel messageLabel;
	
	// Sprites
	private UISprite background;
	
	// Timer
	private Stopwatch timer;

	// Sounds
	public AudioClip soundMessage;

	// Awake
	private void Awake ()
	{
		// instance
		if (_instance == null)
			_instance = this;
		else 
			Destroy (gameObject); 

		// Components
		messageLabel = transform.FindChild("Message/Label").GetComponent<UILabel>();
		background = transform.FindChild("Message/Background").GetComponent<UISprite>();
		
		messagePopup = transform.FindChild("Message").gameObject;
		timer = new Stopwatch();
	}
	
	//  Update method is called once per frame.
	public void Update () 
	{
		if ( timer.Elapsed.Seconds >= CLOSE_TIME)
		{ 
			HideMessage();
		}
	}
	
	//  Show the messaging with the help text
	public void ShowMessage(string message)
	{
		NGUITools.PlaySound(soundMessage, 1f, 1f);

		// make visible the message popup
		if ( !messagePopup.activeSelf )
			messagePopup.SetActive ( true );
		
		// set text message
		messageLabel.text = message;
		
		// start timer
		timer.Start();
	}
	
	//  Hide the messaging with the help text
	public void HideMessage()
	{
		// make invisible the message popup
		messagePopup.SetActive( false );
		timer.Reset();
	}
	
	// Click invoke by NGUI
	public void OnClick()
	{
		// hide message
		HideMessage();

		// Stop animation turn
		if ( PlayMenuBehaviour.instance.userPlayer != null ) {
			PlayMenuBehaviour.instance.userPlayer.StopTurnAnimation();
		}
	}
}
