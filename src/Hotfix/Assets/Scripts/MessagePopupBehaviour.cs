using System;
using System.Collections.Generic;
using CyteTec;
using CyteTec.Concurrent;
using UnityEngine;

/// <summary>
/// This is a serialized popup entry looked up by id. If ids are duplicated the later entry wins,
/// and a null id throws when the lookup is filled in Awake.
/// </summary>
[Serializable]
public class MessagePopup
{
    /// <summary>
    /// Unique identifier for the popup.
    /// </summary>
    public string id;
    /// <summary>
    /// The background image for the popup.
    /// </summary>
    public Texture doll;
    /// <summary>
    /// The sound to show when executing this popup.
    /// </summary>
    public SoundConfig sound;
}

/// <summary>
/// Manages popup-style messages.
/// </summary>
public class MessagePopupBehaviour : MonoBehaviour, ILaunchObserver, ILaunchable
{
    #region CONSTANTS

    /// <summary>
    /// This is the parameter key under which an onHide TaskAction publishes its continuation for
    /// ShowTask to run.
    /// </summary>
    public const string TASK_ON_HIDE_PARAMETER = "popupAction";

    #endregion
    #region SERIALIZED FIELDS
    /// <summary>
    /// The list of popup messages.
    /// </summary>
    public List<MessagePopup> popups;

    #endregion
    #region LOCAL FIELDS
    /// <summary>
    /// The start scale of the background.
    /// </summary>
    private float buttonBoundWidth;
    /// <summary>
    /// Id's to text.
    /// </summary>
    private Dictionary<string, MessagePopup> idToMessagePopup;
    /// <summary>
    /// The popup game object.
    /// </summary>
    private GameObject popupGameObject;
    /// <summary>
    /// Name to action button.
    /// </summary>
    private Dictionary<string, GameObject> actionButtons;
    /// <summary>
    /// A button list ordered by names (for repositioning).
    /// </summary>
    private List<GameObject> actionButtonsOrder;
    /// <summary>
    /// Name to button path.
    /// </summary>
    private static Dictionary<string, string> ACTION_BUTTON_PATHS = new Dictionary<string, string>
        {
            { "accept", "Popup/FrontPanel/Action Button" },
            { "cancel", "Popup/FrontPanel/Cancel Button" }
        };
    /// <summary>
    /// The buttons names ordered.
    /// </summary>
    private static string[] BUTTON_NAMES_ORDER = new string[] { "cancel", "accept" };
    /// <summary>
    /// The message label.
    /// </summary>
    private UILabel warningLabel;
    /// <summary>
    /// The stacktrace label.
    /// </summary>
    private UILabel stacktraceLabel;
    /// <summary>
    /// The game object for doll.
    /// </summary>
    private GameObject dollGameObject;

    /// <summary>
    /// The Unlocked icon.
    /// </summary>
    private GameObject unlockedIcon;
    private GameObject unlockedIconURL;
    /// <summary>
    /// The task to fire on hide.
    /// </summary>
    private MessagePopupTask onHide;
    /// <summary>
    /// The notification task queue.
    /// </summary>
    private CyteTec.Concurrent.TaskQueue taskQueue;
    /// <summary>
    /// The game object for quit button.
    /// </summary>
    private GameObject buttonQuit;
    /// <summary>
    /// The game object for background.
    /// </summary>
    private GameObject UnlockedIconBackground;

    #endregion
    #region PROPERTIES

    /// <summary>
    /// Gets the currently shown popup's id.
    /// </summary>
    /// <value>
    /// The message identifier.
    /// </value>
    public string MessageId { get; private set; }

    /// <summary>
    /// Gets a value indicating whether this <see cref="MessagePopupBehaviour"/> is showing.
    /// </summary>
    /// <value>
    /// <c>true</c> if showing; otherwise, <c>false</c>.
    /// </value>
    public bool IsShowing { get; private set; }
    #endregion

    #region METHODS

    #region UNITY INTERFACES

