/*
 * Manages one camera-driven layer of UIElements: it registers elements, turns them on and off with
 * the manager, and each frame raycasts from the mouse to send enter, exit, press and release
 * events to the elements it owns. Update drives everything: it applies pending activation, keeps
 * the off-screen render texture sized to the screen, runs the hit test, and moves an optional
 * main-camera animation toward the active state. All active managers are listed in a shared static
 * list, which UpdateInputBlocked uses so that one manager can block input for the others. Activate
 * and Deactivate also create and destroy an optional transition object, which
 * MatrixAndColorFromTransition reads to build GUI matrices.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using LandaVel;

[RequireComponent( typeof(Camera))]
[AddComponentMenu("Custom Scripts/UIElement/UIElementManager")]
public class UIElementManager : AdvancedMonoBehavior
{
    internal RenderTexture TargetTexture;
    public UIElementButton DefaultButtonPrefab;
    bool _Active;
    static internal List<UIElementManager> ActiveElementManagers = new List<UIElementManager>();

    float LastRealTime;
	internal float RealTimePassed;

	/// <summary>
	/// The setter acts only when the value changes, so setting the same value again does not call
	/// Activate or Deactivate a second time.
	/// </summary>
	public bool Active
	{
	get
		{
			return _Active;
		}
	set
		{
			if (_Active!=value)
			{
				_Active = value;
				if (!_Active)
				{
					Deactivate();
				}
				else
				{
					Activate();
				}
			}
		}
	}

	internal virtual bool BlockInputForOthers
	{
		get
		{
			return false;
		}
	}

	/// <summary>
	/// Only active, non-HUD managers render into a texture; HUD managers and inactive ones report
	/// false.
	/// </summary>
	internal virtual bool NeedOffScreenBuffer
	{
		get
		{
			if (!Active)
				return false;
			return !IsHUD;
		}
	}
	
	// internal "Enable" / "Disable" stuff.  Could use unity's OnDisabled and OnEnabled, but is then exposed to the users of this class.
	
	List<UIElement> _Elements = new List<UIElement>();
	internal List<UIElement> Elements { get { return _Elements; } }
	
	/// <summary>
	/// An element added while the manager is active is activated at once; otherwise it waits for
	/// the next Activate.
	/// </summary>
	internal void _Add(UIElement e)
	{
		_Elements.Add(e);
		if (Active) 
			e.ManagerActivate();
	}
	
	internal void _Remove(UIElement e)
	{
		_Elements.Remove(e);
	}

	/// <summary>
	/// Returns early when no GameManager singleton exists. A texture whose size no longer matches
	/// the screen, for example 1280x720 after a resize to 1920x1080, is released and replaced by a
	/// screen-sized one with a 16-bit depth buffer. The projection matrix is rebuilt on every call,
	/// with near and far planes of 0.5 and 1000.
	/// </summary>
	void AssureTargetTexture()
    {
        if (!GameManager.Singleton)
            return;
        if (TargetTexture && (TargetTexture.height != Screen.height || TargetTexture.width != Screen.width))
        {
            RenderTexture.ReleaseTemporary(TargetTexture);
            TargetTexture = null;
        }
        if (TargetTexture == null)
        {

            TargetTexture = RenderTexture.GetTemporary(Screen.width, Screen.height, 16);
            TargetTexture.name = "UIElementManager Created RT";
            TargetTexture.filterMode = FilterMode.Trilinear;
            Debug.Log("UIElementManager Created RT of res " + TargetTexture.width + "," + TargetTexture.height);

            camera.targetTexture = TargetTexture;
        }
        camera.projectionMatrix = Matrix4x4.Perspective(camera.fieldOfView, UIScaler.CurrentXtoYRatio(), 0.5f, 1000f);
        if (TargetTexture && LoadTransitionOverlay.Singleton)
            LoadTransitionOverlay.Singleton.UpdateCamera(camera);
    }

    
    public float BaseElementTransitionTime = 0.5f;
    public float TransitionTime = 1f;
	public float TransitionSpeedMultiplier = 1f;
    public GameObject TransitionPrefab;
    protected GameObject Transition;
    float TransitionValue;
    public AnimationClip MainCameraAnimation;
    AnimationState MainCameraAnimationState;
    public bool IsHUD; 
    internal bool IsInputBlocked; 
    public bool ForceActivate;

    static internal Singleton<UIElementManager> _Singleton = new Singleton<UIElementManager>(20, "UIElementManager");
    static internal UIElementManager Singleton { get { return _Singleton; } }

    List<UIElement> LastElementsHit;

    /// <summary>
    /// Returns the first element, in AllActiveElements order, that has the mouse inside it and a
    /// tooltip delegate.
    /// </summary>
    internal static UIElement ActiveOnGUIForTooltipElement
    {
        get
        {
			foreach( UIElement a in UIElement.AllActiveElements)
				if (a.IsMouseInside && a.TooltipOnGUIDelegate != null)
					return a;

            return null;
        }
    }

    protected void Start()
    {
    }

    void LateUpdate()
    {
        if (Active && Transition)
        {
        }
    }

    /// <summary>
    /// If no Transition exists, the matrix is returned unchanged and GUI.color is not touched.
    /// Otherwise the first object in the transition's branch whose name contains name is used,
    /// falling back to the transition root.
    /// </summary>
    protected Matrix4x4 MatrixAndColorFromTransition(string name, Matrix4x4 originalGUIMat, Color originalColor)
    {
        GameObject t = Transition;
        if (Transition)
        {
            t = null;
            if (name != null)
                t = Global.First(Global.Filter(Global.Branch(Transition), Global.FilterNameContains<GameObject>(name)));
            if (!t)
                t = Transition;
        }

        if (!t)
            return originalGUIMat;

		Matrix4x4 m = originalGUIMat;
		
		Vector3 center = Camera.main.WorldToScreenPoint(t.transform.position);
		center = new Vector3(Screen.width/2,Screen.height/2,0);
		
		// Translate to the screen center, apply the transform, then translate back, so that
		// rotation and scale pivot around the screen center and not the GUI origin.
		m *= Matrix4x4.TRS(center,Quaternion.identity, Vector3.one);
		m *= t.transform.localToWorldMatrix;
		m *= Matrix4x4.TRS(-center, Quaternion.identity, Vector3.one);
		
        Color c = Color.white;
        GameObject EffectPart = Global.First(Global.Filter(Global.Children(Transition), Global.FilterNameContains<GameObject>("Visualize")));
        if(EffectPart)
            c = originalColor * Global.GetColor(EffectPart.renderer.material);
        // This changes GUI.color as a side effect, so the caller has to restore it after drawing.
        GUI.color *= c;

        return m;
    }

    /// <summary>
    /// Outside the editor, the target texture is assigned again before every render.
    /// </summary>
    void OnPreRender()
    {
        if (!Application.isEditor)
        {
            camera.targetTexture = TargetTexture;
        }
    }
    
    
    /// <summary>
    /// Releasing the texture here is safe for later use, because AssureTargetTexture requests a new
    /// one when the field is null.
    /// </summary>
    void OnDisable()
    {
        if( TargetTexture)
        {
            RenderTexture.ReleaseTemporary(TargetTexture);
            TargetTexture = null;
        }
    }
    
    void CollisionTest()
    {
        if (IsInputBlocked)
            return;
        
        Ray r = camera.ScreenPointToRay(Input.mousePosition);
        RaycastHit[] hits;
        List<UIElement> hitUIElems = new List<UIElement>();
		
        hits = Physics.RaycastAll(r);

        Array.Sort(hits, 
            delegate(RaycastHit a, RaycastHit b)
            {
                if (a.distance < b.distance)
                    return 1;
                else
                    return 0;
            }
            );

        foreach(RaycastHit h in hits)
        {
            Transform t = h.collider.transform;
            // Climbs the parent chain to the first UIElement owned by this manager; elements that
            // belong to other managers are passed over and the climb goes on.
            while(t)
            {
                UIElement UI = UIElement.Get<UIElement>( t.gameObject );
                if (UI != null && UI.Manager == this)
                {
                    // A UIElement that is reached but has UseChildrenColliders off ends the climb,
                    // recorded as hit only when its own collider was hit.
                    if (UI.UseChildrenColliders || t == h.collider.transform)
                    {
                        hitUIElems.Add(UI);
                    }
                    t = null;
                }

                if (t)
                    t = t.parent;
            }
        }
        
        // Elements hit last frame but not this frame get an exit event.
        if (LastElementsHit!=null)
        {
            foreach(UIElement e in LastElementsHit)
                if (!hitUIElems.Contains(e))
                {
                    e.ManagerMouseExit();
                }
        }
        foreach(UIElement e in hitUIElems)
        {
            // No enter events fire on the first pass, while LastElementsHit is still null.
            if (LastElementsHit!=null && !LastElementsHit.Contains(e))
            {
                e.ManagerMouseEnter();
            }
        }
        
        if (Input.GetMouseButtonDown (0))
        {
            foreach(UIElement e in hitUIElems)
                e.ManagerMouseButtonDown();
        }
        
        if (Input.GetMouseButtonUp (0))
        {
            foreach(UIElement e in hitUIElems)
                e.ManagerMouseButtonUp();
            
            // Resets the press frame only after every ButtonUp handler has run, so each handler
            // still sees the frame the press began on; elements the release missed are reset too.
            foreach (UIElement e in Elements)
                e.MouseButtonDownFrame = 0;
        }
        LastElementsHit = hitUIElems;
    }
    
    
    /// <summary>
    /// Destroyed elements are removed first, because Unity treats them as null and calling
    /// ManagerActivate on them would fail.
    /// </summary>
    protected virtual void Activate()
    {
        
        Debug.Log("Activating "+name);
		
		Elements.RemoveAll(delegate(UIElement t) {
			return t == null;
		});
		
        foreach (UIElement e in Elements)
            e.ManagerActivate();
        
        ActiveElementManagers.Add(this);

        // Once Deactivate has destroyed the old transition object, it tests false, so a new one is
        // instantiated here.
        if (TransitionPrefab && !Transition )
			Transition = (GameObject)Instantiate(TransitionPrefab);
        if (Transition)
			foreach(AnimationState a in Global.PlayIfContains(Transition.animation, "_In_", 0.2f))
				a.normalizedSpeed *= TransitionSpeedMultiplier;

        camera.enabled = true;
    }
    
    protected virtual void Deactivate()
    {
        ActiveElementManagers.Remove(this);
        if (Transition)
            Destroy(Transition);

        camera.enabled = false;
    }
    
    /// <summary>
    /// If several active managers block input, the last one in the list wins. The blocker itself
    /// stays unblocked, and when there is no blocker every manager is unblocked.
    /// </summary>
    internal static void UpdateInputBlocked()
    {
        UIElementManager blocker = null;
        foreach (UIElementManager em in ActiveElementManagers)
            if (em != null && em.Active && em.BlockInputForOthers)
                blocker = em;

        foreach (UIElementManager em in ActiveElementManagers)
            if (em != null)
                em.IsInputBlocked = em != blocker && blocker;
    }
    
    protected void Update()
    {
        // Without a GameManager, the manager forces itself active on every frame.
        if (!GameManager.Singleton)
            Active = true;

        // Activation is a one-shot request that is cleared as soon as it is applied.
        if (ForceActivate)
        {
            ForceActivate = false;
            Active = true;
        }
            
        camera.aspect = (float)Screen.width / (float)Screen.height;

        transform.position = Vector3.zero;

        // Uses real time, so timeScale changes and pauses do not slow the transitions.
        RealTimePassed = Time.realtimeSinceStartup - LastRealTime;
        LastRealTime = Time.realtimeSinceStartup;
		// The texture must exist before the hit test and before OnPreRender assigns it.
		if (NeedOffScreenBuffer)
            AssureTargetTexture();

        CollisionTest();


        if (MainCameraAnimation && Camera.main)
        {
            // Moves toward 1 while active and toward 0 while inactive, clamped to the range 0 to
            // 1. With TransitionTime 1 and 0.1 s frames, it takes 10 frames to go from 0 to 1.
            TransitionValue = Mathf.Clamp(TransitionValue + ((RealTimePassed / TransitionTime) * (Active ? 1 : -1)), 0, 1);
            if (TransitionValue <= 0)
            {
                if (MainCameraAnimationState)
                    Camera.main.animation.Stop(MainCameraAnimationState.name);
            }
            else
            {
                if (Camera.main.animation)
                {
                    // The clip is added to the main camera once under a fixed name, and its state
                    // is cached; after that only normalizedTime is set from TransitionValue.
                    if (!MainCameraAnimationState)
                    {
                        string name = "-MainCameraTransition";
                        Camera.main.animation.AddClip(MainCameraAnimation, name);
                        Camera.main.animation.Play(name);
                        MainCameraAnimationState = Camera.main.animation[name];
                    }
                    MainCameraAnimationState.enabled = true;
                    MainCameraAnimationState.normalizedTime = TransitionValue;
                }
            }

        }
    }
    
    /// <summary>
    /// Draws nothing until AssureTargetTexture has created a texture, which happens only for
    /// managers that need an off-screen buffer.
    /// </summary>
    internal void DrawScreenTextureForOnGUI()
    {
        if (TargetTexture != null)
        {
            GUI.DrawTexture(new Rect(UIScaler.X(0), UIScaler.Y(0), UIScaler.X(1), UIScaler.Y(1)), TargetTexture);
        }
    }
    
    /// <summary>
    /// Prefix matches are tried first, and substring matches only when no prefix matches. With
    /// several matches, the first in list order is returned and a warning is logged.
    /// </summary>
    internal UIElement Element(string elementName)
    {
        if (Elements == null) return null;
        List<UIElement> elems = Elements.FindAll(delegate(UIElement e)
                                    {
										if ( !e )
											return false;
                                        return e.name == null ? false : e.name.StartsWith(elementName);
                                    }
                                    );
        if (elems == null || elems.Count == 0)
            elems = Elements.FindAll( e => e ? (e.name == null ? false : e.name.Contains(elementName)) : false);
        if (elems != null && elems.Count > 0)
		{
			if (elems.Count > 1)
				Debug.LogWarning("More than one UIElement matches the search criteria");
            return elems[0];
		}
        return null;
    }
    
    /// <summary>
    /// Returns false when no element matches elementName.
    /// </summary>
    public bool IsClicked(string elementName)
    {
        UIElement e = Element(elementName);
        if (e)
            return e.IsClicked();
        return false;
    }
}
