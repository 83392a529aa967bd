/*
 * Shows one model at a time from a list and draws an immediate-mode GUI panel for tuning how it is
 * rendered. Start records original light intensities, shaders, specular colours and shader
 * property values, and links mixer layers to slider entries. GUIDelegate, added to the game
 * manager's OnGUI delegate list, then drives setters that rescale lights, animation speeds, layer
 * blends and material properties from those stored originals. ToggleMaterials swaps model
 * materials to a built-in shader and back using the dictionaries filled in Start, and Update
 * applies the chosen field of view every frame.
 */
using UnityEngine;
using System.Collections.Generic;
using LandaVel;

[AddComponentMenu("Scripts/ModelViewer")]
public class ModelViewer : MonoBehaviour
{
    public List<GameObject> Models = new List<GameObject>();
    public List<ValueMixer> ValueMixersToAlter = new List<ValueMixer>();
    /// <summary>
    /// Filled in Start for every material of every model; ToggleMaterials reads these back when
    /// restoring, so a material first reached after Start would have no entry.
    /// </summary>
    public Dictionary<Material, Shader> OriginalShadersForMaterials = new Dictionary<Material, Shader>();
    public Dictionary<Material, Color> OriginalSpecColorForMaterials = new Dictionary<Material, Color>();
    /// <summary>
    /// One slider that drives the BlendMultiplier of every mixer layer whose InternalName contains
    /// Property.
    /// </summary>
    [System.Serializable]
    public class ValueMixerPropertyToAlter
    {
        /// <summary>
        /// Start sorts entries by this value in descending order, so higher values are listed first
        /// in the panel.
        /// </summary>
        public float SortValue;
        public string Property = "_Value_";
        public string Name = "Name";
        public float Blend = 1;
        public List<ValueLayer> Layers = new List<ValueLayer>();

        /// <summary>
        /// Runs once at the end of Start and again whenever the slider moves.
        /// </summary>
        internal void Update()
        {
            foreach (var layer in Layers)
            {
                layer.BlendMultiplier = Blend;
            }
        }
    }

    /// <summary>
    /// One slider that scales a float or colour shader property on every model material that has
    /// it, always starting from the value captured in Start.
    /// </summary>
    [System.Serializable]
    public class FloatShaderPropertyToAlter
    {
        public bool AvailableInDefault;
        public bool IsColorValue;
        public string Property = "_Shininess";
        public string Name = "Shinyness";
        /// <summary>
        /// Not serialized; ResetFloatShaderProperties sets it back to 1.
        /// </summary>
        internal float Multiplier = 1;
        public float MaximumMultiplier = 3;
        public float MinimumMultiplier = 0.1f;
        /// <summary>
        /// The x and y ends of an extra offset that is interpolated by Multiplier /
        /// (MaximumMultiplier - MinimumMultiplier).
        /// </summary>
        public Vector2 AddAsFunctionOfMultiplier = Vector2.zero;
        public Dictionary<Material, float> MaterialsAndOriginalValues = new Dictionary<Material, float>();
        public Dictionary<Material, Color> MaterialsAndOriginalColors = new Dictionary<Material, Color>();
        /// <summary>
        /// Result is original * Multiplier + Lerp(x, y, t). Example: original 10, Multiplier 1, Min
        /// 0.1, Max 3, offset (0, 2): t = 1 / 2.9 ≈ 0.345, offset ≈ 0.69, value ≈ 10.69. Mathf.Lerp
        /// clamps t to 0..1.
        /// </summary>
        internal void Update()
        {
            // Start fills only the dictionary that matches IsColorValue, so the other one stays
            // empty.
            if (IsColorValue)
            {
                foreach (var material in MaterialsAndOriginalColors.Keys)
                {
                    // The offset scales Color.white, so it is added to all four channels, alpha
                    // included.
                    material.SetColor(Property,
                        MaterialsAndOriginalColors[material] * Multiplier + Color.white * Mathf.Lerp(AddAsFunctionOfMultiplier.x, AddAsFunctionOfMultiplier.y, Multiplier / (MaximumMultiplier - MinimumMultiplier)));
                }
            }
            else
            {
                foreach (var material in MaterialsAndOriginalValues.Keys)
                {
                    material.SetFloat(Property, MaterialsAndOriginalValues[material] * Multiplier + Mathf.Lerp(AddAsFunctionOfMultiplier.x, AddAsFunctionOfMultiplier.y, Multiplier / (MaximumMultiplier - MinimumMultiplier)));
                }
            }
        }
    }

    public List<ValueMixerPropertyToAlter> ValueMixerPropertiesToAlter = new List<ValueMixerPropertyToAlter>();

