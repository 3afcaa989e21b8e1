/*
 * Explodes when its trigger meets an object that has an IDamageable in its parents, or whose root
 * holds an active child named "Ball". It spawns an explosion effect that is destroyed after
 * _explLifeTime, damages the IDamageable if there is one, then destroys itself.
 */
using Core.Utilitys;
using UnityEngine;

public class Bomb : MonoBehaviour
{
    [SerializeField]
    private GameObject _explPref;
    [SerializeField]
    private float _damage = 20f;
    [SerializeField]
    private float _explLifeTime = 3f;

    private void OnTriggerEnter(Collider c)
    {
        var d = c.GetComponentInParent<IDamageable>();
        Transform ball = c.transform.root.FindChild("Ball");
        if ((d == null) &&
           (ball == null || !ball.gameObject.activeSelf))
            return;
        Destroy(Instantiate(_explPref, transform.position, transform.rotation), _explLifeTime);
        if (d != null)
            d.Damage(_damage);
        Destroy(gameObject);
    }
}
