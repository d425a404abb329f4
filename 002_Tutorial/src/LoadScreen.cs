/*
 * Shows the loading overlay as soon as the root's loading flag turns on, and hides it after a
 * delay of 2 once the flag turns off.
 */
using UnityEngine;

using MEC;
using System;

public class LoadScreen : MonoBehaviour {
    private int _loadVersion;

    private void Awake() {
        GetComponent<SpriteRenderer>().enabled = true;

        Global.Root.Get<bool>(M_Root._isLoading).Subscribe(OnLoading);
    }

    private void OnLoading(bool loading) {
        // Every change bumps the version. A pending hide runs only if no later change came in, so
        // reloading during the delay keeps the overlay visible.
        int version = ++_loadVersion;
        if(loading) {
            gameObject.SetActive(true);
        } else {
            MECUtils.Delay(() => {
                if(version == _loadVersion) gameObject.SetActive(false);
            }, 2);
        }
    }
}
