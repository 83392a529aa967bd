/*
 * Drives a mesh-based GUI element. It finds or is given a UIElementManager, records mouse enter,
 * exit, press and release through the Manager* hooks as frame-stamped click state, and in Update
 * turns that state into OnClick and hover events for EventRecipients and OnEventDelegates. When
 * there is no manager and OperateWithoutManager is set, it raycasts its own collected colliders
 * against the mouse ray and calls those same hooks itself. Enable and disable changes keep the
 * static AllActiveElements list in step and cross-fade animation clips named with Enabled or
 * Disabled prefixes, while clips named MouseInside are scrubbed by a 0 to 1 hover intensity.
 */
using System.Collections.Generic;
using UnityEngine;
using LandaVel;

[AddComponentMenu("Kestrel Scripts/UIElement/UIElement")]
[ExecuteInEditMode]
public class UIElement : AdvancedMonoBehavior {
    /// <summary>
    /// Only the Disabled setter adds to or removes from this list, and Start toggles Disabled
    /// twice, so each started element that is enabled ends up in the list once.
    /// </summary>
    internal static  List<UIElement> AllActiveElements = new List<UIElement>();

    public string _TextToDisplay = "Replace Me";
    private Rect _Position;
    public GameObject NewAndLockIconLocation = null;
    /// <summary>
    /// Update spawns this from the new or locked overlay prefab; destroying it in the IsNew and
    /// IsLocked setters makes Update spawn a replacement that matches the new state.
    /// </summary>
    internal  GameObject NewOrLockIconInstance = null;
    public List<GameObject> EventRecipients = new List<GameObject>();

    bool _IsNew = false;
    internal bool IsNew {
        get {
            return _IsNew;
        }
        set {
            if (_IsNew == value) {
                return;
            }
            _IsNew = value;
            Destroy(NewOrLockIconInstance);
        }
    }

    bool _IsLocked = false;
    internal bool IsLocked {
        get {
            return _IsLocked;
        }
        set {
            if (_IsLocked == value) {
                return;
            }
            _IsLocked = value;
            Destroy(NewOrLockIconInstance);
        }
    }


    public GameObject[] _ExternalManagedRootObjects;
    /// <summary>
    /// Filled on the first read of ManagedRootObjects and never cleared, so later edits to
    /// _ExternalManagedRootObjects do not change it.
    /// </summary>
    GameObject[] _ManagedRootObjects = null;
    internal  GameObject[] ManagedRootObjects {
        get {
            // This element's own GameObject comes first, then each non-null external root; e.g.
            // two external entries with one destroyed give an array of two.
            if (_ManagedRootObjects == null) {
                var l = new List<GameObject>();
                l.Add(gameObject);
                if (_ExternalManagedRootObjects != null) {
                    foreach (var o in _ExternalManagedRootObjects) {
                        if (o) {
                            l.Add(o);
                        }
                    }
                }
                _ManagedRootObjects = l.ToArray();
            }
            return _ManagedRootObjects;
        }
    }
    /// <summary>
    /// Calls d for every T component on each non-null managed root and on the objects that
    /// ListChildren returns for it, with the root appended to that list last.
    /// </summary>
    internal  void OnAllManaged<T>(LandaVel.Global.OnComponentDelegate<T> d) where T : Component {
        foreach (var o in ManagedRootObjects) {
            if (o) {
                var l = ListChildren(o, true);
                l.Add(o);
                foreach (var g in l) {
                    foreach (var c in g.GetComponents<T>()) {
                        d(c);
                    }
                }
            }
        }
    }

    internal  string TextToDisplay {
        get {
            return _TextToDisplay;
        }
        set {
            // Returns early when Global.IsEqual reports no change, except in the editor, where
            // Update reassigns the same value every frame and needs the TextMesh components
            // refreshed.
            if (Global.IsEqual(_TextToDisplay, value) && !Application.isEditor) {
                return;
            }
            _TextToDisplay = value;
#pragma warning disable 618
            OnAllManaged<TextMesh>((t) => {
                t.text = ReplaceStrings(_TextToDisplay);
            });
#pragma warning restore 618
        }
    }

    private  string ReplaceStrings(string text)
    {
        // Turns a literal backslash followed by n into a newline character, so stored text with a
        // visible backslash-n renders on two lines.
        text = text.Replace("\\n", "\n");
        return text;
    }

