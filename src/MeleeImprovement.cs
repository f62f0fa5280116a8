using UnityEngine;
using FistVR;

// ==============================================================================
// MeleeImprovement.cs - Advanced Melee & Bayonet Combat Logic
// Implements hit-stop impact feedback, time-dependent drag slicing, local stab assistance,
// and advanced blunt/edge alignment weapon calculations.
// ==============================================================================

public class MeleeImprovement : MonoBehaviour
{
    [Tooltip("Audio played when dragging and slicing through meat.")]
    public AudioEvent AudioCutFlesh;
    [Tooltip("Audio played when tearing a link apart after dragging through.")]
    public AudioEvent AudioTearOut;
    [Tooltip("Audio played on heavy blunt impacts.")]
    public AudioEvent AudioBluntImpact;

    [Tooltip("Enables verbose console logging for debugging.")]
    public bool EnableDebugLogging = false;
    [Tooltip("Duration of the physical micro-pause when striking flesh or hard surfaces, in seconds.")]
    public float HitStopDuration = 0.05f;

    [Tooltip("Target movement and rotation intensity multiplier applied to FVRPhysicalObject during hit-stop.")]
    public float HitStopIntensity = 0.15f;
    [Tooltip("Linear velocity dampening factor applied to Rigidbody on impact.")]
    public float HitStopDamping = 0.35f;
    [Tooltip("Speed at which MoveIntensity and RotIntensity recover back to normal after hit-stop.")]
    public float HitStopRecoverySpeed = 12.0f;

    [Tooltip("Minimum lateral hand speed required to register a sideways slicing drag while stabbed, in meters per second.")]
    public float LateralDragThreshold = 0.45f;
    [Tooltip("Total lateral distance in meters a stabbed blade must travel through a link before tearing it completely apart.")]
    public float LateralDragDistanceToTear = 0.18f;
    [Tooltip("Continuous cutting damage applied per second while actively dragging the blade through a Sosig.")]
    public float ContinuousDragDamagePerSecond = 80.0f;

    [Tooltip("Forgiving angular threshold in degrees for stabbing, automatically applied to MeleeParams.")]
    public float StabAngleForgiveness = 45.0f;
    [Tooltip("Forgiving linear velocity requirement in meters per second for stabbing, automatically applied to MeleeParams.")]
    public float StabVelocityForgiveness = 0.6f;
    [Tooltip("Forward distance in meters probed ahead of the blade tip to assist penetration and prevent cylinder deflection.")]
    public float StabAssistProbeDistance = 0.06f;
    [Tooltip("Radius in meters of the forward stab assistance sphere cast.")]
    public float StabAssistProbeRadius = 0.035f;
    [Tooltip("Forward velocity threshold required to activate stab assistance.")]
    public float StabAssistMinSpeed = 0.8f;

    [Tooltip("Bonus cutting damage added to clean edge alignment strikes to overcome the 500-integrity damage threshold.")]
    public float EdgeAlignmentDamageBonus = 350.0f;
    [Tooltip("Blunt kinetic damage added on heavy blunt weapon strikes.")]
    public float BluntImpactBonus = 120.0f;

    // Cached components and original intensities
    private FVRPhysicalObject m_physObj;
    /// <summary>
    /// Optional; every velocity change below is skipped when the object has no Rigidbody.
    /// </summary>
    private Rigidbody m_cachedRB;
    /// <summary>
    /// Captured once in Awake, so hit-stop recovery returns to the values the object had on load,
    /// not to any set later.
    /// </summary>
    private float m_origMoveIntensity = 1.0f;
    private float m_origRotIntensity = 1.0f;

    // Hit-stop state tracker
    private float m_hitStopTimer = 0.0f;
    
    // Drag tracking state tracker
    private float m_accumulatedLateralDrag = 0.0f;
    /// <summary>
    /// Drag distance counts only against this link; a different link restarts the count from zero.
    /// </summary>
    private SosigLink m_lastEmbeddedLink = null;
    
