// Plain stand-in for the game's API that the scripts call. Each call prints one line saying what
// happened, and keeps what the tests check where they can read it.
using System.Collections.Generic;
using UnityEngine;

namespace FistVR
{
    public class AudioEvent
    {
        public string Name = "sound";
    }

    public static class SM
    {
        public static void PlayGenericSound(AudioEvent audioEvent, Vector3 position)
        {
            Debug.Log("[SM] played " + audioEvent.Name + " at " + position);
        }
    }

    public class PlayerBody
    {
        public int IFF = 0;
        public int GetPlayerIFF() => IFF;
    }

    public static class GM
    {
        public static PlayerBody CurrentPlayerBody = new PlayerBody();
    }

    public class HandVibration
    {
        public float LastFrequency;

        public void Execute(float delay, float duration, float frequency, float amplitude, string source)
        {
            LastFrequency = frequency;
            Debug.Log($"[Haptics] {source} pulse {frequency:F0} Hz x {amplitude:F2} for {duration:F3} s");
        }
    }

    public class FVRViveHand
    {
        public string HandSource = "RightHand";
        public HandVibration Vibration = new HandVibration();
        public Vector3 Velocity;
    }

    public class MeleeParams
    {
        public bool IsMeleeWeapon;
        public bool CanNewStab;
        public float StabAngularThreshold;
        public float StabVelocityRequirement;
        public Transform StabDirection;
        public Transform EndPoint;
        public Vector3 BaseDamageBCP;
        public List<Transform> HighDamageVectors = new List<Transform>();
        // What the blade is jointed into, a SosigLink or anything else; null when free.
        public object JointedTo;

        public bool IsJointedToObject => JointedTo != null;
        public SosigLink GetStabLink() => JointedTo as SosigLink;

        public void DeJoint()
        {
            Debug.Log("[MeleeParams] de-jointed from " + JointedTo);
            JointedTo = null;
        }
    }

    public class FVRPhysicalObject : MonoBehaviour
    {
        public float MoveIntensity = 1f;
        public float RotIntensity = 1f;
        public MeleeParams MP;
        public FVRViveHand m_hand;

        public bool IsHeld => m_hand != null;
        public Vector3 GetHandVelWorld() => m_hand == null ? Vector3.zero : m_hand.Velocity;
    }

    public class FVRFireArm : FVRPhysicalObject
    {
        public bool HasActiveShoulderStock;
        public Transform StockPos;
    }

    public class Attachment
    {
        // The mount the attachment sits on; null while not mounted.
        public Transform curMount;
    }

    public class AttachableStock : MonoBehaviour
    {
        public Attachment Attachment = new Attachment();
    }

    public class Damage
    {
        public enum DamageClass { Melee }

        public DamageClass Class;
        public Vector3 point, hitNormal, strikeDir, edgeNormal;
        public float damageSize;
        public int Source_IFF;
        public float Dam_Cutting, Dam_Blunt, Dam_TotalKinetic;
    }

    public interface IFVRDamageable
    {
        void Damage(Damage d);
    }

    public class Sosig : MonoBehaviour
    {
        public bool CanBeSevered = true;
        public int MustardBursts;
        public float StaggeredFor;

        public void SpawnLargeMustardBurst(Vector3 point, Vector3 direction)
        {
            MustardBursts++;
            Debug.Log("[Sosig] mustard burst at " + point + " toward " + direction);
        }

        public void Stagger(float seconds)
        {
            StaggeredFor = seconds;
            Debug.Log($"[Sosig] staggered for {seconds:F2} s");
        }
    }

    public class SosigLink : MonoBehaviour, IFVRDamageable
    {
        public Sosig S;
        public Joint J;
        public List<Damage> DamageTaken = new List<Damage>();
        public bool Severed, Exploded;

        public void Damage(Damage d)
        {
            DamageTaken.Add(d);
            Debug.Log($"[SosigLink {gameObject.name}] {d.Class} damage: cutting {d.Dam_Cutting:F1}, blunt {d.Dam_Blunt:F1}, kinetic {d.Dam_TotalKinetic:F1}");
        }

        public void SeverJoint(Damage.DamageClass damageClass, bool isPullApart)
        {
            J = null;
            Severed = true;
            Debug.Log($"[SosigLink {gameObject.name}] joint severed by {damageClass}");
        }

        public void LinkExplodes(Damage.DamageClass damageClass)
        {
            Exploded = true;
            Debug.Log($"[SosigLink {gameObject.name}] exploded by {damageClass}");
        }
    }
}
