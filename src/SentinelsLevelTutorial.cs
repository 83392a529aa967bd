using System;
using System.Collections.Generic;
using LandaVel;
using UnityEngine;

/// <summary>
/// Tutorial popups for the level.
/// </summary>
[AddComponentMenu("Sentinels/LevelTutorial")]
public class SentinelsLevelTutorial : AdvancedMonoBehavior
{
    /// <summary>
    /// When do we switch to a continuous creep mode (so you don't have to manually spawn the creeps?)
    /// </summary>
    public int WaveToSwitchToContinuousMode;

    /// <summary>
    /// Disable building?
    /// </summary>
    private bool DisableBuilding;

    /// <summary>
    /// Availability of diff commanders.
    /// </summary>
	[SerializeField]
    public List<Commander.AvailabilityWaveOffset> CommanderAvailability = new List<Commander.AvailabilityWaveOffset>();

    /// <summary>
    /// List of the popups that have been launched by name.
    /// </summary>
    private List<string> PopupsLaunched = new List<string>();

    /// <summary>
    /// Get the level data for this component.
    /// </summary>
    internal SentinelsLevel Level { get { return Get<SentinelsLevel>(gameObject); } }

    /// <summary>
    /// Called when loading the component for the first time.
    /// </summary>
    void Awake()
    {
        // The handler subscribed here is removed again in OnDisable.
        ObjectInfo.DisableToolButton.Add(new ObjectInfo.DDisableButton(DisableToolButton));
    }

    /// <summary>
    /// Setup the commanders initial availability.
    /// </summary>
    internal void SetupCommanders()
    {
        // Commanders are paired with availability entries by index; extra entries on either side
        // are ignored.
        for (int iCommander = 0; iCommander < Math.Min(SentinelsLevel.Running.Commanders.Count, CommanderAvailability.Count); iCommander++)
            SentinelsLevel.Running.Commanders[iCommander].Availability = CommanderAvailability[iCommander];
    }

    /// <summary>
    /// Cleanup when removing the level.
    /// </summary>
    void OnDisable()
    {
        // Removal goes through a new delegate on the same method and instance, and delegates of
        // equal target and method compare equal, so the handler added in Awake is removed.
        ObjectInfo.DisableToolButton.Remove(new ObjectInfo.DDisableButton(DisableToolButton));
    }

    /// <summary>
    /// Should we disable adding the tool to the build tool list?
    /// </summary>
    /// <param name="thisObjectInfo">ObjectInfo for this object.</param>
    /// <param name="buttonTexture">croppable texture to diaply as this button.</param>
    /// <param name="tooltipDelegate">OnGUI delegate to generate the tooltip.</param>
    /// <returns>true if the button is disabled.</returns>
    bool DisableToolButton(ObjectInfo thisObjectInfo, ref Texture2D buttonTexture, ref Global.DOnGUIForToolTip tooltipDelegate)
    {
        // Returning false means the tutorial never disables a build tool button.
        return false;
    }

    /// <summary>
    /// Delay the disabling of the ToolBar for one frame, so it does not disable the turret selected automatically after the tutorial says, use the build tool.
    /// </summary>
    void LateUpdate()
    {
        if (DisableBuilding)
        {
            // The flag is acted on in LateUpdate, one frame after a popup sets it, so the turret
            // picked after the "use the build tool" popup stays selected.
            StructurePlacementHandler.IsBuildingDisabled = true;
            DisableBuilding = false;
        }
    }