    // Stab Assist probes tracking
    private RaycastHit m_tipProbeHit;
    private bool m_isHitStopActive = false;
    private FVRViveHand m_lastHand = null;

    private void Awake()
    {
        // Every other method reads m_physObj without a null check, so the component disables
        // itself here when it is missing.
        m_physObj = GetComponent<FVRPhysicalObject>();
        if (m_physObj == null)
        {
            Debug.LogError("[MeleeImprovement] Missing mandatory FVRPhysicalObject on this GameObject.");
            enabled = false;
            return;
        }

        m_cachedRB = GetComponent<Rigidbody>();
        m_origMoveIntensity = m_physObj.MoveIntensity;
        m_origRotIntensity = m_physObj.RotIntensity;

        // Automatically forgive stabbing thresholds via public MeleeParams native properties!
        if (m_physObj.MP != null && m_physObj.MP.IsMeleeWeapon)
        {
            // Stab thresholds are overwritten only when the weapon already supports stabbing;
            // other melee weapons keep their own values.
            if (m_physObj.MP.CanNewStab)
            {
                m_physObj.MP.StabAngularThreshold = StabAngleForgiveness;
                m_physObj.MP.StabVelocityRequirement = StabVelocityForgiveness;
            }
            if (EnableDebugLogging)
            {
                Debug.Log("[MeleeImprovement] MeleeParams parameters auto-tuned successfully.");
            }
        }
    }

    private void FixedUpdate()
    {
        if (m_physObj == null)
        {
            return;
        }

        // 1. Process ongoing hit-stop timers
        UpdateHitStop();

        // Ensure we are held by a player hand
        if (m_physObj.IsHeld == false)
        {
            // Letting go clears the drag progress, so a tear cannot finish on the next grab from
            // distance gathered earlier.
            m_accumulatedLateralDrag = 0.0f;
            m_lastEmbeddedLink = null;
            m_lastHand = null;
            return;
        }
        
        // Not read in this file; haptics use m_physObj.m_hand directly.
        m_lastHand = m_physObj.m_hand;

        // 2. Evaluate time-dependent dragging if item is stabbed inside a Sosig
        UpdateEmbeddedDrag();

        // 3. Evaluate forward-momentum stab assistance
        UpdateStabAssistProbe();
    }

    private void UpdateHitStop()
    {
        if (m_hitStopTimer > 0.0f)
        {
            // While the timer runs, intensities are held low every tick, so recovery starts only
            // after it reaches zero or below.
            m_hitStopTimer -= Time.fixedDeltaTime;
            // Dynamically scale intensities during hit-stop
            m_physObj.MoveIntensity = HitStopIntensity;
            m_physObj.RotIntensity = HitStopIntensity;
            m_isHitStopActive = true;
        }
        else if (m_isHitStopActive)
        {
            // Smoothly restore original PD intensities post hit-stop
            m_physObj.MoveIntensity = Mathf.Lerp(m_physObj.MoveIntensity, m_origMoveIntensity, Time.fixedDeltaTime * HitStopRecoverySpeed);
            // Exponential approach: with a 0.02 s tick and speed 12, each tick closes 24% of the
            // remaining gap.
            m_physObj.RotIntensity = Mathf.Lerp(m_physObj.RotIntensity, m_origRotIntensity, Time.fixedDeltaTime * HitStopRecoverySpeed);
            
            // Only MoveIntensity is tested; RotIntensity is snapped together with it, even if its
            // own gap is different.
            if (Mathf.Abs(m_physObj.MoveIntensity - m_origMoveIntensity) < 0.02f)
            {
                m_physObj.MoveIntensity = m_origMoveIntensity;
                m_physObj.RotIntensity = m_origRotIntensity;
                m_isHitStopActive = false;
            }
        }
    }