    /// <summary>
    /// Awake method.
    /// </summary>
    private void Awake()
    {
        // Fill the action buttons
        this.actionButtons = new Dictionary<string, GameObject>();
        this.actionButtonsOrder = new List<GameObject>();
        // The list order follows BUTTON_NAMES_ORDER, so cancel takes the left slot and accept the
        // right one in RelocateButtons. A missing child path throws here.
        foreach (string buttonName in BUTTON_NAMES_ORDER)
        {
            GameObject buttonObject = this.transform.FindChild(ACTION_BUTTON_PATHS[buttonName]).gameObject;
            this.actionButtonsOrder.Add(buttonObject);
            this.actionButtons[buttonName] = buttonObject;
        }

        // Fill param
        this.param = new List<object>();

        // Gets important components.
        this.popupGameObject = this.transform.FindChild("Popup").gameObject;
        this.warningLabel = this.transform.FindChild("Popup/FrontPanel/Warning Label").GetComponent<UILabel>();
        this.stacktraceLabel = this.transform.FindChild("Popup/FrontPanel/Stacktrace Label").GetComponent<UILabel>();
        this.dollGameObject = this.transform.FindChild("Popup/FrontPanel/Icon").gameObject;
        this.unlockedIcon = this.transform.FindChild("Popup/FrontPanel/UnlockedIcon").gameObject;
        // This is the same child path as unlockedIcon, so both fields reference one GameObject.
        this.unlockedIconURL = this.transform.FindChild("Popup/FrontPanel/UnlockedIcon").gameObject;
        this.buttonQuit = this.transform.FindChild("Popup/FrontPanel/Quit Button").gameObject;
        this.UnlockedIconBackground = this.transform.FindChild("Popup/FrontPanel/UnlockedIconBackground").gameObject;

        // A very important component. We'll relocate the buttons spacely.
        this.buttonBoundWidth = this.transform.FindChild("Popup/BackPanel/Popup Background").transform.localScale.x;

        // Fill the messages.
        this.idToMessagePopup = new Dictionary<string, MessagePopup>();
        this.popups.ForEach(messagePopup => {
            this.idToMessagePopup[messagePopup.id] = messagePopup;
        });
    }

    /// <summary>
    /// Start method.
    /// </summary>
    private void Start()
    {
        // The queue reference is only available from Start on, and the ShowTask continuation
        // broadcasts through it.
        this.taskQueue = PerpetuousObjectBehaviour.Instance.NotificationsQueue.taskQueue;
    }

    /// <summary>
    /// Update method.
    /// </summary>
    void Update()
    {
        // Parameters stored by Launch are consumed on the next Update, not inside Launch itself.
        if (this.state == LaunchState.OnGoing)
        {
            // Get parameters
            object[] parameters = new object[6];
            // Launch parameters are positional: id, text, accept, cancel, unlocked icon, onHide.
            // Missing trailing entries become null and anything past the sixth is ignored.
            for (int i = 0; i < parameters.Length; i++)
            {
                parameters[i] = i < this.param.Count ? this.param[i] : null;
            }

            // A value of the wrong type becomes null through "as" rather than throwing.
            string id = parameters[0] != null ? parameters[0] as string : null;
            string text = parameters[1] != null ? parameters[1] as string : null;
            string accept = parameters[2] != null ? parameters[2] as string : null;
            string cancel = parameters[3] != null ? parameters[3] as string : null;
            string unlockedIcon = parameters[4] != null ? parameters[4] as string : null;
            var onHide = parameters[5] != null ? parameters[5] as Action<MessagePopupActions> : null;
            this.Show(id, text, onHide, accept, cancel, unlockedIcon, null);

            // We must finish at one time.
            this.state = LaunchState.Show;
        }
    }

    #endregion ED UNITY INTERFACES

    #region Public Methods

