/*
 * Drives one slot-machine reel. After StartRolling, Update moves the transform down each frame and
 * wraps it within one strip of SlotItemsCount * SlotItemsHeight. It plays rolling audio in a loop
 * and steps through rolling, an optional random extra time, and a linear slowdown, then halts on
 * an item boundary once the reel is slow. GetItemSelected reads the landed item from the position,
 * and the static onFinish event fires on the frame the reel reaches stopped.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;

public class Slot : MonoBehaviour {
    public SoundConfig audioRolling = new SoundConfig();

    public SoundConfig audioStopping = new SoundConfig();

    public int SlotItemsCount;

    public int SlotItemsHeight;

    public float ConfigRollingTime = 2.0f;

    public float RandomStoppingRange = 2.0f;

    public float ConfigStoppingTime = 1.0f;

    public float ConfigSpeed = 3.0f;

    /// <summary>
    /// Speed floor during slowdown, and the speed at or below which the reel is allowed to halt.
    /// </summary>
    private const float SPEED_MIN = 100.0f;

    private State state;
    
    private float speed;
    
    private float downSpeed;

    private float rollingTime;

    private float stoppingTime;
    
    private float accumulatedTime;

    private float accumulatedAudioTime;

    private AudioSource audioPlaying;

    private float distanceToDetention;

    public static event EventHandler<EventArgs> onFinish;

    void Awake() {
        state = State.stopped;
    }

    /// <summary>
    /// States change only here. Roll moves the reel and may end it, and SlowDown runs while
    /// stopping. Otherwise accumulatedTime is compared with rollingTime to leave rolling and then
    /// randomStopping. A rollingTime of zero or less keeps the reel rolling until
    /// StartRandomStopping is called from outside.
    /// </summary>
    void Update() {
        if (state != State.stopped) {
            state = Roll();
            if (State.stopping == state) {
                state = SlowDown();
            }
            else if (0 < rollingTime) {
                accumulatedTime += Time.deltaTime;
                if (State.rolling == state && rollingTime < accumulatedTime) {
                    StartRandomStopping();
                }
                if (State.randomStopping == state && rollingTime < accumulatedTime) {
                    state = State.stopASAP;
                }
                if (State.stopASAP == state) {
                    StartStopping();
                }
            }
            // onFinish fires once per roll, because on the next frame the stopped state skips this
            // whole block.
            if (State.stopped == state && null != onFinish) {
                onFinish(this, EventArgs.Empty);
            }
        }
    }

    /// <summary>
    /// Finds the first index whose boundary count * SlotItemsHeight lies within the remainder
    /// distance of y, which is the boundary just below y. For example, height 100 and y 250 give
    /// distance 50, and index 2 matches. The modulo maps the wrap boundary at SlotItemsCount back
    /// to 0.
    /// </summary>
    public int GetItemSelected() {
        int count = 0;
        float distance = Mathf.Abs(transform.localPosition.y % SlotItemsHeight);
        for (; count <= SlotItemsCount; count++) {
            if (Math.Abs(transform.localPosition.y - count * SlotItemsHeight) <= distance) { break; }
        }
        return count % SlotItemsCount;
    }

    public void StartRolling() {
        accumulatedTime = 0.0f;
        accumulatedAudioTime = float.MaxValue;
        rollingTime = ConfigRollingTime;
        speed = ConfigSpeed;
        // A negative ConfigStoppingTime means use the stopping clip's length when a clip is set. A
        // value that is still negative is clamped to 0.
        stoppingTime = (0 > ConfigStoppingTime) && null != audioStopping.clip ? audioStopping.clip.length : ConfigStoppingTime;
        if (0 > stoppingTime) {
            stoppingTime = 0;
        }
        distanceToDetention = 0.5f * speed * stoppingTime;
        state = State.rolling;
    }

    public void StartRandomStopping() {
        if (0 < RandomStoppingRange) {
            state = State.randomStopping;
            // The extra rolling time is a random amount in [0, RandomStoppingRange) added to the
            // rolling time. A range of zero or less skips this phase and starts slowing down at
            // once.
            rollingTime += Random.Range(0, RandomStoppingRange);
        }
        else {
            StartStopping();
        }
    }

    private void StartStopping() {
        Logging.Log(string.Format("{0}.{1}.StartStoppin: y = {2}", GetType().ToString(), name, transform.localPosition.y));
        if (null != audioStopping) {
            audioPlaying = AudioManager.instance.PlaySound(audioStopping.clip, audioStopping.volume, audioStopping.pitch, false);
        }
        state = State.stopping;
        // Deceleration per second that would bring the speed to zero after stoppingTime; SlowDown
        // floors the speed at SPEED_MIN instead. A stoppingTime of 0 gives a deceleration of 0, so
        // the speed is left unchanged.
        downSpeed = 0 < stoppingTime ? speed / stoppingTime : 0;
    }

    private State Roll() {
        State result = state;
        if (null != audioRolling.clip) {
            // accumulatedAudioTime starts at float.MaxValue, so the rolling clip plays on the
            // first frame and then replays each time one clip length has passed.
            if (audioRolling.clip.length <= accumulatedAudioTime) {
                accumulatedAudioTime = 0.0f;
                audioPlaying = AudioManager.instance.PlaySound(audioRolling.clip, audioRolling.volume, audioRolling.pitch, false);
            }
            else {
                accumulatedAudioTime += Time.deltaTime;
            }
        }

        transform.localPosition += new Vector3(0, -speed * Time.deltaTime, 0);
        // Wraps the reel up by one full strip, keeping y non-negative as long as a frame's step is
        // shorter than the strip.
        if (transform.localPosition.y < 0) {
            transform.localPosition += new Vector3(0, SlotItemsCount * SlotItemsHeight, 0);
        }

        float residual = transform.localPosition.y % SlotItemsHeight;
        // The reel halts only while stopping, at or below SPEED_MIN, and less than 5 units above
        // an item boundary, so it lands on an item.
        if (State.stopping == state && SPEED_MIN >= speed && 0 <= residual && 5.0f > residual) {
            result = State.stopped;
        }
        return result;
    }

    private State SlowDown() {
        if (SPEED_MIN < speed && 0 < downSpeed) {
            speed -= downSpeed * Time.deltaTime;
            if (SPEED_MIN > speed) {
                speed = SPEED_MIN;
            }
        }
        return state;
    }

    private enum State {
        rolling,
        randomStopping,
        stopASAP,
        stopping,
        stopped
    }
}
