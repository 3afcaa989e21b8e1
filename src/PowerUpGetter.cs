/*
 * A floating pickup, animated around its start pose like Healer, that gives a moving tank a random
 * power-up number. It updates the on-screen buttons when that tank is the player's, plays its
 * sound through the tank, then hides and reappears after _rebornTime. Start looks up
 * PowerUpManager on the object tagged "GameController", so that object must exist in the scene.
 */
using UnityEngine;

public class PowerUpGetter : MonoBehaviour
{
    private Vector3 _startPosition;
    private Quaternion _startRotation;
    private Transform _selfTrans;
    private PowerUpManager _powerUpManager;
    private AudioSource _audioSource;

    [SerializeField]
    private float _rebornTime = 5f;
    [SerializeField]
    private byte _powerUpsNum = 4;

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
        _startPosition = _selfTrans.position;
        _startRotation = _selfTrans.rotation;
        _powerUpManager = GameObject.FindGameObjectWithTag("GameController").GetComponent<PowerUpManager>();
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
            // Integer Random.Range excludes its maximum, so with _powerUpsNum at 4 this gives 1 to
            // 4.
            var powerUpNum = (byte)Random.Range(1, _powerUpsNum + 1);
            tank.SetPowerUp(powerUpNum);
            if (tank.GetPlayer())
            {
                // Only a pickup by the player's tank changes the on-screen buttons.
                _powerUpManager.SetNewPowerUp(powerUpNum);
            }
        }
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
