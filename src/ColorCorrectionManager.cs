/*
 * Writes this manager's own colour-correction matrix into the renderers of other handlers, instead
 * of letting each handler write its own. Gathering reruns on the first Update, after each
 * post-load notification and whenever UpdateGathered is called. Each gathered object with a
 * handler named ManagedComponentName is marked ManagedByOther and collected, and the base Update
 * then writes this manager's matrix to them.
 */
using UnityEngine;
using System.IO.Compression;

using System.Collections.Generic;

using LandaVel;

[ExecuteInEditMode]
[AddComponentMenu ("LandaVel/Color Correction Manager")]
public class ColorCorrectionManager : ColorCorrectionMatrixHandler
    {
    public bool UpdateGatheredObjects = true;

    public string ManagedComponentName;
    List<ColorCorrectionMatrixHandler> toCorrect;

    public GameObjectGatherer Gatherer = new GameObjectGatherer();

    internal void UpdateGathered()
        {
        UpdateGatheredObjects = true;
        }

    void Start()
        {
        Global.DelegatesPostLoadScene.Add (UpdateGathered);
        }

    bool ValidateGatheredObject (GameObject o)
        {
        ColorCorrectionMatrixHandler cc =
            AdvancedMonoBehavior.GetByComponentName<ColorCorrectionMatrixHandler> (o, ManagedComponentName);
        if (cc)
            {
            cc.ManagedByOther = true;
            toCorrect.Add (cc);
            return true;
            }

        return false;
        }

    protected void Update()
        {
        if (UpdateGatheredObjects)
            {
            Gatherer.IsValidDelegate = new GameObjectGatherer.IsValidMethod (ValidateGatheredObject);
            // A fresh list is made before Gather so ValidateGatheredObject appends to it;
            // MatrixChanged then makes the base Update write the matrix to the new set.
            toCorrect = new List<ColorCorrectionMatrixHandler>();
            UpdateGatheredObjects = false;
            Gatherer.Gather (gameObject);

            MatrixChanged();
            }
        base.Update();
        }

    /// <summary>
    /// With no list yet, it requests a gather for the next Update and writes nothing.
    /// </summary>
    protected override void UpdateMaterials()
        {
        if (toCorrect == null)
            {
            UpdateGatheredObjects = true;
            return;
            }

        foreach (ColorCorrectionMatrixHandler c in toCorrect)
            {
            if (c && c.renderer)
                {
                UpdateMaterials (c.renderer);
                }
            }
        }
    }
