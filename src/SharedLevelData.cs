using System;
using System.Collections.Generic;
using LandaVel;
using UnityEngine;

/// <summary>
/// Contains various information accessible from anywhere in the shared level.
/// </summary>
[AddComponentMenu("Sentinels/Shared Level Data")]
public class SharedLevelData : AdvancedMonoBehavior
{
    /// <summary>
    /// Visualizations for the editor (the artifacts that appear in the editor.)
    /// </summary>
    public EditorVisualizations EditorVisualization;

    /// <summary>
    /// A popup text.
    /// </summary>
    public PopupTextHolder PopupText = new PopupTextHolder();

    /// <summary>
    /// A HealthBar health stuff.
    /// </summary>
    public HUDElementsHolder HUDElements = new HUDElementsHolder();

    /// <summary>
    /// Misc textures.
    /// </summary>
    public TexturesHolder MiscTextures = new TexturesHolder();

    /// <summary>
    /// Misc Cropable Textures and Icons.
    /// </summary>
    public MiscImagesHolder MiscImages = new MiscImagesHolder();

    /// <summary>
    /// Misc audio clips.
    /// </summary>
    public MiscAudioHolder MiscAudio = new MiscAudioHolder();

    /// <summary>
    /// Misc Materials (xml name doesn't work.)
    /// </summary>
    public MiscMaterialsHolder MiscMaterials = new MiscMaterialsHolder();
    
    /// <summary>
    /// Holder for the blast / explosion effects of temporary buffs applied to structures and units.
    /// </summary>
    public TemporaryBuffEffects TemporaryBuffs = new TemporaryBuffEffects();

    /// <summary>
    /// Holder for the standard creep animations.
    /// </summary>
    public CreepStuffHolder CreepStuff = new CreepStuffHolder();

    /// <summary>
    /// Tools for building structures.
    /// </summary>
    public List<ObjectInfo> BuildTools = new List<ObjectInfo>();

    /// <summary>
    /// Singleton instance of this component for ease of access.
    /// </summary>
    internal static Singleton<SharedLevelData> _Singleton = new Singleton<SharedLevelData>();
	/// <summary>
	/// The cast goes through Singleton&lt;SharedLevelData&gt;'s conversion, so access is meant to
	/// go through this property.
	/// </summary>
	internal static SharedLevelData Singleton { get { return (SharedLevelData)_Singleton; } }

    /// <summary>
    /// Gathers the list of build tools.
    /// </summary>
    /// <param name="bt">List the build tools are added to.</param>
    void GatherBuildTools(List<ObjectInfo> bt) { bt.AddRange(BuildTools); }

    /// <summary>
    /// Prefabs for floating text; they are assigned in the inspector and are null until set.
    /// </summary>
    [Serializable]
    public class PopupTextHolder
    {
        /// <summary>
        /// The prefab to display when you get magic energy from killing a creep.
        /// </summary>
        public GameObject PopupTextMagicGains;

        /// <summary>
        /// The prefab to display when a stationary structure flashesd.
        /// </summary>
        public GameObject PopupTextStationaryFlash;

        /// <summary>
        /// The prefab to display when a standard DPS is done.
        /// </summary>
        public GameObject PopupTextStandardDamge;

        /// <summary>
        /// The prefab to display when if an impact based damage hits.
        /// </summary>
        public GameObject PopupTextImpactDamge;

        /// <summary>
        /// The prefab to display for a standard report entry.
        /// </summary>
        public GameObject PopupTextStandardReportEntry;
    }

    /// <summary>
    /// Heads-up prefabs shared by all creeps.
    /// </summary>
    [Serializable]
    public class HUDElementsHolder
    {
        /// <summary>
        /// The default health bar for creeps.
        /// </summary>
        public GameObject BasicCreepHealthIndicator;
    }

    /// <summary>
    /// Misc textures.
    /// </summary>
    [Serializable]
    public class TexturesHolder
    {
        /// <summary>
        /// Texture to display for ground particle path.
        /// </summary>
        public Texture2D GroundUnitParticlePathTexture;

        /// <summary>
        /// Texture to display for Air particle path.
        /// </summary>
        public Texture2D AirUnitParticlePathTexture;

        /// <summary>
        /// Textures to use for the different unit size classes.
        /// </summary>
        public Texture2D[] UnitSizeIcons;
    }

    /// <summary>
    /// Hold's a possible visualization to be used in the editor mode of the mod.
    /// </summary>
    [Serializable]
    public class EditorVisualizations
    {
        /// <summary>
        /// Formation Node visualization in the editor.
        /// </summary>
        public GameObject UnitFormationNode;
    }

    /// <summary>
    /// Images shared by level UI. GoIcon is the one the tutorial highlights on early waves.
    /// </summary>
    [Serializable]
    public class MiscImagesHolder
    {
        /// <summary>
        /// Temporal Management icons.
        /// </summary>
        public Texture2D[] TimeManagement;

        /// <summary>
        /// Go Icons.
        /// </summary>
        public Texture2D GoIcon;

        /// <summary>
        /// Preview Icons.
        /// </summary>
        public Texture2D PreviewIcon;
    }

    /// <summary>
    /// Sound clips shared across the level.
    /// </summary>
    [Serializable]
    public class MiscAudioHolder
    {
        /// <summary>
        /// Audio to play when you upgrade a structure
        /// </summary>
        public AudioClip UpgradeStructure;

        /// <summary>
        /// When you win, play this sound.
        /// </summary>
        public AudioClip WinAudioClip;

        /// <summary>
        /// When you lose, play this sound.
        /// </summary>
        public AudioClip LoseAudioClip;
    }

    /// <summary>
    /// Materials kept here are assigned in the inspector and shared by every user.
    /// </summary>
    [Serializable]
    public class MiscMaterialsHolder
    {
        /// <summary>
        /// The material for the creep previews
        /// </summary>
        public Material PreviewCreepMaterial;
    }

    /// <summary>
    /// Effect prefabs for the temporary buffs on structures and units; any field left unassigned
    /// stays null.
    /// </summary>
    [Serializable]
    public class TemporaryBuffEffects
    {
        /// <summary>
        /// For a Structure Morale Boost.
        /// </summary>
        public GameObject StructureMoraleBoost;

        /// <summary>
        /// For a Structur Haste.
        /// </summary>
        public GameObject StructureHaste;

        /// <summary>
        /// For a structure that targets air / ground.
        /// </summary>
        public GameObject StructureTargetAll;

        /// <summary>
        /// For Priority Targetting.
        /// </summary>
        public GameObject PriorityTarget;
    }

    /// <summary>
    /// Creep assets shared by all creeps unless a creep supplies its own.
    /// </summary>
    [Serializable]
    public class CreepStuffHolder
    {
        /// <summary>
        /// Animation clips used by standard creeps.
        /// </summary>
        public AnimationClip[] StandardAnimations;

        /// <summary>
        /// By default this shard to use.
        /// </summary>
        public GameObject DefaultShatterDetonatePrefab;
    }
}