    /// <summary>
    /// Shows a new task-based message popup.
    /// </summary>
    /// <param name='config'>
    /// The popup configuration.
    /// </param>
    /// <param name='onHide'>
    /// A task that will be continued after the popup goes hidden (optional).
    /// </param>
    public void ShowTask(
        MessagePopupConfig config, 
        TaskAction onHide = null
    )
    {
        // The popup appears only when the shared notifications queue runs this task, so queued
        // popups are shown one at a time.
        PerpetuousObjectBehaviour.Instance.NotificationsQueue.taskQueue.EnqueueTask(new Task(this,
            // Code block to execute
            new TaskAction(workToBeDone: (parameters) => {
                // Retrieve parameters
                MessagePopupConfig _config = parameters["config"] as MessagePopupConfig;
                // Show the message popup now
                (base.gameObject.GetComponent<MessagePopupBehaviour>()).Show(_config,
                    new MessagePopupTask((popupAction, taskParameters) => {
                    // After show method ends, execute onHide.
                    // The code to continue execution must be located in a parameterized
                    // task to prevent method call ambiguity.
                    MessagePopupTask onHideTask = null;
                    Action<MessagePopupActions> onHideAction = null;

                    var onHideParameter = parameters["onHide"];
                    // The caller's TaskAction runs only when the popup hides and never for Close.
                    // Its DoWork may leave a continuation under TASK_ON_HIDE_PARAMETER, as either
                    // a MessagePopupTask or an Action<MessagePopupActions>. Both casts are tried
                    // and the one that does not match yields null.
                    if(onHideParameter != null && popupAction != MessagePopupActions.Close){
                        TaskAction onHideTaskAction = onHideParameter as TaskAction;
                        onHideTaskAction.DoWork();
                        if(onHideTaskAction.parameters.ContainsKey(TASK_ON_HIDE_PARAMETER)){
                            onHideTask = onHideTaskAction.parameters[TASK_ON_HIDE_PARAMETER] as MessagePopupTask;
                            onHideAction = onHideTaskAction.parameters[TASK_ON_HIDE_PARAMETER] as Action<MessagePopupActions>;
                        }
                    }

                    // The typed task runs before the plain action when both are present.
                    if(onHideTask != null)
                    {
                        // 1. Execute type-based action
                        onHideTask.DoWork(popupAction);
                    }

                    if(onHideAction != null)
                    {
                        onHideAction(popupAction);
                    }

                    // 2. End popup context
                    this.taskQueue.TaskMessageBroadcast(this, TaskQueueEventArgs.Empty);
                }));
            },
            // Parameters needed
            parameters: new Dictionary<string, object>(){
                { "config", config },
                { "onHide", onHide }
                }
            ),
            null));
    }

    public void ShowTask(
        string id,
        string text,
        TaskAction onHide = null,
        string accept = null,
        string cancel = null,
        string unlokedicon = null,
        string stacktrace = null,
        bool enableQuit = true
    )
    {
        var config = new MessagePopupConfig(new Dictionary<string, object> {
                { "id",  id},
                { "text", text},
                { "accept", accept},
                { "cancel", cancel},
                { "unlokedicon", unlokedicon},
                { "stacktrace", stacktrace},
                { "enableQuit", enableQuit},
        });
        
        this.ShowTask(config, onHide);
    }

    /// <summary>
    /// Shows a new message popup.
    /// </summary>
    /// <param name='config'>
    /// The popup configuration.
    /// </param>
    /// <param name='onHide'>
    /// Action to perform after popup is hidden (optional).
    /// </param>
    /// <returns>
    /// Whether popup is shown or not.
    /// </returns>
    public bool Show(MessagePopupConfig config,
        Action<MessagePopupActions> onHide = null)
    {
        Action<MessagePopupActions, Dictionary<string, object>> _onHide = (action, parameters) => {
            Action<MessagePopupActions> localOnHide = parameters["onHide"] as Action<MessagePopupActions>;
            // Close never reaches the caller's action; only Accept, Cancel and retry do.
            if (localOnHide != null && action != MessagePopupActions.Close)
            {
                localOnHide(action);
            }
        };
        return Show(config, new MessagePopupTask(workToBeDone: _onHide,
            parameters: new Dictionary<string, object>(){
                {"onHide", onHide != null ? new Action<MessagePopupActions>(onHide) : null}
            }
        ));
    }

