// Plays the host's part for both scripts through the stand-ins in stubs/: creates the objects as
// the game would, gives the engine's ticks and plays the physics engine's collisions.
using System;
using FistVR;
using UnityEngine;

// 1. A firearm loses its shoulder stock registration and gets it back.
FVRFireArm rifle = new GameObject("rifle").AddComponent<FVRFireArm>();
rifle.HasActiveShoulderStock = true;
rifle.StockPos = new GameObject("StockPos").transform;
rifle.StockPos.SetParent(rifle.transform);
// AddComponent runs the fix's Awake at once, so it is added while the rifle still has its stock;
// the stock-fix tests likewise keep the original StockPos and expect that same Transform back.
rifle.gameObject.AddComponent<AttachableStockFix>();
// Clearing both fields plays the game dropping the stock registration; each SendMessage("Update")
// is one frame.
rifle.HasActiveShoulderStock = false;
rifle.StockPos = null;
rifle.gameObject.SendMessage("Update");
Console.WriteLine($"Stock lost, after Update: active {rifle.HasActiveShoulderStock}, StockPos {rifle.StockPos?.gameObject.name}");

// A stock attachment parented under the rifle with curMount set counts as mounted, and the
// stock-fix tests expect HasActiveShoulderStock to stay false then.
GameObject stockAttachment = new GameObject("stock attachment");
stockAttachment.transform.SetParent(rifle.transform);
stockAttachment.AddComponent<AttachableStock>().Attachment.curMount = rifle.transform;
rifle.HasActiveShoulderStock = false;
rifle.gameObject.SendMessage("Update");
Console.WriteLine($"Stock lost with a mounted stock attachment, after Update: active {rifle.HasActiveShoulderStock}");

// 2. A held edged weapon in front of an enemy link.
FVRViveHand hand = new FVRViveHand();
GameObject edge = new GameObject("edge");
FVRPhysicalObject bayonet = new GameObject("bayonet").AddComponent<FVRPhysicalObject>();
// CanNewStab is set, so Awake retunes the two stab thresholds given here (the tests expect 45 and
// 0.6); the edge's Transform keeps the default forward (0, 0, 1).
bayonet.MP = new MeleeParams { IsMeleeWeapon = true, CanNewStab = true, StabAngularThreshold = 20f, StabVelocityRequirement = 1.5f, BaseDamageBCP = new Vector3(0.2f, 0.9f, 0.5f) };
bayonet.MP.HighDamageVectors.Add(edge.transform);
bayonet.m_hand = hand;
Rigidbody bayonetRB = bayonet.gameObject.AddComponent<Rigidbody>();
MeleeImprovement melee = bayonet.gameObject.AddComponent<MeleeImprovement>();
melee.AudioCutFlesh = new AudioEvent { Name = "cut flesh" };
melee.AudioTearOut = new AudioEvent { Name = "tear out" };
Console.WriteLine($"Stab thresholds after Awake: angle {bayonet.MP.StabAngularThreshold}, velocity {bayonet.MP.StabVelocityRequirement}");

// The torso sits 0.12 ahead of the bayonet along z, the blade's forward, the same layout in which
// the stab-assist test expects steering.
SosigLink torso = Scene.Link("torso", new Vector3(0, 0, 0.12f));
hand.Velocity = new Vector3(0.4f, 0, 1.5f);
// The rigidbody starts at the hand's velocity; in the stab-assist test one such tick cut a
// sideways 0.3 to 0.21 and kept the forward 1.5.
bayonetRB.velocity = hand.Velocity;
bayonet.gameObject.SendMessage("FixedUpdate");
Console.WriteLine($"Stab assist toward the link: velocity {hand.Velocity} -> {bayonetRB.velocity}");

// The relative velocity lies along the edge's forward axis, the aligned case in which the edge
// test expects cutting damage.
melee.OnCollisionEnter(Scene.Hit(torso, new Vector3(0, 0, -4)));
Console.WriteLine($"Edge strike: cutting damage {torso.DamageTaken[0].Dam_Cutting:F1}, velocity damped to {bayonetRB.velocity}");

// With the hand still, the loop prints the hit-stop recovery tick by tick; it ends only once both
// intensities are exactly 1, which the hit-stop test reaches within 24 ticks.
hand.Velocity = Vector3.zero;
int ticks = 0;
do
{
    bayonet.gameObject.SendMessage("FixedUpdate");
    ticks++;
    Console.WriteLine($"Hit-stop tick {ticks}: intensities {bayonet.MoveIntensity:F3}/{bayonet.RotIntensity:F3}");
}
while (bayonet.MoveIntensity != 1f || bayonet.RotIntensity != 1f);

// Jointing the bayonet into the torso and moving the hand sideways drags it across; the loop has
// no cap and ends only when the script de-joints the blade, as the drag test expects after a tear.
bayonet.MP.JointedTo = torso;
hand.Velocity = new Vector3(0.6f, 0, 0);
for (ticks = 0; bayonet.MP.IsJointedToObject; ticks++)
{
    bayonet.gameObject.SendMessage("FixedUpdate");
}
Console.WriteLine($"Drag: torn after {ticks} ticks, severed {torso.Severed}, jointed {bayonet.MP.IsJointedToObject}");

// 3. A held blunt weapon strikes a link at 3 m/s.
FVRPhysicalObject club = new GameObject("club").AddComponent<FVRPhysicalObject>();
club.MP = new MeleeParams { IsMeleeWeapon = true, BaseDamageBCP = new Vector3(1f, 0.1f, 0f) };
// The club is held in the left hand, so haptic lines name LeftHand; 3 m/s is the speed at which
// the blunt test expects a stagger.
club.m_hand = new FVRViveHand { HandSource = "LeftHand" };
club.gameObject.AddComponent<Rigidbody>();
MeleeImprovement clubMelee = club.gameObject.AddComponent<MeleeImprovement>();
clubMelee.AudioBluntImpact = new AudioEvent { Name = "blunt impact" };
SosigLink head = Scene.Link("head", new Vector3(2, 0, 0));
clubMelee.OnCollisionEnter(Scene.Hit(head, new Vector3(-3, 0, 0)));
Console.WriteLine($"Blunt strike: damage {head.DamageTaken[0].Dam_Blunt:F1}, staggered for {head.S.StaggeredFor} s");