    public List<FloatShaderPropertyToAlter> FloatShaderPropertiesToAlter = new List<FloatShaderPropertyToAlter>();

    /// <summary>
    /// Only used for spin animation speed; intensities are taken from every Light found in the
    /// scene.
    /// </summary>
    public List<GameObject> Lights = new List<GameObject>();
    /// <summary>
    /// Captured once in Start so that each multiplier change scales from the original rather than
    /// compounding.
    /// </summary>
    Dictionary<Light, float> OriginalLightIntensities = new Dictionary<Light, float>();

    Dictionary<Material, float> OriginalRampValues;

    /// <summary>
    /// Serialized, so its inspector value picks the first model; code should set CurrentModelIndex
    /// so that the models are switched.
    /// </summary>
    [SerializeField]
    public int _CurrentModelIndex = 0;
    public int CurrentModelIndex
    {
        get
        {
            return _CurrentModelIndex;
        }
        set
        {
            ChangeModel(value);
        }
    }
    /// <summary>
    /// Throws if Models is empty or the index is out of range.
    /// </summary>
    public GameObject CurrentModel
    {
        get
        {
            return Models[CurrentModelIndex];
        }
    }
    /// <summary>
    /// Hides the current model before storing the new index, then wraps: any negative index goes to
    /// the last model and any index at or past Count goes to 0. With 3 models, 3 becomes 0 and -1
    /// becomes 2.
    /// </summary>
    void ChangeModel(int newIndex)
    {
        CurrentModel.SetActiveRecursively(false);
        _CurrentModelIndex = newIndex;

        if (_CurrentModelIndex < 0)
        {
            _CurrentModelIndex = Models.Count - 1;
        }

        if (_CurrentModelIndex >= Models.Count)
        {
            _CurrentModelIndex = 0;
        }
        CurrentModel.SetActiveRecursively(true);
    }

    float _ModelSpinSpeed;
    /// <summary>
    /// Only on a real change, sets the "ModelAnimation" state speed to a quarter of the value, so
    /// the 0..1 slider gives 0..0.25. Models without that animation are skipped.
    /// </summary>
    float ModelSpinSpeed
    {
        get
        {
            return _ModelSpinSpeed;
        }
        set
        {
            if (value != _ModelSpinSpeed)
            {
                _ModelSpinSpeed = value;
                foreach (var model in Models)
                {
                    if (model.animation && model.animation["ModelAnimation"])
                    {
                        model.animation["ModelAnimation"].normalizedSpeed = _ModelSpinSpeed * 0.25f;
                    }

                }
            }
        }
    }

    float _LightSpinSpeed;
    /// <summary>
    /// Same scheme as ModelSpinSpeed, applied to the Lights objects.
    /// </summary>
    float LightSpinSpeed
    {
        get
        {
            return _LightSpinSpeed;
        }
        set
        {
            if (value != _LightSpinSpeed)
            {
                _LightSpinSpeed = value;
                foreach (var model in Lights)
                {
                    if (model.animation && model.animation["ModelAnimation"])
                    {
                        model.animation["ModelAnimation"].normalizedSpeed = _LightSpinSpeed * 0.25f;
                    }
                }
            }
        }
    }
    float _DynamicLightIntensityMultiplier = 1;
    float _StaticLightIntensityMultiplier = 1;

    /// <summary>
    /// Lights whose object name contains "_Static_" use the static multiplier and all others use
    /// the dynamic one. Example: original 2 and static multiplier 1.5 give 3. Because it reads the
    /// stored originals, repeated calls give the same result.
    /// </summary>
    void UpdateLightIntensities()
    {
        foreach (var originalLight in OriginalLightIntensities.Keys)
        {
            var multiplier = 1f;

            if (originalLight.gameObject.name.Contains("_Static_"))
            {
                multiplier *= _StaticLightIntensityMultiplier;
            }
            else
            {
                multiplier *= _DynamicLightIntensityMultiplier;
            }
            
            originalLight.intensity = OriginalLightIntensities[originalLight] * multiplier;
        }
    }
    /// <summary>
    /// Applies only when the value changes, so setting 1 in Start while the field is already 1 does
    /// nothing.
    /// </summary>
    float DynamicLightIntensityMultiplier
    {
        get
        {
            return _DynamicLightIntensityMultiplier;
        }
        set
        {
            if (_DynamicLightIntensityMultiplier != value)
            {
                _DynamicLightIntensityMultiplier = value;
                UpdateLightIntensities();
            }
        }
    }
    float StaticLightIntensityMultiplier
    {
        get
        {
            return _StaticLightIntensityMultiplier;
        }
        set
        {
            if (_StaticLightIntensityMultiplier != value)
            {
                _StaticLightIntensityMultiplier = value;
                UpdateLightIntensities();
            }
        }
    }

