/*
 * Timed, stackable status effects are added as components to game objects. Static Add finds or
 * creates the component for a buff type on a target and adds to its remaining duration and
 * intensity, and each frame Update counts the duration down. When the duration crosses zero, the
 * activation effect is toggled and the change is reported to the shared static manager. That
 * manager must be set before any buff is created, since it supplies the effect prefab and the
 * damage scale. The nested Application settings choose which structures receive a set of buff
 * types and render a text description of them.
 */
using UnityEngine;
using System.Collections.Generic;
using LandaVel;

[System.Serializable]
public class TemporaryBuff : MonoBehaviour
{    
    public interface IManagement
    {
        GameObject EffectPrefab(EType type);
        float DamageScale { get; }
        void SetEnabled(TemporaryBuff buff, bool isEnabled);
    }

    public static IManagement ManagerStatic;
    public IManagement Manager { get { return ManagerStatic; } }

    [System.Serializable]
    public enum EType
    {
        None,
        MoraleBoost,
        Haste,

        // Targeting
        TargetAll,
        PriorityTarget,


        // Force Shields
        Shielded,
        ShieldProjector,


        /// <summary>
        /// An expired buff is retagged with this type, so Find by its former type no longer returns
        /// it and a later Add creates a fresh component.
        /// </summary>
        _InternalDying = 10000
    }


    public EType type;

    [System.NonSerialized]
    public float Intensity = 0;
    [System.NonSerialized]
    public float _Durration = 0;

    /// <summary>
    /// Starts at -1, so the first assignment of any other value is pushed to the activation effect;
    /// later assignments only push when the value changes.
    /// </summary>
    private float _EffectScale = -1;
    internal float EffectScale
    {
        get { return _EffectScale; }
        set
        {
            if (_EffectScale != value)
            {
                _EffectScale = value;
                ActivationEffect.Scale = _EffectScale;
            }
        }
    }
    private InternalAnimatedActivationEffect ActivationEffect = new InternalAnimatedActivationEffect();

    public float Durration
    {
        get { return _Durration; }
        set
        {
            _Durration = value;

            // The manager is told only when the sign flips. For example, setting 0 to 5 activates,
            // 5 to 3 makes no call, and 3 to -0.1 deactivates; exactly 0 counts as inactive.
            if ((_Durration>0)!=ActivationEffect.Active)
            {
                ActivationEffect.Active = _Durration > 0;
                if (Manager!=null)
                    Manager.SetEnabled(this, ActivationEffect.Active);
            }
        }
    }


    /// <summary>
    /// Returns the first component on the object whose type matches, or null when none does.
    /// </summary>
    static public TemporaryBuff Find(GameObject targetObject, EType type)
    {
        TemporaryBuff[] buffs = targetObject.GetComponents<TemporaryBuff>();
        
        foreach (TemporaryBuff buff in buffs)
            if (buff.type == type)
                return buff;

        return null;
    }

    /// <summary>
    /// Creating a component dereferences ManagerStatic to get the prefab for this type, so the
    /// manager must already be assigned.
    /// </summary>
    public static TemporaryBuff Assure(GameObject targetObject, EType type)
    {
        TemporaryBuff buff = Find(targetObject, type);
        if (!buff)
        {
            buff = targetObject.AddComponent<TemporaryBuff>();
            buff.ActivationEffect.EffectPrefab = ManagerStatic.EffectPrefab(type);
            buff.ActivationEffect.Owner = buff;
            buff.type = type;
        }
        return buff;
    }

    /// <summary>
    /// Repeated calls stack. Adding 5 seconds twice to the same target and type gives one component
    /// with 10 seconds and intensity 2.
    /// </summary>
    public static TemporaryBuff Add(GameObject targetObject, EType type, float intensity, float durration)
    {
        TemporaryBuff buff = Assure(targetObject, type);

        buff.Durration += durration;
        buff.Intensity += intensity;

        return buff;
    }

   

    void Update()
    {
        // Once the countdown goes negative the buff stops applying and is marked as dying;
        // otherwise it applies for this frame's elapsed time.
        Durration -= Time.deltaTime;
        if (Durration < 0)
        {
            if (type != EType._InternalDying)
                type = EType._InternalDying;
        }
        else
            Apply(Time.deltaTime);
    }

    protected virtual void Apply(float time)
    {
        switch (type)
        {
        }

    }

    /// <summary>
    /// Scales the manager's damage scale by 0.05. A DamageScale of 2 yields 1 × 2 × 0.05 = 0.1.
    /// </summary>
    public static float DurrationToDamageScale
    {
        get
        {
            float s = 1;
            s *= ManagerStatic.DamageScale;
            s *= 0.05f;
            return s;
        }
    }


