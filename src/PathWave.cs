/*
 * Holds one enemy wave as an ordered list of formation blocks, each with a start delay and a list
 * of formation entries that carry a formation prefab, a unit size and a separation setting.
 * GatherSpawnInfo walks the blocks in order and keeps one running time that grows by each block's
 * delay and by each formation's scaled length, turning the wave into timed spawn records.
 * OnGUIEditorWindow draws an inline editor for the same data through lazily created selection
 * handlers, and their selection state decides which entries the bulk formation and size buttons
 * change. The static LastClickedFormationPrefab links the editor to the FormationInfo constructor,
 * so new entries start with the formation picked last.
 */
using System;
using System.Collections.Generic;
using LandaVel;
using UnityEngine;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

#pragma warning disable 1591

public class PathWave : ScriptableObject
{
    /// <summary>
    /// Created on first read of FormationBlockSelector, so code should go through the property and
    /// not this field.
    /// </summary>
    private GUIInlineListSelectionHandler<FormationsBlock> _FormationBlockSelector;

    private GUIInlineListSelectionHandler<FormationsBlock> FormationBlockSelector
    {
        get
        {
            if (_FormationBlockSelector == null) _FormationBlockSelector = new GUIInlineListSelectionHandler<FormationsBlock>();
            return _FormationBlockSelector;
        }
    }

    /// <summary>
    /// List order is spawn order, because GatherSpawnInfo adds up block delays in this order.
    /// </summary>
    [SerializeField]
    public List<FormationsBlock> FormationBlocksInWave = new List<FormationsBlock>();

    [System.Serializable]
    public class FormationsBlock
    {
        private GUIInlineListSelectionHandler<FormationInfo> _InfoSelector;

        public List<FormationInfo> Formations = new List<FormationInfo>();
        /// <summary>
        /// Added to the running time before the block's first formation, and the time carries over
        /// from earlier blocks. The editor sets it to 0 for a block added to an empty wave.
        /// </summary>
        public float DelayBeforeSpawn = 6.5f;

        internal GUIInlineListSelectionHandler<FormationInfo> InfoSelector
        {
            get
            {
                if (_InfoSelector == null) _InfoSelector = new GUIInlineListSelectionHandler<FormationInfo>();
                return _InfoSelector;
            }
        }

        [System.Serializable]
        public class FormationInfo : ICloneable
        {
            public enum ESeperation
            {
                Normal,
                Small,
                Large,
                None
            }

            public UnitFormation Formation;
            public ESeperation NextFormationDistance;
            public EUnitSize Size = EUnitSize.Medium;

            /// <summary>
            /// Every entry made here starts with the static LastClickedFormationPrefab, which is
            /// null until a formation button has been clicked in the editor.
            /// </summary>
            public FormationInfo()
            {
                Formation = LastClickedFormationPrefab;
                Size = EUnitSize.Medium;
                NextFormationDistance = ESeperation.Normal;
            }

            /// <summary>
            /// The object initializer runs after the constructor, so Formation is first set from
            /// LastClickedFormationPrefab and then replaced with this entry's value.
            /// </summary>
            public object Clone()
            {
                return new FormationInfo()
                {
                    Size = this.Size,
                    Formation = this.Formation,
                    NextFormationDistance = this.NextFormationDistance,
                };
            }
        }
    }

