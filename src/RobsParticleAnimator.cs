/*
 * Post-processes a legacy particle emitter's particles each frame, in one of two modes. With
 * CopySourceParticles set, Update mirrors another emitter's particles, shifted along their
 * velocity and resized, and LateUpdate returns at once. Otherwise LateUpdate sweeps each
 * particle's last frame of travel against world colliders and lets the registered delegates claim
 * a hit. It then steers velocities toward the origin transform. Start, or in the editor every
 * LateUpdate, must cache the emitter and origin before either pass uses them.
 */
using LandaVel;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(ParticleEmitter))]
[ExecuteInEditMode]
[AddComponentMenu("Harlow Scripts/Particle Animator")]
public class RobsParticleAnimator : AdvancedMonoBehavior
{
    public GameObject OriginObject;
    public float DriveTowardsOrigin;
    public float DriveTowardsOriginNormalized;
    public float DriveLookAheadTime;

    public ParticleEmitter CopySourceParticles;
    public float CopyVelocityMultiplyAdd;
    public float CopySizeMultiply;


    /// <summary>
    /// Hides the inherited particleEmitter property and stays null until UpdateOriginTransform
    /// copies the base value in.
    /// </summary>
    private ParticleEmitter particleEmitter;

    public float CastSphereSize;

    internal Transform OriginTransform
    {
        get
        {
            return _OriginTransform;
        }
        set
        {
            // UpdateOriginTransform assigns this property again with the same transform, so this
            // check ends the re-entry after one extra call.
            if (value != _OriginTransform)
            {
                _OriginTransform = value;
                UpdateOriginTransform();
            }
        }
    }
    public Transform _OriginTransform;
    public List<WorldCollisionDelegate> WorldCollisionDelegates = new List<RobsParticleAnimator.WorldCollisionDelegate>();
    void UpdateOriginTransform()
    {
        particleEmitter = base.particleEmitter;
        
        if (OriginObject)
        {
            OriginTransform = OriginObject.transform;
        }
        else
        {
            OriginTransform = this.transform;
        }

    }
    void Start()
    {
        UpdateOriginTransform();
    }
    // Update is called once per frame
    void Update()
    {
        if (Application.isPlaying)
        {
            if (CopySourceParticles)
            {
                Particle[] copyParticles = CopySourceParticles.particles;
                for (int i = 0; i < copyParticles.Length; i++)
                {
                    // Velocity (0,2,0) with CopyVelocityMultiplyAdd 0.5 shifts a copy up 1 unit;
                    // its velocity itself is left unchanged.
                    copyParticles[i].position += copyParticles[i].velocity * CopyVelocityMultiplyAdd;
                    copyParticles[i].size *= CopySizeMultiply;
                }
                particleEmitter.particles = copyParticles;
            }
        }
    }
    void LateUpdate()
    {
        if (CopySourceParticles)
        {
            return;
        }
        if (Application.isEditor)
        {
            UpdateOriginTransform();
        }
        float deltaTime = Time.deltaTime;
        Vector3 dir = new Vector3();
        Vector3 v = new Vector3();
        Vector3 originPos = OriginTransform.position;
        if (!particleEmitter.useWorldSpace)
        {
            // The drive maths below works in the emitter's own space when particles are local.
            originPos = transform.worldToLocalMatrix.MultiplyPoint(originPos);
        }


        Particle[] allParticles = particleEmitter.particles;

        if (WorldCollisionDelegates.Count > 0)
        {

            // clip the particles to the world collision
            for (int i = 0; i < allParticles.Length; i++)
            {
                var frameTravel = allParticles[i].velocity * Time.deltaTime;
                Vector3 position = allParticles[i].position;
                if (!particleEmitter.useWorldSpace)
                {
                    // Local-space particles are cast from where they are in the world.
                    position = transform.localToWorldMatrix.MultiplyPoint(position);
                    frameTravel = transform.localToWorldMatrix.MultiplyVector(frameTravel);
                }
                RaycastHit[] hit;
                if (CastSphereSize > 0)
                {
                    // The cast starts where the particle was a frame ago and spans exactly this
                    // frame's travel, so the whole segment between frames is tested, not just the
                    // end point.
                    hit = Physics.SphereCastAll(position - frameTravel, CastSphereSize, frameTravel, frameTravel.magnitude);
                }
                else
                {
                    hit = Physics.RaycastAll(position - frameTravel, frameTravel, frameTravel.magnitude);
                }
                bool success = false;

                // find the closest
                Global.SortByDistance(hit, particleEmitter.transform.position);
                foreach (RaycastHit h in hit)
                {
                    foreach (WorldCollisionDelegate del in WorldCollisionDelegates)
                    {

                        // Delegates are tried in list order; the first to return true claims the
                        // hit, and the remaining delegates and farther hits are skipped.
                        success = del(this, h, ref allParticles[i]);
                        if (success)
                        {
                            break;
                        }
                    }
                    if (success)
                    {
                        // Snaps the claimed particle onto the hit point and zeroes its energy,
                        // ending it. Delegate edits to position or energy are overwritten, while
                        // other edits are kept.
                        allParticles[i].position = particleEmitter.useWorldSpace ? h.point : transform.worldToLocalMatrix.MultiplyPoint(h.point);
                        allParticles[i].energy = 0;
                        break;
                    }
                }
            }
        }

        // applied any desires we have to the system
        for (int i = 0; i < allParticles.Length; i++)
        {
            if (DriveTowardsOriginNormalized > 0 || DriveTowardsOrigin > 0)
            {
                dir = allParticles[i].position - originPos;
                if (DriveLookAheadTime != 0)
                {
                    dir += allParticles[i].velocity * DriveLookAheadTime;
                }
                float d = Vector3.Magnitude(dir);
                if (d > 0)
                {
                    v.x = v.y = v.z = 0;
                    if (DriveTowardsOriginNormalized != 0)
                    {
                        // Dividing by d gives a pull of fixed strength: with
                        // DriveTowardsOriginNormalized 2, deltaTime 0.5 and d 4, v gains dir*0.25,
                        // of length 1 at any distance. DriveTowardsOrigin instead grows with
                        // distance, like a spring.
                        v += (dir * (deltaTime * DriveTowardsOriginNormalized / d));
                    }
                    if (DriveTowardsOrigin != 0)
                    {
                        v += (dir * (deltaTime * DriveTowardsOrigin));
                    }
                    allParticles[i].velocity -= v;
                }
            }
        }

        particleEmitter.particles = allParticles;
    }
    /// <summary>
    /// Returning true claims the hit; the particle can be edited through ref.
    /// </summary>
    public delegate bool WorldCollisionDelegate(RobsParticleAnimator animator, RaycastHit hit, ref Particle particle);

}