    /// <summary>
    /// Called once per frame.
    /// </summary>
    void Update()
    {
        // Check what is available this wave and if not already popup'ed, popup something!
        if (Level.Commanders[0].Availability.StructuresWaveOffset + Level.Commanders[0].Availability.BaseWave == Level.Wave)
            LaunchPopup("ManualStructure");

        // Commanders[0] and Commanders[1] are read every frame, so the level must have at least
        // two commanders.
        if (Level.Commanders[0].Availability.CommanderTurretWaveOffset + Level.Commanders[0].Availability.BaseWave == Level.Wave)
            LaunchPopup("PersonalTurretAvailable");

        if (Level.Commanders[0].Availability.MicroStructuresWaveOffset + Level.Commanders[0].Availability.BaseWave == Level.Wave)
            LaunchPopup("MicroStructureAvailable");

        if (Level.Commanders[0].Availability.EnergySpecialWaveOffset + Level.Commanders[0].Availability.BaseWave == Level.Wave)
            LaunchPopup("EnergySpecialAvailable");

        // The full-team popup is keyed to the second commander's base wave, with no offset.
        if (Level.Commanders[1].Availability.BaseWave == Level.Wave)
            LaunchPopup("FullTeamAvailable");

        // LaunchPopup shows each name at most once, so these checks can run every frame without
        // showing repeats.
        if (Structure.BuiltStructures.Count == 0)
            LaunchPopup("PlaceTurret");
        else
        {
            LaunchPopup("TurretPlaced");
            
            // The Go icon stays highlighted only up to wave 1, once a turret has been built.
            if (Level.Wave <= 1)
                Global.GUIHighlightIfRecorded(SharedLevelData.Singleton.MiscImages.GoIcon);
        }

        // Continuous mode is set from WaveToSwitchToContinuousMode onward and is never cleared
        // here.
        if (Level.Wave >= WaveToSwitchToContinuousMode)
            SentinelsLevel.IsContinuousMode = true;

        // Check if we have any tools that have not been used yet, and highlight them if so.
        bool foundMicroStructure = false;
        foreach (Structure toolStructure in StructurePlacementHandler.Singleton.BuildableStructures)
        {
            bool foundFilledSlot = false;
            foreach (Structure builtStructure in Structure.BuiltStructures)
            {
                // Any built structure whose name contains "Meteor" counts as a micro structure.
                // The inner loop stops at the first name match, so a meteor later in the list may
                // not be seen this frame.
                if (builtStructure.name.Contains("Meteor"))
                    foundMicroStructure = true;

                // Built structures are matched to tools by name prefix, which lets instance names
                // that extend the tool name match it.
                if (builtStructure.name.StartsWith(toolStructure.name))
                {
                    foundFilledSlot = true;
                    break;
                }
            }

            if (!foundFilledSlot)
                Global.GUIHighlightIfRecorded(Get<ObjectInfo>(toolStructure));
        }

        // If there is a micro structure, remove the micro structure popup.
        if (foundMicroStructure)
            LaunchPopup("ManualStructurePlaced");
    }

    /// <summary>
    /// Given the name of a StructurePlacementHandler.Singleton.BuildableStructures objects, highlight the build tool 
    /// associated with this turret.
    /// </summary>
    /// <param name="name">Name of the build tool you wish to highlight.</param>
    void HighlightBuildTool(string name)
    {
        foreach (Structure toolStructure in StructurePlacementHandler.Singleton.BuildableStructures)
        {
            // Only the first tool whose name contains the text, and that has an ObjectInfo, is
            // highlighted.
            if (toolStructure.name.Contains(name) && Get<ObjectInfo>(toolStructure) != null)
            {
                Global.GUIHighlightIfRecorded(Get<ObjectInfo>(toolStructure));
                return;
            }
        }
    }

    /// <summary>
    /// Given the name of a popup message, launch the popup message.
    /// </summary>
    /// <param name="name">Name of the popup message to launch.</param>
    void LaunchPopup(string name)
    {
        if (!PopupsLaunched.Contains(name))
        {
            // Building is disabled even when the popup is deferred below.
            DisableBuilding = true;

            // Do not launch the popup if it is strickly unnecessary.
            if (UIPopupWindow.IsBadTimeForANewPopup)
                return;

            // The name is recorded only after the bad-timing check, so a deferred popup is tried
            // again on a later frame.
            PopupsLaunched.Add(name);
            UIPopupWindow newWindow =
                UIPopupWindow.NewPopupWindowInfo(Translator.TranslateFromInstantiated("SentinelsLevelTutorial" + name + "Title"),
                                                Translator.TranslateFromInstantiated("SentinelsLevelTutorial" + name + "Body"));
            // The popup's title, body and object name all come from "SentinelsLevelTutorial" plus
            // the popup name.
            newWindow.name = "SentinelsLevelTutorial" + name + "Popup";
        }
    }
}
