// The host's scene parts that the example and the tests both build: an enemy link as the game
// spawns it, and a collision with it as the physics engine reports it.
using FistVR;
using UnityEngine;

public static class Scene
{
    public static SosigLink Link(string name, Vector3 position)
    {
        GameObject go = new GameObject(name);
        go.transform.position = position;
        go.AddComponent<Rigidbody>();
        go.AddComponent<SphereCollider>().radius = 0.05f;
        SosigLink link = go.AddComponent<SosigLink>();
        link.S = go.AddComponent<Sosig>();
        link.J = go.AddComponent<Joint>();
        return link;
    }

    public static Collision Hit(SosigLink link, Vector3 relativeVelocity) => new Collision
    {
        relativeVelocity = relativeVelocity,
        contacts = new[] { new ContactPoint { point = link.transform.position, normal = new Vector3(0, 0, -1) } },
        collider = link.GetComponent<Collider>()
    };
}