    /// <summary>
    /// Returns 2 when the weapon's structure carries a MoraleBoost component and 1 otherwise; the
    /// buff's intensity and remaining time do not change the factor.
    /// </summary>
    public static float GetDamageScale(AttackInfo source)
    {
        float s = 1;
        
        if (source.Weapon)
        {
            Structure structure = Structure.Get(source.Weapon.gameObject);
            if (structure)
                if (TemporaryBuff.Find(structure.gameObject, TemporaryBuff.EType.MoraleBoost))
                    s *= 2;
        }
        return s;
    }


    void OnLevelPhaseChange(bool clear)
    {
        // A large negative duration deactivates the effect through the setter, and the next Update
        // sees it as expired.
        if (clear)
            Durration = -1000;  //Remove all...
    }



    [System.Serializable]
    public class Application
    {        
        public EType BuffType;
        public List<EType> AdditionalBuffTypes;

        public enum EMethod
        {
            AllInBuilding,
            RandomInBuilding,
            Neighbors,
            This,
        }

        public EMethod ChooseMethod;

        public bool IsActive
        {
            get
            {
                return BuffType != TemporaryBuff.EType.None;
            }
        }


        /// <summary>
        /// Picks target structures by ChooseMethod and then adds every configured buff type to each
        /// target with intensity 1 and the given duration. Each buff's effect scale is matched to
        /// its target.
        /// </summary>
        public void Apply(Structure structure, float durration)
        {
            List<Structure> targetStructures = null;
            
            switch (ChooseMethod)
            {
            case Application.EMethod.AllInBuilding:
                targetStructures = structure.Foundation.StructuresBuiltOnThis;
                // Removes the source structure from the list that StructuresBuiltOnThis returns,
                // so the source is not among the targets.
                targetStructures.Remove(structure);
                break;
            case Application.EMethod.RandomInBuilding:
                targetStructures = structure.Foundation.StructuresBuiltOnThis;
                targetStructures.Remove(structure);
                LandaVel.Global.ShuffleInPlace(targetStructures);
                // After shuffling, at most one structure is kept, chosen at random.
                if (targetStructures.Count > 1)
                    targetStructures.RemoveRange(1, targetStructures.Count - 1);
                break;
            case Application.EMethod.Neighbors:
                targetStructures = structure.Neighbors;
                break;
            case Application.EMethod.This:
                targetStructures = new List<Structure>();
                targetStructures.Add(structure);
                break;
            }

            if (targetStructures != null)
            {

                List<EType> allTypes = new List<EType>();
                allTypes.Add(BuffType);
                allTypes.AddRange(AdditionalBuffTypes);

                foreach (Structure targetStructure in targetStructures)
                {
                    foreach (EType buffType in allTypes)
                    {
                        TemporaryBuff buff = TemporaryBuff.Add(targetStructure.gameObject, buffType, 1, durration);
                        buff.EffectScale = targetStructure.EffectScale;
                    }
                }
            }
        }

        public void OnGUI(string prefix, string postfix)
        {
            string description = " will";
            List<EType> allTypes = new List<EType>();
            allTypes.Add(BuffType);
            allTypes.AddRange(AdditionalBuffTypes);

            // Returns early only when the combined list is a single None entry.
            if (allTypes.Count == 1 && allTypes[0] == TemporaryBuff.EType.None)
                return;

            for (int i = 0 ; i < allTypes.Count; i++)
            {
                if (i > 0)
                {
                    // Items are joined with " ," and the last one with " and". MoraleBoost plus
                    // Haste gives " will boost morale, increasing damage by 100% and increase the
                    // cycle speed by 100%."
                    if (i == allTypes.Count - 1)
                        description += " and";
                    else
                        description += " ,";
                }


                switch (allTypes[i])
                {
                    case EType.MoraleBoost:
                        description += " boost morale, increasing damage by 100%";
                        break;
                    case EType.Haste:
                        description += " increase the cycle speed by 100%";
                        break;
                    case EType.TargetAll:
                        description += " targets air and ground units";
                        break;
                    default:
                        description += " Unknown";
                        break;
                }

                if (i == allTypes.Count - 1)
                    description += ".";
            }

            

            if (description.Length > 0)
            {
                // Only AllInBuilding and Neighbors add a sentence naming their targets; the other
                // methods add none.
                switch (ChooseMethod)
                {
                    case Application.EMethod.AllInBuilding:
                        description += "  This is applied to all structures in the same building as this one.";
                        break;
                    case Application.EMethod.Neighbors:
                        description += "  This is applied to all neighboring structures.";
                        break;
                }

                if (postfix != null)
                    description += "  " + postfix;

                // Draws prefix plus description as a small label in the colour registered as
                // "SmallDescription".
                LandaVel.Global.GUIColorize(BaseGameManager.ColorOfGUICast("SmallDescription"), delegate() { GUILayout.Label(prefix + description, LandaVel.Global.Sized(GameManager.FontSizeSmall, GUI.skin.label)); });
            }

        }

    }
}