    /// <summary>
    /// Shows a new message popup.
    /// </summary>
    /// <param name='config'>
    /// The popup configuration.
    /// </param>
    /// <param name='onHide'>
    /// A task that will be continued after the popup goes hidden (optional).
    /// </param>
    /// <returns>
    /// Whether popup is shown or not.
    /// </returns>
    public bool Show(MessagePopupConfig config,
        MessagePopupTask onHide = null)
    {
        // IsShowing and MessageId keep the caller's id, even when the layout falls back to
        // "default".
        this.IsShowing = true;
        this.MessageId = config.Id;

        // Normalize accordingly to what we support.
        string messageId = this.idToMessagePopup.ContainsKey(config.Id) ? config.Id : "default";
        MessagePopup details = this.idToMessagePopup[messageId];

        // Update everything
        SetText(config.Text);
        SetStacktrace(config.Stacktrace);

        // The comparison uses the normalized id, so an unknown id never turns on the background.
        if(messageId == "achievements")
        {
            this.UnlockedIconBackground.SetActive(true);
        }
        else
        {
            this.UnlockedIconBackground.SetActive(false);
        }

        // A URL doll is applied from the cache callback; otherwise the entry's serialized doll is
        // used. A null texture hides the doll.
        if (config.DollIsUrl)
        {
            Texture2DCached.NewInstance()
            .CacheUrl(config.DollUrl, (texture) => {
                this.SetDoll(texture);
            });
        }
        else
        {
            this.SetDoll(details.doll);
        }
        
        // Either a URL texture or a sprite name sets the icon; a null sprite name hides it.
        if (config.IconIsUrl)
        {
            Texture2DCached.NewInstance()
            .CacheUrl(config.IconUrl, (texture) => {
                this.SetUnlockedIconByURL(texture);
            });
        }
        else
        {
            this.SetUnlockedIcon(config.Unlokedicon);
        }

        this.buttonQuit.SetActive(config.EnableQuit);
        
        // Relocate buttons
        this.UpdateButton("accept", config.Accept);
        this.UpdateButton("cancel", config.Cancel);
        // This must run after UpdateButton and after the icon is set, because it reads the
        // activeSelf of both.
        this.RelocateButtons();

        // This replaces any pending callback without running it if Show is called again before
        // Hide.
        this.onHide = onHide;

        // Play popup sound.
        if (details.sound.clip != null)
        {
            AudioManager.instance.PlaySound(details.sound.clip, details.sound.volume, details.sound.pitch, true);
        }

        return IsShowing;
    }

    /// <summary>
    /// Shows a new message popup.
    /// </summary>
    /// <param name='id'>
    /// Message identifier.
    /// </param>
    /// <param name='text'>
    /// The message text.
    /// </param>
    /// <param name='onHide'>
    /// Action to perform after popup is hidden (optional).
    /// </param>
    /// <param name='accept'>
    /// The popup accept button label
    /// (optional, the button is hidden when null).
    /// </param>
    /// <param name='cancel'>
    /// The popup cancel button label
    /// (optional, the button is hidden when null).
    /// </param>
    /// <param name='stacktrace'>
    /// If provided, stacktrace is shown.
    /// (optional, default value is null).
    /// </param>
    /// <returns>
    /// Whether popup is shown or not.
    /// </returns>
    public bool Show(
        string id,
        string text,
        Action<MessagePopupActions> onHide = null,
        string accept = null, 
        string cancel = null,
        string unlokedicon = null,
        string stacktrace = null,
        bool enableQuit = true,
        bool rotate = false
    )
    {
         var config = new MessagePopupConfig(new Dictionary<string, object> {
                { "id",  id},
                { "text", text},
                { "accept", accept},
                { "cancel", cancel},
                { "unlokedicon", unlokedicon},
                { "stacktrace", stacktrace},
                { "enableQuit", enableQuit},
                { "rotateIcon", rotate},
        });
        
        return this.Show(config, onHide);
    }

    /// <summary>
    /// Hide this popup.
    /// </summary>
    public void Hide(MessagePopupActions action = MessagePopupActions.Close)
    {
        // The menu is hidden before callbacks run, so a callback that shows another popup does so
        // after this one is gone.
        PerpetuousObjectBehaviour.Instance.MenuController.Hide(this.gameObject, MenuShownAs.Popup);

        if (this.onHide != null)
        {
            // The field is cleared before DoWork runs. A callback that calls Hide again will not
            // rerun it, and a callback that shows a new popup sets a fresh onHide that is not
            // wiped afterwards.
            var _onHide = this.onHide;
            this.onHide = null; // Safe measure
            _onHide.DoWork(action);
        }

        this.state = LaunchState.Finished;
        this.MessageId = string.Empty;
        this.IsShowing = false;
    }