    private void UpdateEmbeddedDrag()
    {
        // Check if weapon is jointed to target
        if (m_physObj.MP == null || !m_physObj.MP.IsJointedToObject)
        {
            m_accumulatedLateralDrag = 0.0f;
            m_lastEmbeddedLink = null;
            return;
        }

        // Being jointed is not enough; drag only counts while the joint is to a Sosig link.
        SosigLink jointedLink = m_physObj.MP.GetStabLink();
        if (jointedLink == null)
        {
            m_accumulatedLateralDrag = 0.0f;
            m_lastEmbeddedLink = null;
            return;
        }

        // Reset tracker if embedded inside a completely different Sosig link
        if (m_lastEmbeddedLink != jointedLink)
        {
            m_lastEmbeddedLink = jointedLink;
            m_accumulatedLateralDrag = 0.0f;
        }

        // Calculate lateral (perpendicular) velocity component relative to the stab direction
        Vector3 velocity = m_physObj.GetHandVelWorld();
        Vector3 forwardVec = transform.forward;
        // StabDirection takes priority over the object's forward because the blade axis may differ
        // from the model axis.
        if (m_physObj.MP.StabDirection != null)
        {
            forwardVec = m_physObj.MP.StabDirection.forward;
        }
        
        Vector3 forwardVelocity = Vector3.Project(velocity, forwardVec);
        // Only motion across the blade counts; pushing or pulling along the stab axis never adds
        // drag distance.
        Vector3 lateralVelocity = velocity - forwardVelocity;
        float lateralSpeed = lateralVelocity.magnitude;

        // If dragging sideways with sufficient force, accumulate distance
        if (lateralSpeed >= LateralDragThreshold)
        {
            // Distance is speed times tick, e.g. 0.6 m/s over 0.02 s adds 0.012 m, so a 0.18 m
            // tear needs about 15 ticks at that speed.
            float distanceTraveled = lateralSpeed * Time.fixedDeltaTime;
            m_accumulatedLateralDrag += distanceTraveled;

            // Feed continuous, low-intensity haptic friction feedback
            DispatchDirectHaptics(60.0f, 0.45f);

            // Deal continuous, pulsing flesh-cutting damage
            Damage dragDamage = new Damage
            {
                Class = Damage.DamageClass.Melee,
                point = jointedLink.transform.position,
                hitNormal = -lateralVelocity.normalized,
                strikeDir = lateralVelocity.normalized,
                damageSize = 0.03f,
                Source_IFF = GM.CurrentPlayerBody.GetPlayerIFF(),
                Dam_Cutting = ContinuousDragDamagePerSecond * Time.fixedDeltaTime,
                Dam_TotalKinetic = ContinuousDragDamagePerSecond * Time.fixedDeltaTime
            };
            // Per-tick damage scales with fixedDeltaTime, so the damage per second stays the same
            // at any physics rate.
            jointedLink.Damage(dragDamage);

            // Play continuous drag slice audio SFX
            if (AudioCutFlesh != null)
            {
                SM.PlayGenericSound(AudioCutFlesh, transform.position);
            }

            if (EnableDebugLogging)
            {
                Debug.Log("[MeleeImprovement] Lateral drag progressing: " + m_accumulatedLateralDrag.ToString("F3") + " / " + LateralDragDistanceToTear.ToString("F3") + "m");
            }

            // Check if cutting has completed to tearing distance threshold!
            if (m_accumulatedLateralDrag >= LateralDragDistanceToTear)
            {
                // Runs in the same tick that crosses the threshold; the tear resets drag state
                // itself.
                ExecuteTearApart(jointedLink, lateralVelocity);
            }
        }
    }

