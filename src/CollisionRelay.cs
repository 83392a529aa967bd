/*
 * Forwards this collider's particle-collision and collision-enter callbacks to every delegate in
 * the matching list, in list order. It passes itself along so one handler can serve many relays.
 */
using UnityEngine;
using LandaVel;
using System.Collections.Generic;

[RequireComponent(typeof(Collider))]
[AddComponentMenu ("LandaVel/Collision Relay")]
public class CollisionRelay : AdvancedMonoBehavior
    {
    internal delegate void DOnParticleCollision (GameObject o, CollisionRelay relay);
    internal delegate void DOnCollisionEnter (Collision collision, CollisionRelay relay);

    internal List<DOnParticleCollision> OnParticleCollisionDelegates = new List<DOnParticleCollision>();
    internal List<DOnCollisionEnter> OnCollisionEnterDelegates = new List<DOnCollisionEnter>();

    void OnParticleCollision (GameObject other)
        {
        // A handler must not add to or remove from this list during the call, because the foreach
        // would throw.
        foreach (DOnParticleCollision a in OnParticleCollisionDelegates)
            {
            a (other, this);
            }
        }

    void OnCollisionEnter(Collision collision)
        {
        foreach (DOnCollisionEnter a in OnCollisionEnterDelegates)
            {
            a (collision, this);
            }
        }
    }
