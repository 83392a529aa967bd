// The host's part: the ModelViewer scene, two spinning models under lights, the camera's post effects and the
// procedural colour assets (a ValueMixer of Values that writes into a texture and a cube map) that the viewer's sliders alter.
using System;
using LandaVel;
using UnityEngine;

static partial class Scenes
{
	/// A material of the viewer's own shader with the properties its sliders and the built-in swap read.
	static Material ModelMat(string name, float shininess)
	{
		Material m = new Material(Shader.Find("LandaVel/Single Pass")) { name = name };
		m.SetFloat("_Shininess", shininess);
		m.SetFloat("_SpecularMultiplier", 2);
		m.SetColor("_SpecColor", new Color(0.25f, 0.25f, 0.25f, 1));
		m.SetColor("_RimColor", new Color(0.2f, 0.1f, 0, 1));
		return m;
	}

	static GameObject Model(string name, Mesh mesh, params Material[] materials)
	{
		GameObject go = Make(name, null, typeof(MeshFilter), typeof(MeshRenderer));
		go.GetComponent<MeshFilter>().sharedMesh = mesh;
		go.renderer.sharedMaterials = materials;
		Spin(go);
		return go;
	}

	/// The looping "ModelAnimation" clip that spins a model or a dynamic light, playing from the start.
	static void Spin(GameObject go)
	{
		Clips(go, "ModelAnimation");
		go.animation["ModelAnimation"].wrapMode = WrapMode.Loop;
		go.animation.Play("ModelAnimation");
	}

	static GameObject ViewerLight(string name, float intensity)
	{
		GameObject go = Make(name, null, typeof(Light), typeof(LandaVelLight));
		go.light.intensity = intensity;
		go.GetComponent<LandaVelLight>().IsStatic = name.Contains("_Static_");
		return go;
	}

	static T Asset<T>(string name) where T : Value
	{
		T v = ScriptableObject.CreateInstance<T>();
		v.name = name;
		return v;
	}

	static ValueLayer Layer(string name, Value value, EValueBlendMath mode)
	{
		return new ValueLayer { InternalName = name, ReferencedValue = value, BlendMode = mode };
	}

	static Value.MapToTexture Map(Texture texture, Value.MapToTexture.ECubeMappingType mapping)
	{
		return new Value.MapToTexture { TargetTexture = texture, CubeMappingType = mapping };
	}

	static void ModelViewerScene()
	{
		Common();
		GameObject cam = Camera.main.gameObject;
		cam.transform.position = new Vector3(0, 1, -4);
		cam.transform.rotation = Quaternion.identity;
		cam.AddComponent<REPostProcessorEffect>().BloomCombineIntensityMultiply = 0.5f;
		cam.AddComponent<LandaVelEdgeDetectEffectNormals>();

		ModelViewer viewer = Make("ModelViewer", null, typeof(ModelViewer)).GetComponent<ModelViewer>();
		viewer.ModelInfoButton = new Texture2D(32, 32) { name = "ModelInfoButton" };
		viewer.LeftArrowButton = Blank("LeftArrowButton");
		viewer.RightArrowButton = Blank("RightArrowButton");
		viewer.Models.Add(Model("Sentry", Box("SentryBody", new Vector3(1, 2, 1)), ModelMat("SentryHull", 10), ModelMat("SentryTrim", 20)));
		GameObject quad = Model("Banner", Quad("BannerQuad"), ModelMat("BannerCloth", 5));
		quad.active = false;
		ModelViewerExtras(quad);
		viewer.Models.Add(quad);

		GameObject dynamicLight = ViewerLight("SpinningLight", 0.8f);
		Spin(dynamicLight);
		viewer.Lights.Add(dynamicLight);
		ViewerLight("_Static_Fill", 0.5f);

		// The procedural colour: a grey base, a ramp texture read through a radial mapping with a curved intensity, and
		// an orange tint that the "Glow" slider blends in; a final function raises dark results to a light grey.
		Value grey = Asset<Value>("Grey");
		grey.BaseColor = new Color(0.5f, 0.5f, 0.5f, 1);
		Value orange = Asset<Value>("Orange");
		orange.BaseColor = new Color(1, 0.5f, 0, 1);
		Texture2D rampImage = new Texture2D(4, 1, TextureFormat.RGB24, false) { name = "RampImage", wrapMode = TextureWrapMode.Clamp };
		rampImage.SetPixels(new[] { Color.black, new Color(0.25f, 0.25f, 0.25f), new Color(0.5f, 0.5f, 0.5f), Color.white });
		ValueTextureReference ramp = Asset<ValueTextureReference>("Ramp");
		ramp.TextureReference = rampImage;

		ValueMixer mixer = Asset<ValueMixer>("SurfaceMixer");
		mixer.Mixer.Layer.Add(Layer("Base", grey, EValueBlendMath.Mix));
		ValueLayer rim = Layer("_Rim_Ramp", ramp, EValueBlendMath.Add);
		rim.CoordinateMapper.SingleDimensionMapping = CoordinateMapper.ESingleDimensionMap.Radial;
		rim.Intensity.UseCurve = true;
		rim.Intensity.Multiplier = 0.5f;
		mixer.Mixer.Layer.Add(rim);
		mixer.Mixer.Layer.Add(Layer("_Glow_Tint", orange, EValueBlendMath.Modulate));
		mixer.SpecialtyColorFunctions.Add(new SpecialtyColorFunction { Function = EValueBlendMath.Max, ColorParameter = new Color(0.5f, 0.5f, 0.5f, 1), FunctionIntensity = 1 });
		mixer.MapToTextures.Add(Map(new Texture2D(8, 8, TextureFormat.RGB24, false) { name = "SurfaceRamp" }, Value.MapToTexture.ECubeMappingType.Default));
		mixer.MapToTextures.Add(Map(new Cubemap(4, TextureFormat.RGB24, false) { name = "SurfaceCube" }, Value.MapToTexture.ECubeMappingType.Wrap));
		viewer.ValueMixersToAlter.Add(mixer);
		viewer.ValueMixerPropertiesToAlter.Add(new ModelViewer.ValueMixerPropertyToAlter { Property = "_Glow_", Name = "Glow", Blend = 0.5f, SortValue = 1 });
		viewer.ValueMixerPropertiesToAlter.Add(new ModelViewer.ValueMixerPropertyToAlter { Property = "_Rim_", Name = "Rim", Blend = 1 });

		viewer.FloatShaderPropertiesToAlter.Add(new ModelViewer.FloatShaderPropertyToAlter { Property = "_Shininess", Name = "Shinyness", AvailableInDefault = true, AddAsFunctionOfMultiplier = new Vector2(0, 2) });
		viewer.FloatShaderPropertiesToAlter.Add(new ModelViewer.FloatShaderPropertyToAlter { Property = "_RimColor", Name = "Rim Colour", IsColorValue = true });
	}
}