    bool _Disabled = false;
    public  bool Disabled {
        get {
            return _Disabled;
        }
        set {
            // Acts only on a real change, so this setter never adds the same element to
            // AllActiveElements twice.
            if (_Disabled != value) {
                _Disabled = value;
                if (value) {
                    AllActiveElements.Remove(this);
                } else {
                    AllActiveElements.Add(this);
                }
                // Clips play only when this element's own GameObject has an Animation component,
                // but they then run on every managed root that has one.
                if (animation) {
                    if (value) {
                        foreach (var o in ManagedRootObjects) {
                            if (!o.animation) continue;
                            // Each matching clip gets its own layer, counting up from 2, so
                            // StopSameLayer does not make the clips stop each other; e.g.
                            // DisabledA and DisabledB go to layers 2 and 3. Layer 1 is left to the
                            // MouseInside clips from ManagerActivate.
                            int layer = 2;
                            foreach (AnimationState a in o.animation) {
                                if (a.name.StartsWith("Disabled")) {
                                    a.layer = layer;
                                    layer++;
                                    o.animation.CrossFade(a.name, 0.4f, PlayMode.StopSameLayer);
                                }
                            }
                        }
                    } else {
                        foreach (var o in ManagedRootObjects) {
                            if (!o.animation) continue;
                            int layer = 2;
                            foreach (AnimationState a in o.animation) {
                                if (a.name.StartsWith("Enabled")) {
                                    a.layer = layer;
                                    layer++;
                                    o.animation.CrossFade(a.name, 0.4f, PlayMode.StopSameLayer);
                                }
                                // Disabled clips are switched off rather than faded, so they stop
                                // acting on the pose once the element is enabled again.
                                if (a.name.StartsWith("Disabled")) {
                                    a.enabled = false;
                                }
                            }
                        }
                    }
                }
            }
        }
    }
    internal  bool Enabled {
        get {
            return !Disabled;
        }
        set {
            Disabled = !value;
        }
    }
    public bool AutoCreateCollider = false;
    public bool OperateWithoutManager = false;
    public bool ReportClickOnDownPress = false;

    internal  int MouseButtonDownFrame = -1;
    int _MouseButtonClickFrame = -1;
    internal  int MouseButtonClickFrame {
        get {
            return _MouseButtonClickFrame;
        }
        set {
            // Stores the frame after the given one: set from frame 10, IsClickedForLateUpdate is
            // true during frame 10 and IsClicked during frame 11.
            _MouseButtonClickFrame = value + 1;
            // Both click checks need ClickableCooldown to read false, so a click counts only while
            // it does.
            ClickableCooldown.Value = true;
        }
    }

    Global.DOnGUIForToolTip _TooltipOnGUIDelegate = null;
    internal Global.DOnGUIForToolTip TooltipOnGUIDelegate {
        get {
            // An assigned delegate comes first, otherwise the ObjectInfo component's
            // OnGUIDoTooltip, otherwise null.
            if (_TooltipOnGUIDelegate != null) {
                return _TooltipOnGUIDelegate;
            } else if (this.Get<ObjectInfo>()) {
                return this.Get<ObjectInfo>().OnGUIDoTooltip;
            }
            return null;
        }
        set {
            _TooltipOnGUIDelegate = value;
        }
    }


    public UIElementManager _Manager = null;
    public  UIElementManager Manager {
        get {
            return _Manager;
        }
        set {
            // Unchanged values are ignored; otherwise the old manager gets _Remove and the new one
            // _Add.
            if (_Manager != value) {
                if (_Manager) {
                    _Manager._Remove(this);
                }
                _Manager = value;
                if (_Manager) {
                    _Manager._Add(this);
                }
            }
        }
    }
    bool IsHUD {
        get {
            if (Manager && Manager.IsHUD) {
                return true;
            }
            return false;
        }
    }

    [System.Serializable]
    public class MaterialSettings {
        public Texture Texture = null;
        public Color Color = Color.white;
    }
    public  MaterialSettings[] MaterialTextures = new MaterialSettings[2];
    float DepthOffset = 0;

    public delegate  void OnEventDelegate(string eventName, UIElement element);
    public  List<OnEventDelegate> OnEventDelegates = new List<OnEventDelegate>();


