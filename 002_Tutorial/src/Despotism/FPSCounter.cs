/*
 * Counts frames in a coroutine run through Global.Timing and shows the rate four times per second
 * of unscaled time. The display starts hidden, and Ctrl+F toggles it. The coroutine keeps counting
 * and polling keys while the object is inactive, but it writes text only while the object is
 * active.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Despotism {
	public class FPSCounter : MonoBehaviour {
        private float updateRate = 4f; // 4 updates per sec.
        private int frameCount;
        private float dt;
        private float fps;

        private TextMeshProUGUI tmp;

        private void Awake() {
            tmp = GetComponent<TextMeshProUGUI>();

            gameObject.SetActive(false);

            Global.Timing.RunCoroutineOnInstance(_Update());
        }

        private IEnumerator<float> _Update() {
            while(true) {
                frameCount++;
                dt += Time.unscaledDeltaTime;

                // The period is 1/4 s. For example, 15 frames over 0.26 s gives fps ≈ 57.7, which
                // is displayed as 58.
                if(dt > 1d / (double)updateRate) {
                    fps = frameCount / dt;
                    frameCount = 0;
                    // One period is subtracted rather than zeroing dt, so time beyond the window
                    // carries over into the next one.
                    dt -= 1 / updateRate;

                    if(gameObject.activeSelf) {
                        tmp.text = $"fps: {Mathf.Round(fps)}";
                    }
                }

                if(Keyboard.current.ctrlKey.isPressed && Keyboard.current.fKey.wasPressedThisFrame) {
                    gameObject.SetActive(!gameObject.activeSelf);
                }
                
                yield return MEC.Timing.WaitForOneFrame;
            }
        }

	}
}
