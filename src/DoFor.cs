/*
 * Runs a callback each frame with a progress value from 0 to 1 over a set time, for use with yield
 * return inside a coroutine.
 */
using UnityEngine;

public class DoFor : CustomYieldInstruction
{
    private float seconds;
    private float counter;
    System.Action<float> action;
    public DoFor(float seconds, System.Action<float> action) {
        counter = 0;
        this.seconds = seconds;
        this.action = action;
    }
    public override bool keepWaiting {
        get {
            // Unity polls this once per frame, so the counter advances by each frame's deltaTime.
            counter += Time.deltaTime;
            if(seconds < counter) {
                // Always finishes with exactly 1 even if the last frame overshoots, e.g. 0.5 s at
                // 0.02 s per frame reports 0.04 first.
                action(1);
                return false;
            } else {
                action(counter / seconds);
                return true;
            }
        }
    }
}