    internal bool IsMouseInside = false;
    internal float MouseInsideIntensity = 0;
    /// <summary>
    /// Rate per time unit for MouseInsideIntensity; e.g. a multiplier of 1 and a
    /// BaseElementTransitionTime of 0.25 give 4, so intensity goes from 0 to 1 in a quarter of the
    /// manager's time.
    /// </summary>
    internal float MouseInsideTransitionSpeed {
        get {
            if (!Manager) {
                return MouseInsideTransitionSpeedMultiplier;
            }
            return MouseInsideTransitionSpeedMultiplier / Manager.BaseElementTransitionTime;
        }
    }
    AnimationState[] MouseInsideAnimations = null;
    public float MouseInsideTransitionSpeedMultiplier = 1;

    public bool UseChildrenColliders = true;
    List<Collider> Colliders = new List<Collider>();


    internal  Rect Position {
        get {
            return _Position;
        }
        set {
            if (_Position != value) {
                _Position = value;
            }
        }
    }
    protected  void Awake() {

    }
    protected  void Start() {
        // Toggling twice leaves Disabled as it was but runs the setter both ways, so an enabled
        // element is registered in AllActiveElements and the clips for its present state are
        // cross-faded last.
        Disabled = !Disabled;
        Disabled = !Disabled;
        if (AutoCreateCollider && Application.isPlaying) {
            var filter = this.Get<MeshFilter>();
            if (!filter) {
                Debug.LogError("No mesh filter, AutoCreateCollider cannot function properly for " + this);
            } else {
                // A trigger MeshCollider built from the MeshFilter's mesh is added only in play
                // mode and only when no collider exists yet.
                if (!collider) {
                    MeshCollider c = gameObject.AddComponent<MeshCollider>();
                    c.mesh = filter.mesh;
                    c.isTrigger = true;
                }
            }
        }
        ResolveManager(false);
        {
            // Clearing and reassigning makes the setter call _Add even when the serialized
            // _Manager was already set and ResolveManager left it unchanged.
            var m = Manager;
            Manager = null;
            Manager = m;
        }
        if (OperateWithoutManager) {
            ManagerActivate();
        }

        // These colliders are the ones the raycast in Update tests when there is no manager.
        if (UseChildrenColliders) {
            Global.OnBranchGO(gameObject, (o) => {
                if (o.collider) {
                    Colliders.Add(o.collider);
                }
            });
        }
        if (collider) {
            Colliders.Add(collider);
        }
    }
    private  void OnStartTransitionToNewLevel(string name) {
        DestroyIfPresent(this.Get<ObjectInfo>());
        IsMouseInside = false;
        TooltipOnGUIDelegate = null;
    }