    /// <summary>
    /// Appends to the list without clearing it. Each formation's spawn time is the running time at
    /// its middle: with block delays 0 and 6.5 and scaled lengths 2 and 4 in block 0, the first
    /// formation gets 1 and the second gets 4, block 0 ends at 6, and block 1 starts its count from
    /// 12.5.
    /// </summary>
    internal void GatherSpawnInfo(PathWavesManager.Spawner spawner, List<PathWavesManager.SpawnedObjectInfo> list, bool includeNodes)
    {
        int blockIndex = 0;
        float currentFormationSpawnTime = 0;
        foreach (var formationBlock in FormationBlocksInWave)
        {
            currentFormationSpawnTime += formationBlock.DelayBeforeSpawn;
            int formationInblockIndex = 0;
            foreach (var formation in formationBlock.Formations)
            {
                // A null entry or one with no formation is skipped and adds no time, but its block
                // still counts toward blockIndex.
                if (formation == null || !formation.Formation) continue;

                // Length is 1 when the formation has no PathFollower, and it is then scaled by the
                // FormationSpacingScale of the spawner's prefab for this size: PhysicalLength 3
                // with scale 1.5 gives 4.5.
                float formationLength = 1;
                var pathFollower = formation.Formation.Get<PathFollower>();
                if (pathFollower)
                    formationLength = pathFollower.PhysicalLength;
                formationLength *= spawner.GetPrefab(formation.Size).gameObject.Get<Creep>().FormationSpacingScale;

                currentFormationSpawnTime += formationLength * 0.5f;

                // Without nodes there is one record per formation and FormationNode keeps its
                // default. With nodes there is one record per node, all with the same time and
                // length, and a formation with no nodes adds no records but still moves the time
                // on.
                if (!includeNodes)
                {
                    var obj = new PathWavesManager.SpawnedObjectInfo();
                    obj.PathWave = this;
                    obj.Formation = formation.Formation;
                    obj.Size = formation.Size;
                    obj.FormationSpawnTime = currentFormationSpawnTime;
                    obj.FormationLength = formationLength;
                    obj.BlockIndex = blockIndex;
                    list.Add(obj);
                }
                else
                {
                    foreach (var node in formation.Formation.Nodes)
                    {
                        var obj = new PathWavesManager.SpawnedObjectInfo();
                        obj.PathWave = this;
                        obj.Formation = formation.Formation;
                        obj.Size = formation.Size;
                        obj.FormationNode = node;
                        obj.FormationSpawnTime = currentFormationSpawnTime;
                        obj.BlockIndex = blockIndex;
                        obj.FormationLength = formationLength;
                        list.Add(obj);
                    }
                }

                currentFormationSpawnTime += formationLength * 0.5f;
                formationInblockIndex++;
            }
            blockIndex++;
        }
    }


    /// <summary>
    /// Unity's Color times float scales alpha as well and is not clamped, so Boss gives red and
    /// alpha of 1.3. Sizes with no case fall through to white.
    /// </summary>
    public static Color GetColor(EUnitSize size)
    {
        switch (size)
        {
            case EUnitSize.Small:
                return Color.cyan * .6f;

            case EUnitSize.Medium:
                return Color.yellow * 0.9f;

            case EUnitSize.Large:
                return Color.magenta * 1.1f;

            case EUnitSize.Boss:
                return Color.red * 1.3f;
        }
        return Color.white;
    }

    /// <summary>
    /// Builds a new flat list on each read, in block order and then entry order, null entries
    /// included. The list is a copy, but the entries in it are the wave's own objects.
    /// </summary>
    public List<FormationsBlock.FormationInfo> AllFormations
    {
        get
        {
            List<FormationsBlock.FormationInfo> all = new List<FormationsBlock.FormationInfo>();
            foreach (var block in FormationBlocksInWave)
                foreach (var f in block.Formations)
                    all.Add(f);
            return all;
        }
    }

    /// <summary>
    /// Keeps only entries found in their own block's InfoSelector.SelectedList. A new list is built
    /// on each read.
    /// </summary>
    public List<FormationsBlock.FormationInfo> AllSelectedFormations
    {
        get
        {
            List<FormationsBlock.FormationInfo> all = new List<FormationsBlock.FormationInfo>();
            foreach (var block in FormationBlocksInWave)
                foreach (var f in block.Formations)
                    if (block.InfoSelector.SelectedList.Contains(f))
                        all.Add(f);
            return all;
        }
    }

