/*
 * Holds a list of GameObjects to search by component type and a set of GUI textures that
 * list-drawing code falls back on. Primary finds the first EditorResources, assets included, the
 * first time it is read and can also be assigned directly. AddIfAbsent forwards to Edit.Ensure,
 * which does nothing unless an editor delegate is installed.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

[AddComponentMenu("LandaVel/Editor Resources")]
public class EditorResources : LandaVel.AdvancedMonoBehavior 
{
    public List<GameObject> GameObjects = new List<GameObject>();

    private static EditorResources _Primary;
    [System.Serializable]
    public class GUITextures
    {
        public Texture2D Missing;
        public Texture2D SelectedOverlay;
        public Texture2D ListEntrySeperator;
    }
    [SerializeField]
    public GUITextures GUITexture = new GUITextures();

    public static EditorResources Primary
    {
        set
        {
            _Primary = value;
        }
        get
        {
            // A destroyed or unset reference tests false under Unity's object comparison, so the
            // search runs again on every read until an instance exists; if none is found, null is
            // returned.
            if (!_Primary)
            {
                UnityEngine.Object[] potentials = UnityEngine.Object.FindObjectsOfTypeIncludingAssets(typeof(EditorResources));
                if (potentials != null && potentials.Length > 0)
                    _Primary = (EditorResources)potentials[0];
            }
            return _Primary;
        }
    }

    public void AddIfAbsent(Component c)
    {
        LandaVel.Edit.Ensure(this, c.gameObject);
    }

    public List<T> GetAll<T>() where T : Component
    {
        List<T> t = new List<T>();

        foreach(GameObject o in GameObjects)
        if (o.GetComponent<T>())
            t.Add(o.GetComponent<T>());
        return t;
    }
}