    internal  void SetScreenPosition(Vector2 pos, float depthOffset) {
        if (Manager) {
            Vector3 screenPos = new Vector3(pos.x, pos.y, 100.0f + depthOffset);
            // The GUI matrix is applied first, then y is flipped because GUI coordinates grow
            // downward and screen coordinates grow upward; z of 100 plus depthOffset is the depth
            // in front of the manager's camera.
            screenPos = GUI.matrix.MultiplyPoint(screenPos);
            screenPos.y = Screen.height - screenPos.y;
            transform.position = Manager.camera.ScreenToWorldPoint(screenPos);
        }
    }
    internal  void SetScreenScale(Vector2 scale) {
        if (Manager) {
            Vector3 screenScale = new Vector3(scale.x, scale.y, 1.0f);
            // Both axes are divided by the screen width, which keeps the aspect of the given size;
            // e.g. 200 by 100 on a screen 1000 wide gives 0.4 by 0.2 after doubling, then a local
            // scale of 40 by 20, with z at 200.
            screenScale.x /= Screen.width;
            screenScale.y /= Screen.width;
            screenScale *= 2.0f;
            transform.localScale = screenScale * 100;
        }
    }
    /// <summary>
    /// Walks up the parents until one has a UIElementManager and falls back to
    /// UIElementManager.Singleton; reset forces the search even when a manager is already set.
    /// </summary>
    protected void ResolveManager(bool reset) {
        if (reset) {
            Manager = null;
        }
        if (Manager == null) {
            var o = transform;
            while (o.parent && !Manager) {
                o = o.parent;
                Manager = AdvancedMonoBehavior.Get<UIElementManager>(o.gameObject);
            }
            if (!Manager) {
                Manager = UIElementManager.Singleton;
            }
        }
        if (!Manager) {
            Debug.Log("Manager not found");
        }
        // Only elements still on layer 0 are moved, so a layer set by hand is kept; the HUD layer
        // also selects the HUD camera for the raycast in Update.
        if (gameObject.layer == 0) {
            if (IsHUD) {
                gameObject.layer = Global.LayerHUD;
            } else {
                gameObject.layer = Global.LayerGUI;
            }
        }

    }
    void UpdateMaterials() {
        if (!Application.isPlaying) {
            return;
        }
        // Material slot i on each renderer takes MaterialTextures[i]; slots past the array's
        // length, and entries with no texture, are left unchanged.
        Global.OnBranchGO(gameObject, (obj) => {
            var i = 0;


            if (obj.renderer) {
                foreach (var material in obj.renderer.materials) {
                    if (i >= MaterialTextures.Length) {
                        break;
                    }
                    if (MaterialTextures[i].Texture) {
                        material.mainTexture = MaterialTextures[i].Texture;
                        material.color = MaterialTextures[i].Color;
                        if (material.mainTexture != null) {
                            // A mip bias of -2 makes sampling pick sharper, more detailed mip
                            // levels.
                            material.mainTexture.mipMapBias = -2;
                        }
                    }
                    i++;
                }
            }
        });
    }
    protected  void Update() {
        if (Application.isEditor) {
            // The self-assignment runs the setter every editor frame, in edit mode too, so changes
            // made straight to _TextToDisplay reach the TextMesh components.
            TextToDisplay = TextToDisplay;
        }
        if (!Application.isPlaying) {
            return;
        }
        // An existing icon is left alone; a new one is made only when both overlay prefabs and the
        // location are set, and the locked prefab is used whenever IsLocked is true, even if IsNew
        // is too.
        if (NewOrLockIconInstance) {
        } else if (IsNew || IsLocked) {
            if (BaseGameManager.Singleton.BaseGUIResources.NewOverlayPrefab && BaseGameManager.Singleton.BaseGUIResources.LockedOverlayPrefab && !NewOrLockIconInstance && NewAndLockIconLocation)
            {
                if (!IsLocked)
                {
                    NewOrLockIconInstance = InstantiateAsChild(NewAndLockIconLocation, BaseGameManager.Singleton.BaseGUIResources.NewOverlayPrefab);
                }
                else
                {
                    NewOrLockIconInstance = InstantiateAsChild(NewAndLockIconLocation, BaseGameManager.Singleton.BaseGUIResources.LockedOverlayPrefab);
                }

                Global.CrossFadeAnimationsWithPrefixOnUniqueLayer(NewOrLockIconInstance, "Enabled", 0.1f, 1);

                NewOrLockIconInstance.transform.position = NewAndLockIconLocation.transform.position;


            }
        }
        float dt;
        if (!Manager) {
            if (OperateWithoutManager) {
                if (IsMouseInside) {
                    // Press and release are forwarded only while the pointer is inside, as found
                    // by the raycast further down during the previous frame.
                    if (Input.GetMouseButtonDown(0)) {
                        ManagerMouseButtonDown();
                    }
                    if (Input.GetMouseButtonUp(0)) {
                        ManagerMouseButtonUp();
                    }
                }
            } else {
                ResolveManager(false);
                if (!Manager) {
                    Debug.Log("No manager found for this UIElement.  If you want it to run without a manager, enable OperateWithoutManager");
                    return;
                }
            }
            dt = Time.deltaTime;
        } else {
            // With a manager, time comes from Manager.RealTimePassed rather than Time.deltaTime.
            dt = Manager.RealTimePassed;
        }
        if (IsClicked()) {
            SendEventToEventRecipients("OnClick");
        }
        // Moves toward 1 while inside and toward 0 outside, clamped to 0..1; e.g. at rate 4 and dt
        // 0.05 it changes by 0.2 per frame.
        MouseInsideIntensity = Mathf.Clamp(MouseInsideIntensity + MouseInsideTransitionSpeed * dt * (IsMouseInside ? 1 : -1), 0, 1);
        UpdateMaterials();
        // ManagerActivate set these clips to speed 0, so normalizedTime scrubs them straight to
        // the intensity.
        if (MouseInsideAnimations != null) {
            foreach (var a in MouseInsideAnimations) {
                a.normalizedTime = MouseInsideIntensity;
            }
        }
        if (!Manager) {
            // Elements on the HUD layer cast from the HUD camera and all others from the main
            // camera.
            Ray r = Camera.main.ScreenPointToRay(Input.mousePosition);
            if (gameObject.layer == LandaVel.Global.LayerHUD) {
                r = GameManager.Singleton.HUDCamera.camera.ScreenPointToRay(Input.mousePosition);
            }
            // The pointer is inside when any of the colliders is hit.
            bool hit = false;
            foreach (var c in Colliders) {

                RaycastHit info;
                if (c.Raycast(r, out info, float.PositiveInfinity)) {
                    hit = true;
                }

            }
            if (hit) {
                // Enter and exit fire only when the state changes, so once per crossing, while
                // OnMouseHover below is sent every frame the pointer stays inside.
                if (!IsMouseInside) {
                    InternalOnMouseEnter();
                }
            } else {
                if (IsMouseInside) {
                    InternalOnMouseExit();
                }
            }
        }
        if (IsMouseInside) {
            SendEventToEventRecipients("OnMouseHover");
        }
    }