    private void ExecuteTearApart(SosigLink link, Vector3 tearDirection)
    {
        if (EnableDebugLogging)
        {
            // Order matters below: damage is dealt before severing or exploding, and the weapon is
            // de-jointed last so the link is still reachable.
            Debug.Log("[MeleeImprovement] Drag reached terminal distance. Tearing SosigLink apart.");
        }

        // Get approximate blade point
        Vector3 cutPoint = transform.position;
        if (m_physObj.MP.EndPoint != null)
        {
            cutPoint = m_physObj.MP.EndPoint.position;
        }

        // Spawn native mustard burst at tear location using .S property
        if (link.S != null)
        {
            // The burst is spawned before the damage call, while the link still belongs to its
            // Sosig.
            link.S.SpawnLargeMustardBurst(cutPoint, tearDirection);
        }

        // Apply high structural lethal damage to dismember or cut joint
        Damage lethalTear = new Damage
        {
            Class = Damage.DamageClass.Melee,
            point = cutPoint,
            hitNormal = -tearDirection.normalized,
            strikeDir = tearDirection.normalized,
            damageSize = 0.05f,
            Source_IFF = GM.CurrentPlayerBody.GetPlayerIFF(),
            Dam_Cutting = 600.0f, // Surpasses 500 flesh wall limit comfortably
            Dam_TotalKinetic = 600.0f
        };
        link.Damage(lethalTear);

        // A joint is severed only when one exists and the Sosig allows it; otherwise the link
        // explodes so the blade still comes free.
        if (link.J != null && link.S != null && link.S.CanBeSevered)
        {
            link.SeverJoint(Damage.DamageClass.Melee, false);
        }
        else
        {
            // Trigger native burst explosion to physically separate from handle
            link.LinkExplodes(Damage.DamageClass.Melee);
        }

        // Dejoint weapon cleanly from body
        m_physObj.MP.DeJoint();
        
        // Reset drag state and play cutting out SFX
        m_accumulatedLateralDrag = 0.0f;
        // Cleared here as well as on the next tick, so a later stab into the same link starts
        // again from zero.
        m_lastEmbeddedLink = null;
        
        if (AudioTearOut != null)
        {
            SM.PlayGenericSound(AudioTearOut, cutPoint);
        }

        // Heavy haptic burst on complete tear apart
        DispatchDirectHaptics(130.0f, 0.95f);
        // A tear gets a longer pause than a normal hit, 1.5× HitStopDuration, e.g. 0.075 s by
        // default.
        TriggerHitStop(HitStopDuration * 1.5f);
    }

    private void UpdateStabAssistProbe()
    {
        // Assist only runs before a stab lands; once jointed, drag handling takes over.
        if (m_physObj.MP == null || !m_physObj.MP.CanNewStab || m_physObj.MP.IsJointedToObject)
        {
            return;
        }

        Transform tipPoint = transform;
        if (m_physObj.MP.EndPoint != null)
        {
            tipPoint = m_physObj.MP.EndPoint;
        }

        Vector3 baseForward = tipPoint.forward;
        if (m_physObj.MP.StabDirection != null)
        {
            baseForward = m_physObj.MP.StabDirection.forward;
        }

        Vector3 handVelocity = m_physObj.GetHandVelWorld();
        // Signed speed along the stab axis; moving backwards gives a negative value and never
        // triggers the assist.
        float forwardSpeed = Vector3.Dot(handVelocity, baseForward);

        if (forwardSpeed >= StabAssistMinSpeed)
        {
            // Cast local forward probe to find sosig links ahead of the blade tip!
            bool hitDetected = Physics.SphereCast(
                tipPoint.position, 
                StabAssistProbeRadius, 
                baseForward, 
                out m_tipProbeHit, 
                StabAssistProbeDistance, 
                -1, // All layers to ensure capture
                QueryTriggerInteraction.Ignore
            );

            if (hitDetected && m_tipProbeHit.collider != null && m_tipProbeHit.collider.attachedRigidbody != null)
            {
                SosigLink targetLink = m_tipProbeHit.collider.attachedRigidbody.gameObject.GetComponent<SosigLink>();
                if (targetLink != null)
                {
                    // Steer the blade's velocity toward the stab direction instead of zeroing it
                    if (m_cachedRB != null && m_cachedRB.velocity.magnitude > 0.1f)
                    {
                        // Blends toward the forward-only velocity instead of setting it, so
                        // sideways motion fades over a few ticks; at 0.02 s the factor is 0.3 per
                        // tick.
                        m_cachedRB.velocity = Vector3.Lerp(m_cachedRB.velocity, baseForward * forwardSpeed, Time.fixedDeltaTime * 15.0f);
                    }
                }
            }
        }
    }

