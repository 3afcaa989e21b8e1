/*
 * A floating pickup that bobs and sways around the pose it had at Start. It heals a moving tank
 * that touches it, plays its sound through that tank, then hides itself and reappears after
 * _rebornTime.
 */
using UnityEngine;

public class Healer : MonoBehaviour
{
    private Vector3 _startPosition;
    private Quaternion _startRotation;
    private Transform _selfTrans;
    private AudioSource _audioSource;

    [SerializeField]
    private float _rebornTime = 5f;
    [SerializeField]
    private byte _addingHealth = 20;

    [SerializeField]
    private float _heightAmplitude = 0.2f;
    [SerializeField]
    private float _heightSpeed = 3f;
    [SerializeField]
    private float _rotationAmplitude = 180f;
    [SerializeField]
    private float _rotationSpeed = 0.5f;

    private void Start()
    {
        _audioSource = GetComponent<AudioSource>();
        _selfTrans = transform;
        // Captured only once, because Start does not run again when the object is reactivated, so
        // the bobbing stays centred on the original pose.
        _startPosition = _selfTrans.position;
        _startRotation = _selfTrans.rotation;
    }

    private void Update()
    {
        _selfTrans.position = _startPosition + Vector3.up * Mathf.Sin(Time.time * _heightSpeed) * _heightAmplitude;
        _selfTrans.rotation = _startRotation * Quaternion.Euler(Vector3.up * Mathf.Sin(Time.time * _rotationSpeed) * _rotationAmplitude);
    }

    private void OnTriggerEnter(Collider collider)
    {
        var tank = collider.GetComponentInParent<TankMain_Scr>();

        if (tank == null)
            return;

        if (tank.GetMove()) 
        {
            // Negative damage heals: the byte value 20 becomes -20 as an int.
            tank.Damage(-_addingHealth);
        }
        // The sound plays and the pickup vanishes even when the tank is not moving and gets no
        // health.
        tank.PlayAudio(_audioSource.clip);
        Getting();
    }

    private void Getting()
    {
        Invoke("Active", _rebornTime);
        gameObject.SetActive(false);
    }

    private void Active()
    {
        gameObject.SetActive(true);
    }
}