    private void LateUpdate() {

    }
    /// <summary>
    /// Each recipient gets a SendMessage that passes this element and does not need a receiver;
    /// then each delegate is called with the event name.
    /// </summary>
    internal void SendEventToEventRecipients(string name) {
        foreach (var r in EventRecipients) {
            r.SendMessage(name, this, SendMessageOptions.DontRequireReceiver);
        }
        foreach (var d in OnEventDelegates) {
            d(name, this);
        }
    }
    void InternalOnMouseEnter() {
        // The manager-less raycast reaches the Manager* hooks only when OperateWithoutManager is
        // set.
        if (OperateWithoutManager) {
            ManagerMouseEnter();
        }
    }
    void InternalOnMouseExit() {
        if (OperateWithoutManager) {
            ManagerMouseExit();
        }
    }

    internal virtual void  ManagerMouseEnter() {
        IsMouseInside = true;
        SendEventToEventRecipients("OnMouseEnter");
    }
    internal virtual void ManagerMouseExit() {
        IsMouseInside = false;
        SendEventToEventRecipients("OnMouseExit");
    }
    internal virtual void ManagerMouseButtonDown() {
        // Like the click frame, this is stored one frame ahead and is always positive, so
        // ManagerMouseButtonUp can tell that a press was seen; with ReportClickOnDownPress the
        // press itself records the click.
        MouseButtonDownFrame = Time.frameCount + 1;
        if (ReportClickOnDownPress) {
            MouseButtonClickFrame = Time.frameCount;
        }
    }
    internal virtual void ManagerMouseButtonUp() {
        // A release counts as a click only after a recorded press, because the down frame starts
        // at -1 and is reset to 0 below; a second release with no new press reports nothing.
        if (!ReportClickOnDownPress && MouseButtonDownFrame > 0) {
            MouseButtonClickFrame = Time.frameCount;
        }
        MouseButtonDownFrame = 0;
    }
    /// <summary>
    /// Clips named MouseInside are put on layer 1, clamped forever and frozen at speed 0, so Update
    /// sets their position from MouseInsideIntensity instead of letting them play.
    /// </summary>
    internal virtual void ManagerActivate() {
        List<AnimationState> temp = new List<AnimationState>();
        foreach (var o in ManagedRootObjects) {
            if (o.animation) {
                foreach (AnimationState a in o.animation) {
                    if (a.name.StartsWith("MouseInside")) {
                        temp.Add(a);
                        o.animation.Play(a.name);
                        a.layer = 1;
                        a.wrapMode = WrapMode.ClampForever;
                        a.speed = 0;
                    }
                }
            }
        }
        MouseInsideAnimations = temp.ToArray();
    }
    /// <summary>
    /// True during the frame the click was recorded, one frame before IsClicked.
    /// </summary>
    public  bool IsClickedForLateUpdate() {
        return (Time.frameCount + 1 == MouseButtonClickFrame && !ClickableCooldown);
    }
    public  bool IsClicked() {

        return ((Time.frameCount == MouseButtonClickFrame && !ClickableCooldown));
    }

    internal AutoTimeResetValue<bool> ClickableCooldown = new AutoTimeResetValue<bool>(false, 0);


    protected  void AssureCollision() {
        if (!collider) {
        }
    }
}
