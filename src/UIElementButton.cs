/*
 * A UIElement that, when LevelToLoad is set, passes the level's stream progress to the downloading
 * overlay every frame and starts a transition to that level on a click once the level has fully
 * streamed.
 */
using UnityEngine;
using LandaVel;
using System;
[AddComponentMenu("Kestrel Scripts/UIElement/UIElementButton")]
public class UIElementButton : UIElement {
    public string LevelToLoad = null;
    public bool AddDownloadingOverlayIfNeeded = true;
    

    void Start() {
        base.Start();
        AssureCollision();
    }
    void Update() {
        if (Application.isPlaying && !String.IsNullOrEmpty(LevelToLoad)) {
            var loaded = false;
            var percent = Application.GetStreamProgressForLevel(LevelToLoad);
            loaded=(percent>=1);
            BaseGameManager.Singleton.AssureDownloadingOverlay(this.gameObject, percent, 1);

            if (IsClicked() && loaded) {
                Global.LoadLevelWithTransition(LevelToLoad);
            }

        }
        base.Update();
    }

}