    /// <summary>
    /// Immediate-mode GUI that runs on every GUI event. The block handler's delegate and ObjectList
    /// are set again on each call before OnGUI draws, so the closures always see the current lists
    /// and selections. The wave-wide buttons at the end act on whatever is selected after the
    /// blocks have been drawn.
    /// </summary>
    public void OnGUIEditorWindow()
    {
        Global.GUILayoutCenterHorizontal(() => FormationBlockSelector.OnGUIListManagement("Formation Block",
                                                                       delegate (FormationsBlock o, GUIInlineListSelectionHandler<FormationsBlock>.EModifications modification)
                                                                       {
                                                                           // Only the first block added to an empty wave gets a
                                                                           // zero delay, so it spawns at once. Later blocks
                                                                           // keep the default.
                                                                           if (modification == GUIInlineListSelectionHandler<FormationsBlock>.EModifications.New && FormationBlocksInWave.Count == 0)
                                                                               o.DelayBeforeSpawn = 0;
                                                                           return true;
                                                                       }, this));
        FormationBlockSelector.ElementsPerLine = 1;
        FormationBlockSelector.DelegateListHandler = delegate (FormationsBlock formationBlock)
                                                     {
                                                         Global.GUILayoutCenterHorizontal(() =>
                                                         {
                                                             // Worked out once for each block draw and captured
                                                             // by the entry delegate below. The size cycle
                                                             // control is shown only when the block itself or any
                                                             // of its entries is selected.
                                                             bool allFormationSettings = formationBlock.InfoSelector.SelectedList.Count > 0 || FormationBlockSelector.SelectedList.Contains(formationBlock);
                                                             formationBlock.InfoSelector.DelegateListHandler =
                                                                 delegate (FormationsBlock.FormationInfo formationInfo)
                                                                 {

                                                                     GUILayout.BeginVertical();
                                                                     Global.GUIColorize(GetColor(formationInfo.Size), () =>
                                                                     {
                                                                         ObjectInfo.OnGUILayoutLabelIcon(formationInfo.Formation, 25, 25);
                                                                     });
                                                                     if (allFormationSettings)
                                                                     {
                                                                         // Changing the size of a selected entry copies the
                                                                         // new size to every selected entry in the same
                                                                         // block. An unselected entry changes alone.
                                                                         var newSize = (EUnitSize)Global.OnGUIIconCycle((int)formationInfo.Size, SharedLevelData.Singleton.MiscTextures.UnitSizeIcons, 25);
                                                                         if (formationInfo.Size != newSize)
                                                                         {
                                                                             formationInfo.Size = newSize;
                                                                             if (formationBlock.InfoSelector.SelectedList.Contains(formationInfo))
                                                                                 foreach (var f in formationBlock.InfoSelector.SelectedList)
                                                                                     f.Size = newSize;
                                                                         }
                                                                       }
                                                                     GUILayout.EndVertical();
                                                                 };

                                                             // Set again on each draw so that the handler lists
                                                             // and edits this block's own Formations list.
                                                             formationBlock.InfoSelector.ObjectList = formationBlock.Formations;

                                                             // WidestFormationGUI only grows, so every block row
                                                             // takes the width of the widest one drawn so far and
                                                             // the rows line up. The width read after OnGUI only
                                                             // takes effect on the next draw.
                                                             GUILayout.BeginHorizontal(GUILayout.Width(WidestFormationGUI));
                                                             GUILayout.FlexibleSpace();
                                                             formationBlock.InfoSelector.OnGUI();
                                                             WidestFormationGUI = Math.Max(formationBlock.InfoSelector.LastRect.width, WidestFormationGUI);
                                                             GUILayout.FlexibleSpace();
                                                             GUILayout.EndHorizontal();
                                                             
                                                             GUILayout.BeginHorizontal(GUILayout.Width(500));
                                                             GUILayout.FlexibleSpace();
                                                             GUILayout.BeginVertical();
                                                                 GUILayout.BeginHorizontal();
                                                                     formationBlock.InfoSelector.OnGUIListManagement("Formation", null, this);
                                                                 GUILayout.EndHorizontal();
                                                                 // These block tools act on the block's selected
                                                                 // entries, or on all its entries when none are
                                                                 // selected. The target list is filled during this
                                                                 // draw and used later by the click callbacks.
                                                                 if (FormationBlockSelector.SelectedList.Contains(formationBlock))
                                                                 {
                                                                     GUILayout.BeginHorizontal();
                                                                     List<FormationsBlock.FormationInfo> relevantFormationInfos = new List<FormationsBlock.FormationInfo>();

                                                                     if (formationBlock.InfoSelector.SelectedList.Count > 0)
                                                                     {
                                                                         relevantFormationInfos.AddRange(formationBlock.InfoSelector.SelectedList);
                                                                     }
                                                                     else
                                                                     {
                                                                         relevantFormationInfos.AddRange(formationBlock.Formations);
                                                                     }

                                                                     foreach (UnitFormation f in EditorResources.Primary.GetAll<UnitFormation>())
                                                                     {
                                                                         var localFormation = f;
                                                                         ObjectInfo.OnGUILayoutButtonIcon(f, 25, 25, () =>
                                                                         {
                                                                             // Marks the asset changed before the entries change.
                                                                             // The clicked formation is then stored as
                                                                             // LastClickedFormationPrefab, so new entries start
                                                                             // with it.
                                                                             Edit.Changed(this, true);
                                                                             foreach (var formationInfo in relevantFormationInfos)
                                                                             {
                                                                                 formationInfo.Formation = localFormation;
                                                                             }
                                                                             LastClickedFormationPrefab = localFormation;
                                                                         });
                                                                     }
                                                                     GUILayout.Space(20);
                                                                     // Button i sets EUnitSize i, so the icon array must
                                                                     // follow the enum order.
                                                                     for (int i = 0; i < SharedLevelData.Singleton.MiscTextures.UnitSizeIcons.Length; i++)
                                                                     {
                                                                         if (GUILayout.Button(SharedLevelData.Singleton.MiscTextures.UnitSizeIcons[i], GUILayout.Width(25), GUILayout.Height(25)))
                                                                         {
                                                                             Edit.Changed(this, true);
                                                                             foreach (var formationInfo in relevantFormationInfos)
                                                                             {
                                                                                 formationInfo.Size = (EUnitSize)i;
                                                                             }
                                                                         }
                                                                     }

                                                                     GUILayout.EndHorizontal();
                                                                 }

                                                             GUILayout.EndVertical();
                                                             GUILayout.EndHorizontal();
                                                         });

                                                     };
        FormationBlockSelector.ObjectList = FormationBlocksInWave;
        FormationBlockSelector.OnGUI();

        // Wave-wide targets are every selected entry across all blocks, or every entry in every
        // block when nothing is selected. AllSelectedFormations is rebuilt on each read, so it is
        // read twice here.
        List<FormationsBlock.FormationInfo> relevantFormationsForWave = new List<FormationsBlock.FormationInfo>();
        if (AllSelectedFormations.Count == 0) //apply to all if none is selected
        {
            foreach (var block in FormationBlockSelector.ObjectList)
                relevantFormationsForWave.AddRange(block.Formations);
        }
        else
        {
            relevantFormationsForWave = AllSelectedFormations;
        }

        Global.GUILayoutCenterHorizontal(() =>
        {
            // Same formation picker as the one for each block, but it applies to the wave-wide
            // targets and also updates LastClickedFormationPrefab.
            foreach (UnitFormation f in EditorResources.Primary.GetAll<UnitFormation>())
                {
                    var localFormation = f;
                    ObjectInfo.OnGUILayoutButtonIcon(f, 25, 25, () =>
                    {
                        Edit.Changed(this, true);
                        foreach (var form in relevantFormationsForWave)
                            form.Formation = localFormation;
                        LastClickedFormationPrefab = localFormation;
                    });
                };
            GUILayout.Space(20);
            // Index i is cast to EUnitSize here too, so the icon order again has to match the
            // enum.
            for (int i = 0; i < SharedLevelData.Singleton.MiscTextures.UnitSizeIcons.Length; i++)
            {
                if (GUILayout.Button(SharedLevelData.Singleton.MiscTextures.UnitSizeIcons[i], GUILayout.Width(25), GUILayout.Height(25)))
                {
                    Edit.Changed(this, true);
                    foreach (var form in relevantFormationsForWave)
                    {
                        form.Size = (EUnitSize)i;
                    }
                }
            }
    }
            );
    }

    /// <summary>
    /// Static, so all PathWave instances share it. Unity does not serialize static fields, so it is
    /// not saved with any asset.
    /// </summary>
    internal static UnitFormation LastClickedFormationPrefab;
    /// <summary>
    /// Private and not marked SerializeField, so Unity does not save it. It starts again at 0 when
    /// the object is reloaded and grows back as blocks are drawn.
    /// </summary>
    private float WidestFormationGUI;
}