    /// <summary>
    /// Accept popup.
    /// </summary>
    public void Accept()
    {
        this.Hide(MessagePopupActions.Accept);
    }

    /// <summary>
    /// Cancel popup.
    /// </summary>
    public void Cancel()
    {
        this.Hide(MessagePopupActions.Cancel);
    }

    /// <summary>
    /// Close popup.
    /// </summary>
    public void Close()
    {
        this.Hide(MessagePopupActions.Close);
    }
    #endregion

    #region Private

    /// <summary>
    /// Sets the item text.
    /// </summary>
    /// <param name='text'>
    /// Text.
    /// </param>
    private void SetText(string text)
    {
        // The text is a localization key. A trailing newline is always appended, and null gives an
        // empty line.
        this.warningLabel.text = string.Format("{0}\n", text == null ? string.Empty : CyteTec.Localization.Localization.Localize(text));
    }

    /// <summary>
    /// Sets the stacktrace.
    /// </summary>
    /// <param name='stacktrace'>
    /// Stacktrace.
    /// </param>
    private void SetStacktrace(string stacktrace)
    {
        this.stacktraceLabel.text = stacktrace;
        // Only null hides the label; an empty string still shows it.
        this.stacktraceLabel.gameObject.SetActive(stacktrace != null);
    }

    /// <summary>
    /// Sets the doll texture.
    /// </summary>
    /// <param name='texture'>
    /// Texture.
    /// </param>
    private void SetDoll(Texture texture)
    {
        this.dollGameObject.SetActive(texture != null);
        // activeSelf reflects the SetActive just above, so a null texture is never assigned.
        if (this.dollGameObject.activeSelf)
        {
            this.dollGameObject.GetComponent<UITexture>().mainTexture = texture;
        }
    }

    /// <summary>
    /// Sets the unlocked icon.
    /// </summary>
    /// <param name='unlockedicon'>
    /// Sprite name.
    /// </param>
    private void SetUnlockedIcon(string unlockedicon)
    {
        this.unlockedIcon.SetActive(unlockedicon != null);
        
        if (this.unlockedIcon.activeSelf)
        {
            var uiSprite         = this.unlockedIcon.GetComponent<UISprite>();
                uiSprite.spriteName = unlockedicon;
                // This resizes the sprite widget to the sprite's native size.
                uiSprite.MakePixelPerfect();
        }
    }

    /// <summary>
    /// Sets the unlocked icon.
    /// </summary>
    /// <param name='texture'>
    /// Texture.
    /// </param>
    private void SetUnlockedIconByURL(Texture texture)
    {
        this.unlockedIconURL.SetActive(texture != null);
        
        if (this.unlockedIconURL.activeSelf)
        {
            this.unlockedIconURL.GetComponent<UITexture>().mainTexture = texture;
            // Tenia un problema que uso este metodo que de alguna manera 
            // scalaba la textura de tal forma que se veia mal.
            this.unlockedIconURL.GetComponent<UITexture>().MakePixelPerfect();
            
            MessagePopupConfig.scaleTexture(this.unlockedIconURL.GetComponent<UITexture>().transform, 100, 100);
        }
    }