    public void OnCollisionEnter(Collision col)
    {
        // Unlike FixedUpdate, this has no null check on m_physObj, so it depends on Awake having
        // found it.
        if (col == null || col.contacts.Length == 0 || !m_physObj.IsHeld)
        {
            return;
        }

        float impactSpeed = col.relativeVelocity.magnitude;

        // Debounce: Low-energy collisions do not trigger hit-stops or haptics
        if (impactSpeed < 0.35f)
        {
            // Below 0.35 m/s the hit gets no pause, haptics or bonus damage.
            return;
        }

        // Trigger the impact hit-stop
        TriggerHitStop(HitStopDuration);

        // Retrieve IFVRDamageable target component
        IFVRDamageable targetDamageable = null;
        if (col.collider != null)
        {
            // The collider's own object is checked first, then the object that owns its Rigidbody.
            targetDamageable = col.collider.gameObject.GetComponent<IFVRDamageable>();
            if (targetDamageable == null && col.collider.attachedRigidbody != null)
            {
                targetDamageable = col.collider.attachedRigidbody.gameObject.GetComponent<IFVRDamageable>();
            }
        }

        // Retrieve direct flesh/sosig link component
        SosigLink targetSosigLink = null;
        if (col.collider != null && col.collider.attachedRigidbody != null)
        {
            targetSosigLink = col.collider.attachedRigidbody.gameObject.GetComponent<SosigLink>();
        }

        // Check MeleeParams base damage class to evaluate if it is a blunt weapon
        bool isBluntWeapon = false;
        if (m_physObj.MP != null)
        {
            // A weapon is blunt only when the blunt share x is strictly greater than both y and z;
            // ties count as edged.
            if (m_physObj.MP.BaseDamageBCP.x > m_physObj.MP.BaseDamageBCP.y &&
                m_physObj.MP.BaseDamageBCP.x > m_physObj.MP.BaseDamageBCP.z)
            {
                isBluntWeapon = true;
            }
        }

        if (isBluntWeapon)
        {
            // Heavy blunt / bludgeoning haptic burst: low frequency
            DispatchDirectHaptics(55.0f, 0.95f);

            if (AudioBluntImpact != null)
            {
                SM.PlayGenericSound(AudioBluntImpact, col.contacts[0].point);
            }

            // Apply custom additive Dam_Blunt damage on top of the base weapon impulse
            if (targetDamageable != null && targetSosigLink != null)
            {
                // Bonus is multiplied by speed × 0.4 clamped to 0.5–2.5, e.g. 3 m/s gives 1.2 ×
                // 120 = 144.
                Damage bluntDamage = new Damage
                {
                    Class = Damage.DamageClass.Melee,
                    point = col.contacts[0].point,
                    hitNormal = col.contacts[0].normal,
                    strikeDir = -col.relativeVelocity.normalized,
                    damageSize = 0.04f,
                    Source_IFF = GM.CurrentPlayerBody.GetPlayerIFF(),
                    Dam_Blunt = BluntImpactBonus * Mathf.Clamp(impactSpeed * 0.4f, 0.5f, 2.5f),
                    Dam_TotalKinetic = BluntImpactBonus * Mathf.Clamp(impactSpeed * 0.4f, 0.5f, 2.5f)
                };
                targetDamageable.Damage(bluntDamage);

                // Blunt stagger/knockback for Sosig targets
                if (targetSosigLink.S != null && impactSpeed > 2.0f)
                {
                    // Only hits faster than 2 m/s stagger the Sosig, so light taps deal bonus
                    // damage without a stagger.
                    targetSosigLink.S.Stagger(0.6f);
                }
            }
        }
        else
        {
            // Sharp Edge Strike: High frequency crisp haptic pulse
            DispatchDirectHaptics(150.0f, 0.9f);

            // Sharp edge alignment check: calculate dot product between cutting edge direction and impact direction
            if (m_physObj.MP != null && targetDamageable != null && targetSosigLink != null)
            {
                Vector3 cuttingEdgeDir = transform.forward;
                // The first HighDamageVectors entry is taken as the edge direction; without it,
                // the object's forward is used.
                if (m_physObj.MP.HighDamageVectors != null && m_physObj.MP.HighDamageVectors.Count > 0 && m_physObj.MP.HighDamageVectors[0] != null)
                {
                    cuttingEdgeDir = m_physObj.MP.HighDamageVectors[0].forward;
                }

                Vector3 impactDir = -col.relativeVelocity.normalized;
                // Negative alignment, where the strike runs against the edge, becomes zero, which
                // never reaches the 0.65 cutoff.
                float alignment = Mathf.Max(0.0f, Vector3.Dot(cuttingEdgeDir, impactDir));

                // If strike alignment is highly aligned with the cutting edge (dot > 0.65), boost cutting damage significantly!
                // This easily overcome Sosig's 500-integrity flesh threshold.
                if (alignment >= 0.65f)
                {
                    // E.g. alignment 0.8 at 4 m/s: 350 × 0.8 × clamp(1.4) = 392 cutting damage.
                    Damage cuttingDamage = new Damage
                    {
                        Class = Damage.DamageClass.Melee,
                        point = col.contacts[0].point,
                        hitNormal = col.contacts[0].normal,
                        strikeDir = impactDir,
                        edgeNormal = cuttingEdgeDir,
                        damageSize = 0.03f,
                        Source_IFF = GM.CurrentPlayerBody.GetPlayerIFF(),
                        Dam_Cutting = EdgeAlignmentDamageBonus * alignment * Mathf.Clamp(impactSpeed * 0.35f, 0.5f, 2.0f),
                        Dam_TotalKinetic = EdgeAlignmentDamageBonus * alignment * Mathf.Clamp(impactSpeed * 0.35f, 0.5f, 2.0f)
                    };
                    targetDamageable.Damage(cuttingDamage);

                    if (AudioCutFlesh != null)
                    {
                        SM.PlayGenericSound(AudioCutFlesh, col.contacts[0].point);
                    }
                }
            }
        }
    }

