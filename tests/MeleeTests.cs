/*
 * Drives the melee script on one held blade per test, as the host would: the constructor builds
 * the weapon, Improve adds the script, OnCollisionEnter receives hand-built collisions and Tick
 * sends FixedUpdate. The checks read what the FistVR and UnityEngine classes record: damage
 * entries and stagger time on links, sever and explode flags, the hand's last vibration frequency,
 * rigidbody velocity and hold intensities. xUnit makes a new instance per test, so each starts
 * with a fresh weapon and hand, but every link any test creates stays in the static collider list
 * that Physics.SphereCast searches.
 */
using System;
using System.IO;
using System.Linq;
using FistVR;
using UnityEngine;
using Xunit;

public class MeleeTests
{
    private readonly FVRPhysicalObject m_weapon;
    private readonly Rigidbody m_rb;
    private readonly FVRViveHand m_hand = new FVRViveHand();

    /// <summary>
    /// The script is not added here, so a test can change MP before Awake runs inside Improve; the
    /// thresholds 10 and 2 differ from the values Awake is expected to set.
    /// </summary>
    public MeleeTests()
    {
        GameObject go = new GameObject("blade");
        m_weapon = go.AddComponent<FVRPhysicalObject>();
        m_weapon.MP = new MeleeParams { IsMeleeWeapon = true, CanNewStab = true, StabAngularThreshold = 10f, StabVelocityRequirement = 2f };
        m_weapon.m_hand = m_hand;
        m_rb = go.AddComponent<Rigidbody>();
    }

    private MeleeImprovement Improve() => m_weapon.gameObject.AddComponent<MeleeImprovement>();

    /// <summary>
    /// One FixedUpdate per pass; with Time.fixedDeltaTime at 0.02, twenty ticks cover 0.4 s.
    /// </summary>
    private void Tick(int count = 1)
    {
        for (int i = 0; i < count; i++)
        {
            m_weapon.gameObject.SendMessage("FixedUpdate");
        }
    }

    /// <summary>
    /// JointedTo is set after the script exists, as if the blade had just stuck in the link.
    /// </summary>
    private SosigLink ImproveJointedInto(SosigLink link)
    {
        Improve();
        m_weapon.MP.JointedTo = link;
        return link;
    }

    [Fact]
    public void AwakeTunesStabThresholdsOnlyWhenWeaponCanStab()
    {
        Improve();
        Assert.Equal(45f, m_weapon.MP.StabAngularThreshold);
        Assert.Equal(0.6f, m_weapon.MP.StabVelocityRequirement);

        // CanNewStab stays false, so Awake must leave the threshold at 10.
        MeleeParams cannotStab = new MeleeParams { IsMeleeWeapon = true, StabAngularThreshold = 10f };
        GameObject club = new GameObject("club");
        club.AddComponent<FVRPhysicalObject>().MP = cannotStab;
        club.AddComponent<MeleeImprovement>();
        Assert.Equal(10f, cannotStab.StabAngularThreshold);
    }

    [Fact]
    public void AwakeWithoutPhysicalObjectLogsErrorAndDisables()
    {
        // Debug.LogError writes to Console here, so output is captured; the finally restores the
        // console even if the assert fails, and the text is checked only after that.
        TextWriter console = Console.Out;
        StringWriter output = new StringWriter();
        Console.SetOut(output);
        try
        {
            // The object has no FVRPhysicalObject for Awake to find.
            MeleeImprovement melee = new GameObject("empty").AddComponent<MeleeImprovement>();
            Assert.False(melee.enabled);
        }
        finally
        {
            Console.SetOut(console);
        }
        Assert.Contains("ERROR: [MeleeImprovement] Missing mandatory FVRPhysicalObject", output.ToString());
    }

    [Fact]
    public void HitStopDampsHoldsAndRecovers()
    {
        MeleeImprovement melee = Improve();
        SosigLink wall = Scene.Link("link", new Vector3(5, 0, 0));
        m_rb.velocity = new Vector3(2, 0, 0);

        // A relative speed of 0.3 is expected to leave the velocity alone, while 0.4 cuts x from 2
        // to 0.7, a factor of 0.35.
        melee.OnCollisionEnter(Scene.Hit(wall, new Vector3(0, 0, -0.3f)));
        Assert.Equal(2f, m_rb.velocity.x);

        melee.OnCollisionEnter(Scene.Hit(wall, new Vector3(0, 0, -0.4f)));
        Assert.Equal(0.7f, m_rb.velocity.x, 4);
        // The intensities hold at 0.15 for three ticks, start rising on the fourth and are back at
        // exactly 1 within twenty more.
        Tick(3);
        Assert.Equal(0.15f, m_weapon.MoveIntensity);
        Assert.Equal(0.15f, m_weapon.RotIntensity);
        Tick();
        Assert.InRange(m_weapon.MoveIntensity, 0.16f, 0.99f);
        Tick(20);
        Assert.Equal(1f, m_weapon.MoveIntensity);
        Assert.Equal(1f, m_weapon.RotIntensity);
    }

    [Fact]
    public void SidewaysDragCutsThenTearsLinkOut()
    {
        // The blade sits at the origin facing +z (the default forward), the link 0.5 ahead; the
        // hand's x part of 1 is the sideways drag.
        SosigLink link = ImproveJointedInto(Scene.Link("link", new Vector3(0, 0, 0.5f)));
        m_hand.Velocity = new Vector3(1, 0, 0.5f);

        // The first tick deals 1.6 cutting with a 60 Hz pulse; within twenty more the last hit is
        // 600, with one mustard burst, the joint severed rather than exploded, the blade free and
        // the pulse at 130 Hz.
        Tick();
        Assert.Equal(1.6f, link.DamageTaken.Single().Dam_Cutting, 4);
        Assert.Equal(60f, m_hand.Vibration.LastFrequency);

        Tick(20);
        Assert.Equal(600f, link.DamageTaken.Last().Dam_Cutting);
        Assert.Equal(1, link.S.MustardBursts);
        Assert.True(link.Severed);
        Assert.False(link.Exploded);
        Assert.False(m_weapon.MP.IsJointedToObject);
        Assert.Equal(130f, m_hand.Vibration.LastFrequency);
    }