    /// <summary>
    /// Looks up the post processor on the main camera on each access; without that component,
    /// GetComponent returns null and the access throws.
    /// </summary>
    float BloomIntensity
    {
        get
        {
            return Camera.main.GetComponent<REPostProcessorEffect>().BloomCombineIntensityMultiply;
        }
        set
        {
            Camera.main.GetComponent<REPostProcessorEffect>().BloomCombineIntensityMultiply = value;
        }
    }

    /// <summary>
    /// Reading the camera's current FOV first keeps the first Update from changing the view.
    /// </summary>
    void Start()
    {
        ModelSpinSpeed = 0.2f;
        LightSpinSpeed = 0.2f;
        CameraFOVTarget = Camera.main.fov;

        DynamicLightIntensityMultiplier = 1;
        StaticLightIntensityMultiplier = 1;
        BaseGameManager.Singleton.DelegatesOnGUI.Add(GUIDelegate);

        // Descending comparator: SortValue 5 against 2 returns -1, so the 5 entry comes first.
        ValueMixerPropertiesToAlter.Sort((a, b) => { return a.SortValue > b.SortValue ? -1 : a.SortValue < b.SortValue ? 1 : 0; });

        // Picks up every active Light in the scene, not only those in Lights.
        foreach (Light light in FindObjectsOfType(typeof(Light)))
        {
            OriginalLightIntensities.Add(light, light.intensity);
        }

        foreach (var mixerProperty in ValueMixerPropertiesToAlter)
        {
            foreach (var mixer in ValueMixersToAlter)
            {
                foreach (var layer in mixer.Layers)
                {
                    // Substring match: a layer matching several entries is added to each, and the
                    // later entry's Update then sets its blend.
                    if (layer.InternalName.Contains(mixerProperty.Property))
                    {
                        mixerProperty.Layers.Add(layer);
                    }
                }
            }
        }

        foreach (var mixerProperty in ValueMixerPropertiesToAlter)
        {
            mixerProperty.Update();
        }

        foreach (var shaderProperty in FloatShaderPropertiesToAlter)
        {
            foreach (var model in Models)
            {
                // The callback runs for each material the helper gives for the model.
                // Dictionary.Add throws if the same material is reached twice for one property.
                Global.OnBranchMaterials(model, (material) =>
                {
                    if (material.HasProperty(shaderProperty.Property))
                    {
                        if (shaderProperty.IsColorValue)
                        {
                            shaderProperty.MaterialsAndOriginalColors.Add(material, material.GetColor(shaderProperty.Property));
                        }
                        else
                        {
                            shaderProperty.MaterialsAndOriginalValues.Add(material, material.GetFloat(shaderProperty.Property));
                        }
                    }
                });
            }
        }

        foreach (var model in Models)
        {
            Global.OnBranchMaterials(model, (material) =>
            {
                // The indexer overwrites rather than throws, so materials shared between models
                // are stored once.
                OriginalShadersForMaterials[material] = material.shader;
                OriginalSpecColorForMaterials[material] = material.GetColor("_SpecColor");
            });
        }

        // Multiplier 1 still adds Lerp(x, y, 1 / (Max - Min)), so a value equals its original only
        // when that offset is 0.
        ResetFloatShaderProperties();
    }

    void Update()
    {
        // Runs every frame, so the slider value from the GUI takes effect on the next frame.
        Camera.main.fov = CameraFOVTarget;
        Global.Update();
    }

    public Texture2D ModelInfoButton;

    public Texture2D LeftArrowButton;

    public Texture2D RightArrowButton;
    /// <summary>
    /// False means models use the shaders recorded in Start.
    /// </summary>
    bool UsingDefaultMaterials = false;

    public Texture2D LightingRimRamp;
    public Texture2D DirectionalLightRamp;

    bool UIEnabled = true;

    /// <summary>
    /// Set from the panel's rect on Repaint and drawn as its background on the next GUI pass; empty
    /// until the first repaint.
    /// </summary>
    Rect WindowPosition = new Rect();

    void ResetFloatShaderProperties()
    {
        foreach (var shaderProperty in FloatShaderPropertiesToAlter)
        {
            shaderProperty.Multiplier = 1;
            shaderProperty.Update();
        }
    }