    // Physically alters Rigidbody momentum for a clean suspension micro-pause
    public void TriggerHitStop(float duration)
    {
        // Each new hit replaces the timer instead of adding to it, so rapid hits never stretch the
        // pause.
        m_hitStopTimer = duration;
        m_isHitStopActive = true;

        // Dampen velocities directly on Rigidbody during impact
        if (m_cachedRB != null)
        {
            // Scales current momentum once per trigger; at 0.35 a hit keeps 35% of the velocity.
            m_cachedRB.velocity = m_cachedRB.velocity * HitStopDamping;
            m_cachedRB.angularVelocity = m_cachedRB.angularVelocity * HitStopDamping;
        }

        if (EnableDebugLogging)
        {
            Debug.Log("[MeleeImprovement] Hit-stop triggered.");
        }
    }

    // Sends direct, frequency-modulated haptics to the VR controller!
    private void DispatchDirectHaptics(float frequency, float amplitude)
    {
        // Nothing happens when the object is not held by a hand.
        if (m_physObj.m_hand == null)
        {
            return;
        }

        FVRViveHand hand = m_physObj.m_hand;
        if (hand.Vibration != null)
        {
            // Each pulse lasts one physics tick, so a continuous buzz needs a call every tick, as
            // drag does.
            hand.Vibration.Execute(
                0.0f, // Delay
                Time.fixedDeltaTime, // Duration matches tick
                frequency, // Haptic frequency
                amplitude, // Haptic amplitude
                hand.HandSource // Native mapping
            );
        }
    }
}