    /// <summary>
    /// Updates a message button.
    /// </summary>
    /// <param name='buttonName'>
    /// The button name.
    /// </param>
    /// <param name='text'>
    /// The button label; the button is hidden when null.
    /// </param>
    private void UpdateButton(string buttonName, string text)
    {
        // Only "accept" and "cancel" are keys; any other name throws KeyNotFoundException.
        GameObject actionButton = this.actionButtons[buttonName];
        if (actionButton != null)
        {
            actionButton.SetActive(text != null);
            
            if (actionButton.activeSelf)
            {
                // Need to update label
                var label = actionButton.transform.FindChild("Label");
                UILabel labelComponent = label != null ? label.GetComponent<UILabel>() : null;
                if (labelComponent != null)
                {
                    labelComponent.text = CyteTec.Localization.Localization.Localize(text);
                    if (buttonName == "accept"){
                        // Only the accept label is upper-cased, and this happens after
                        // localization.
                        labelComponent.text = labelComponent.text.ToUpper();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Relocates the action buttons.
    /// </summary>
    private void RelocateButtons()
    {
        // Get active buttons.
        List<GameObject> activeActionButtons = new List<GameObject>();
        foreach (GameObject button in this.actionButtonsOrder)
        {
            if (button.activeSelf)
            {
                activeActionButtons.Add(button);
            }
        }
        int activeButtonsAmount = activeActionButtons.Count;
        if (activeButtonsAmount > 0)
        {
            bool moveVisibleButtons = false;
            Vector3 singleButtonPosition = Vector3.zero;

            // With one button and a visible icon, the button takes the icon's world x and keeps
            // its own y and z. The fixed-slot layout is skipped in this case.
            if (activeButtonsAmount == 1 && unlockedIcon.activeSelf)
            {
                moveVisibleButtons = true;
                singleButtonPosition = activeActionButtons[0].transform.position;
                singleButtonPosition.x = unlockedIcon.transform.position.x;
            }
            else if (activeButtonsAmount == 1 && unlockedIconURL.activeSelf)
            {
                moveVisibleButtons = true;
                singleButtonPosition = activeActionButtons[0].transform.position;
                singleButtonPosition.x = unlockedIconURL.transform.position.x;
            }
            else
            {
                // Locate to the bound percentage rate.
                float boundPercentageRate = 1f / (activeButtonsAmount * 2);
                // Locate buttons in the bound
                float percentageCounter = PerpetuousObjectBehaviour.Instance.ConfigMenus.ScreenOrientation == ConfigMenus.ScreenOrientationE.Horizontal ? 1 : 0.5f;
                // Each active button takes the centre of an equal slot, measured from the left
                // edge at -width/2. For two buttons in horizontal orientation with width W, the
                // rate is 1/4 and the counter goes 1 then 3, giving x = -W/4 (cancel) and x = W/4
                // (accept). A single button gets rate 1/2 and lands at x = 0. In the other
                // orientation the counter starts at 0.5, so two buttons sit at -3W/8 and W/8.
                for (int i = 0; i < this.actionButtonsOrder.Count; i++)
                {
                    if (this.actionButtonsOrder[i].activeSelf)
                    {
                        this.actionButtonsOrder[i].transform.localPosition = new Vector3(- this.buttonBoundWidth / 2 + percentageCounter * boundPercentageRate * this.buttonBoundWidth, this.actionButtonsOrder[i].transform.localPosition.y, this.actionButtonsOrder[i].transform.localPosition.z);
                        // A step of 2 moves the counter one whole slot, since each slot spans 2 *
                        // boundPercentageRate of the width.
                        percentageCounter += 2;
                    }
                }
            }

            if (moveVisibleButtons)
            {
                // This uses the world position, since the x came from the icon's world position.
                activeActionButtons[0].transform.position = singleButtonPosition;
            }
        }
    }

    /// <summary>
    /// Gets a value indicating whether this instance is shown.
    /// </summary>
    /// <value>
    /// <c>true</c> if this instance is shown; otherwise, <c>false</c>.
    /// </value>
    public bool IsShown
    {
        get
        {
            // This reads the Popup child's active state, which is tracked separately from
            // IsShowing.
            return this.popupGameObject.activeSelf;
        }
    }
    #endregion END PRIVATE METHODS

    public enum MessagePopupType
    {
        success, worker
    }
    #endregion END METHODS

    #region ILaunchable

    /// <summary>
    /// Launch the specified parameters.
    /// </summary>
    /// <param name="parameters">Parameters.</param>
    void ILaunchable.Launch(IEnumerable<object> parameters)
    {
        // A new launch replaces any earlier parameters and re-arms Update to show them.
        this.param.Clear();
        foreach (object param in parameters)
        {
            this.param.Add(param);
        }

        this.state = LaunchState.OnGoing;
    }
    #endregion ILaunchable

    #region ILaunchObserver
    /// <summary>
    /// The state of launching.
    /// </summary>
    private LaunchState state;
    /// <summary>
    /// The parameters when Launch method is called.
    /// </summary>
    private List<object> param;
    void ILaunchObserver.Reset() 
    {
        // This only resets the state; stored parameters stay until the next Launch.
        this.state = LaunchState.Reset;
    }
    LaunchState ILaunchObserver.GetState()
    {
        return this.state;
    }
    #endregion ILaunchObserver
}