    /// <summary>
    /// The closure captures the text so the tooltip can draw it later.
    /// </summary>
    Global.DOnGUIForToolTip NewDescriptionDelegate(string text)
    {
        return () => { GUILayout.Label(text); };
    }
    /// <summary>
    /// The tooltip key joins text and description, so each label/description pair gets its own
    /// entry.
    /// </summary>
    GUIContent Content(string text, string description)
    {
        return new GUIContent(text, Global.AddTooltip(gameObject, text + description, NewDescriptionDelegate(description)));
    }

    void Label(string text, string description)
    {
        if (description != null)
        {
            GUILayout.Label(Content(text, description));
        }
        else
        {
            GUILayout.Label(text);
        }
    }
    float CameraFOVTarget = 0;
    /// <summary>
    /// Opens a vertical group that every exit path must close, including the early return when the
    /// UI is hidden.
    /// </summary>
    void GUIDelegate()
    {
        const int width = 100;

        GUILayout.BeginVertical(GUILayout.Width(280));
        if (UIEnabled)
        {
            // Uses the rect from the previous repaint, so the box lags one layout change behind.
            GUI.Box(WindowPosition, string.Empty);
        }

        if (GUILayout.Button("Toggle UI"))
        {
            UIEnabled = !UIEnabled;
        }
        if (!UIEnabled)
        {
            // Closes the group before returning, keeping Begin/End calls balanced.
            GUILayout.EndVertical();
            return;
        }

        // The label names the state a click will switch to.
        if (GUILayout.Button(UsingDefaultMaterials ? "Convert to LandaVel Single Pass" : "Convert to Built-in"))
        {
            ToggleMaterials();
        }

        GUILayout.BeginHorizontal();
        Label("Model Spin Speed", null);
        // Sliders return a value on every GUI event; the setters ignore unchanged values, so only
        // real moves do any work.
        ModelSpinSpeed = GUILayout.HorizontalSlider(ModelSpinSpeed, 0, 1, GUILayout.Width(width));
        GUILayout.EndHorizontal();

        GUILayout.BeginHorizontal();
        Label("Light Spin Speed", "How fast we're spinning the dynamic lights around the object.  This is useful to see how stuff reacts to dynamic lighting.");
        LightSpinSpeed = GUILayout.HorizontalSlider(LightSpinSpeed, 0, 1, GUILayout.Width(width));
        GUILayout.EndHorizontal();

        GUILayout.BeginHorizontal();
        Label("Camera FOV", null);
        CameraFOVTarget = GUILayout.HorizontalSlider(CameraFOVTarget, 5, 90, GUILayout.Width(width));
        GUILayout.EndHorizontal();

        GUILayout.BeginHorizontal();
        Label("Bloom Intensity", "How intense the bloom effect is.  This requires that the post processor be enabled.");
        BloomIntensity = GUILayout.HorizontalSlider(BloomIntensity, 0, 1, GUILayout.Width(width));
        GUILayout.EndHorizontal();

        GUILayout.BeginHorizontal();
        Label("Dynamic Light Intensity", "This effects how bright the dynamic lights in the scene are.");
        DynamicLightIntensityMultiplier = GUILayout.HorizontalSlider(DynamicLightIntensityMultiplier, 0, 2, GUILayout.Width(width));
        GUILayout.EndHorizontal();

        GUILayout.BeginHorizontal();
        Label("Static Light Intensity", "This effects how bright the static lights in the scene are.");
        StaticLightIntensityMultiplier = GUILayout.HorizontalSlider(StaticLightIntensityMultiplier, 0, 2, GUILayout.Width(width));
        GUILayout.EndHorizontal();

        GUILayout.BeginHorizontal();
        if (GUILayout.Button(Content(Camera.main.GetComponent<REPostProcessorEffect>().enabled ? "Disable Post Processor" : "Enable Post Processor", 
            "Enables/Disables the post processor, which is doing blooming, and possibly color correction and exposure adjustment.")))
        {
            Camera.main.GetComponent<REPostProcessorEffect>().enabled = !Camera.main.GetComponent<REPostProcessorEffect>().enabled;
        }
        GUILayout.EndHorizontal();

        GUILayout.BeginHorizontal();
        // The component is fetched by name and cast with 'as', which gives null if it is not a
        // MonoBehaviour.
        if (GUILayout.Button(Content((Camera.main.GetComponent("LandaVelEdgeDetectEffectNormals") as MonoBehaviour).enabled ? "Disable Toon Edges" : "Enable Toon Edges",
            "Turns on/off the black edges on objects.")))
        {
            (Camera.main.GetComponent("LandaVelEdgeDetectEffectNormals") as MonoBehaviour).enabled = !(Camera.main.GetComponent("LandaVelEdgeDetectEffectNormals") as MonoBehaviour).enabled;
        }
        GUILayout.EndHorizontal();

        // Mixer sliders are hidden while the built-in shader is in use.
        if (!UsingDefaultMaterials)
        {
            foreach (var mixerProperty in ValueMixerPropertiesToAlter)
            {
                GUILayout.BeginHorizontal();
                GUILayout.Label(mixerProperty.Name);
                var newBlend = GUILayout.HorizontalSlider(mixerProperty.Blend, 0, 1, GUILayout.Width(width));
                if (newBlend != mixerProperty.Blend)
                {
                    mixerProperty.Blend = newBlend;
                    mixerProperty.Update();
                }
                GUILayout.EndHorizontal();
            }
        }
        if (GUILayout.Button("Reset"))
        {
            ResetFloatShaderProperties();
        }

        foreach (var shaderProperty in FloatShaderPropertiesToAlter)
        {
            // Shown when it also applies to the built-in shader or when the recorded shaders are
            // active.
            if (shaderProperty.AvailableInDefault || !UsingDefaultMaterials)
            {
                GUILayout.BeginHorizontal();
                GUILayout.Label(shaderProperty.Name);
                var newValue = GUILayout.HorizontalSlider(shaderProperty.Multiplier, shaderProperty.MinimumMultiplier, shaderProperty.MaximumMultiplier, GUILayout.Width(width));
                if (newValue != shaderProperty.Multiplier)
                {
                    shaderProperty.Multiplier = newValue;
                    shaderProperty.Update();
                }
                GUILayout.EndHorizontal();
            }
        }

        if (LightingRimRamp && DirectionalLightRamp)
        {
            GUILayout.BeginHorizontal();
            GUILayout.Label(LightingRimRamp);
            GUILayout.Label(DirectionalLightRamp);
            GUILayout.EndHorizontal();
        }

        GUILayout.EndVertical();

        // Layout rects are only valid during Repaint, so the rect is taken only then.
        if (Event.current.type == EventType.Repaint)
        {
            WindowPosition = GUILayoutUtility.GetLastRect();
        }

        // A full-screen area with flexible space above and to the left pushes the info label and
        // button into the bottom-right corner.
        GUILayout.BeginArea(new Rect(0, 0, Screen.width, Screen.height));
        GUILayout.BeginVertical();
        GUILayout.FlexibleSpace(); 
        GUILayout.BeginHorizontal(); 
        GUILayout.FlexibleSpace();
        // The tooltip body runs each time it is drawn, summing over every MeshFilter on the
        // current model. A mesh with 36 triangle indices counts as 12 faces.
        GUILayout.Label(new GUIContent(ModelInfoButton, Global.AddTooltip(gameObject, "ModelInfo", () =>
        {
            Global.OnBranch<ObjectInfo>(CurrentModel, (o) =>
            {
                o.OnGUIDoTooltip();
            });

            int faces = 0;
            int verts = 0;
            Global.OnBranch<MeshFilter>(CurrentModel, (m) =>
            {
                if (m)
                {
                    faces += m.mesh.triangles.Length / 3;
                    verts += m.mesh.vertices.Length;
                }
            });
            GUILayout.Label("Faces: " + Global.FormatForScore(faces));
            GUILayout.Label("Vertices: " + Global.FormatForScore(verts));
        })));
        // ChangeModel wraps an index past the end back to 0.
        if (GUILayout.Button(LeftArrowButton)) { CurrentModelIndex++; }
        GUILayout.EndHorizontal();
        GUILayout.EndVertical();
        GUILayout.EndArea();
    }

    /// <summary>
    /// Flips the flag first, then converts every model's materials to match the new state.
    /// </summary>
    void ToggleMaterials()
    {
        UsingDefaultMaterials = !UsingDefaultMaterials;
        foreach (var model in Models)
        {
            if (UsingDefaultMaterials)
            {
                Global.OnBranchMaterials(model, (material) =>
                {
                    // The specular colour is folded with _SpecularMultiplier while the recorded
                    // shader is still assigned. Restoring later reapplies the recorded colour,
                    // which undoes this.
                    material.SetColor("_SpecColor", material.GetColor("_SpecColor") * material.GetFloat("_SpecularMultiplier"));
                    material.shader = Shader.Find("Bumped Specular");
                });
            }
            else
            {
                Global.OnBranchMaterials(model, (material) =>
                {
                    // The lookups throw for any material not recorded in Start.
                    material.shader = OriginalShadersForMaterials[material];
                    material.SetColor("_SpecColor", OriginalSpecColorForMaterials[material]);
                });
            }
        }
    }
}