    [Fact]
    public void DragAlongAxisOrInterruptedByLettingGoDoesNotTear()
    {
        SosigLink link = ImproveJointedInto(Scene.Link("link", new Vector3(0, 0, 0.5f)));
        // Motion only along the blade's forward adds no damage in twenty ticks.
        m_hand.Velocity = new Vector3(0, 0, 2);
        Tick(20);
        Assert.Empty(link.DamageTaken);

        // Six held ticks, one with the hand gone (IsHeld false, hand velocity zero), then six
        // more: twelve entries, one per held tick, and the blade still jointed.
        m_hand.Velocity = new Vector3(1, 0, 0);
        Tick(6);
        m_weapon.m_hand = null;
        Tick();
        m_weapon.m_hand = m_hand;
        Tick(6);
        Assert.Equal(12, link.DamageTaken.Count);
        Assert.True(m_weapon.MP.IsJointedToObject);
    }

    [Fact]
    public void TearExplodesLinkWithoutJointOrWhenSosigCannotBeSevered()
    {
        // Both links share one spot and JointedTo is set anew for each; with no joint, or with
        // severing forbidden, the tear is expected to explode the link instead.
        Improve();
        SosigLink noJoint = Scene.Link("link", new Vector3(0, 0, 0.5f));
        noJoint.J = null;
        SosigLink unseverable = Scene.Link("link", new Vector3(0, 0, 0.5f));
        unseverable.S.CanBeSevered = false;
        m_hand.Velocity = new Vector3(1, 0, 0);
        foreach (SosigLink link in new[] { noJoint, unseverable })
        {
            m_weapon.MP.JointedTo = link;
            Tick(20);
            Assert.True(link.Exploded);
            Assert.False(link.Severed);
        }
    }

    [Fact]
    public void StabAssistSteersOnlyWithLinkAhead()
    {
        Improve();
        // x = 10 keeps the blade clear of links other tests leave near x = 0 and 5 in the shared
        // collider list, so the first tick has nothing ahead and x stays 0.3.
        m_weapon.transform.position = new Vector3(10, 0, 0);
        m_hand.Velocity = new Vector3(0.3f, 0, 1.5f);
        m_rb.velocity = m_hand.Velocity;
        Tick();
        Assert.Equal(0.3f, m_rb.velocity.x);

        // With a link 0.12 ahead on the blade's forward, the sideways 0.3 drops to 0.21 (a factor
        // of 0.7) while the forward 1.5 is kept.
        Scene.Link("link", new Vector3(10, 0, 0.12f));
        Tick();
        Assert.Equal(0.21f, m_rb.velocity.x, 4);
        Assert.Equal(1.5f, m_rb.velocity.z, 4);
    }

    [Fact]
    public void BluntStrikeAddsSpeedScaledDamageAndStaggersWhenFast()
    {
        // Doubling the strike speed from 1.5 to 3 m/s doubles the expected blunt damage from 72 to
        // 144; only the faster strike staggers, for 0.6 s, with a 55 Hz pulse.
        m_weapon.MP.BaseDamageBCP = new Vector3(1, 0.2f, 0.2f);
        MeleeImprovement melee = Improve();
        SosigLink link = Scene.Link("link", new Vector3(0, 0, 0.5f));

        melee.OnCollisionEnter(Scene.Hit(link, new Vector3(-1.5f, 0, 0)));
        Assert.Equal(72f, link.DamageTaken.Last().Dam_Blunt, 3);
        Assert.Equal(0f, link.S.StaggeredFor);

        melee.OnCollisionEnter(Scene.Hit(link, new Vector3(-3, 0, 0)));
        Assert.Equal(144f, link.DamageTaken.Last().Dam_Blunt, 3);
        Assert.Equal(0.6f, link.S.StaggeredFor);
        Assert.Equal(55f, m_hand.Vibration.LastFrequency);
    }

    [Fact]
    public void EdgeStrikeAddsCuttingDamageOnlyWhenAligned()
    {
        // The edge's forward (0, 0.6, 0.8) is a unit vector with no x part: the strike along x is
        // perpendicular to it and adds no damage entry, only a 150 Hz pulse, while the strike
        // along z meets it at a cosine of 0.8 and deals 392 cutting.
        m_weapon.MP.BaseDamageBCP = new Vector3(1, 1, 0);
        GameObject edge = new GameObject("edge");
        edge.transform.forward = new Vector3(0, 0.6f, 0.8f);
        m_weapon.MP.HighDamageVectors.Add(edge.transform);
        MeleeImprovement melee = Improve();
        SosigLink link = Scene.Link("link", new Vector3(0, 0, 0.5f));

        melee.OnCollisionEnter(Scene.Hit(link, new Vector3(-4, 0, 0)));
        Assert.Empty(link.DamageTaken);
        Assert.Equal(150f, m_hand.Vibration.LastFrequency);

        melee.OnCollisionEnter(Scene.Hit(link, new Vector3(0, 0, -4)));
        Assert.Equal(392f, link.DamageTaken.Single().Dam_Cutting, 2);
    }
}
