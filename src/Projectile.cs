using System.Linq;
using UnityEngine;

/// <summary>
/// A shot arrow: flies under gravity from its start velocity, hurts the first human it hits other
/// than the shooter, sticks in whatever it hits and is removed after 10 seconds.
/// </summary>
public class Projectile : MonoBehaviour
{
    private Vector3 velocity;
    private float damage;
    private HumanAI thrower;
    private bool stuck;

    public void Init(Vector3 velocity, float damage, HumanAI thrower)
    {
        this.velocity = velocity;
        this.damage = damage;
        this.thrower = thrower;
        transform.rotation = Quaternion.LookRotation(velocity);
        Destroy(gameObject, 10f);
    }

    private void Update()
    {
        if (stuck)
        {
            return;
        }
        // Unity's default gravity; the shooter's aim adds lift for exactly this drop.
        velocity += Vector3.up * (-9.81f * Time.deltaTime);
        Vector3 step = velocity * Time.deltaTime;
        Transform throwerTransform = thrower.GetGameObject().transform;
        RaycastHit[] hits = Physics.RaycastAll(transform.position, step.normalized, step.magnitude)
            .Where(x => x.collider.transform.root != throwerTransform).OrderBy(x => x.distance).ToArray();
        if (hits.Length == 0)
        {
            transform.position += step;
            transform.rotation = Quaternion.LookRotation(velocity);
            return;
        }

        RaycastHit hit = hits[0];
        transform.position = hit.point;
        transform.SetParent(hit.collider.transform);
        stuck = true;
        HumanMonoBehaviour victim = hit.collider.transform.root.GetComponent<HumanMonoBehaviour>();
        if (victim != null && victim.human.alive)
        {
            victim.human.GetAttacked(thrower, damage);
        }
    }
}
