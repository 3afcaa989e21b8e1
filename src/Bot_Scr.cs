/*
 * Drives an AI tank on each physics step by writing steering and throttle into TankMain_Scr.
 * Steering eases toward _targetCheckpoint; three raycasts, straight ahead and along the two
 * forward diagonals, then override it, and a blocked centre ray cuts the throttle. The same step
 * may request a power-up, sends the tank back to its start once it has stood still too long, and
 * fires when a longer forward ray meets another tank.
 */
using System.Collections.Generic;
using UnityEngine;

public class Bot_Scr : MonoBehaviour
{
    #region Variables
    [SerializeField]
    private TankMain_Scr _mainScr;
    [SerializeField]
    private Transform _originDotTrans;
    private const float ANGLE_MOD = 60;

    [SerializeField]
    private Transform _targetCheckpoint;

    [SerializeField]
    private float _rayLenghtForward = 5;
    [SerializeField]
    private float _rayLenghtRight = 5;
    [SerializeField]
    private float _sensForward = 5;
    [SerializeField]
    private float _sensRight = 5;
    private const float MAX_STUCK_TIME = 6;
    /// <summary>
    /// Squared threshold compared against sqrMagnitude, so any speed of 0.1 or less counts as
    /// stuck.
    /// </summary>
    private readonly float STUCK_VELOCITY = 0.1f * 0.1f;
    private const float POWER_UP_TIME = 6;
    private float powerUpTimer;

    private readonly List<string> IGNORED_TAGS = new List<string> { "Track" };

    private bool _leftRay;
    private bool _forwardRay;
    private bool _rightRay;
    private Ray _ray;
    private Vector2 _moveVector;
    private float _stuckTime;
    private RaycastHit[] _hits;
    private int _incrementI;
    #endregion

    #region Accesse private fields

    public Transform GetCheckPoint()
    {
        return _targetCheckpoint;
    }

    public void SetCheckPoint(Transform targetCheckpoint)
    {
        _targetCheckpoint = targetCheckpoint;
    }

    #endregion

    private void FixedUpdate()
    {
        if (_mainScr.GetWin())
            return;

        if (_targetCheckpoint == null)
            _targetCheckpoint = GameObject.Find("CheckPoint_0").transform;

        Vector3 localTarget = transform.InverseTransformPoint(_targetCheckpoint.transform.position);
        // The checkpoint's bearing in the tank's local space, scaled so that 60 degrees maps to 1;
        // a target 30 degrees to the right gives 0.5.
        float angle = Mathf.Atan2(localTarget.x, localTarget.z) * Mathf.Rad2Deg / ANGLE_MOD;

        // Multiplying by the previous throttle cancels the turn toward the target when the last
        // step stopped for a forward obstacle.
        float angleMod = Mathf.Clamp(angle, -1f, 1f) * _moveVector.y;

        _moveVector.x = Mathf.Lerp(_moveVector.x, angleMod, Time.fixedDeltaTime * _sensRight);
        _moveVector.y = 1;

        _ray.origin = _originDotTrans.position;

        // The flags are reset here because CheckRay only ever sets them to true.
        _leftRay = _forwardRay = _rightRay = false;
        CheckRay(_originDotTrans.forward - _originDotTrans.right, ref _leftRay);
        CheckRay(_originDotTrans.forward,                                 ref _forwardRay);
        CheckRay(_originDotTrans.forward + _originDotTrans.right, ref _rightRay);

        if (Time.time - powerUpTimer > POWER_UP_TIME)
        {
            powerUpTimer = Time.time;
            // Integers from -10 to 9, so 9 of the 20 outcomes (45%) request a power-up in each
            // six-second window.
            if(Random.Range(-10, 10) > 0)
            {
                _mainScr.SetPowerUp(true);
            }
        }
        //Set Directory
        if (_leftRay)
            _moveVector.x = 1;
        else if (_rightRay)
            _moveVector.x = -1;
        // A blocked left diagonal forces full steering one way and a blocked right diagonal the
        // other, with left taking priority. A blocked centre ray sets the throttle to zero.
        if (_forwardRay)
        {
            _moveVector.y = 0;
        }
        else
        {
            _moveVector.y = 1;
        }
        //Move
        _mainScr.SetMoveVector(_moveVector.x, _moveVector.y);

        CheckStuck();
        CheckTarget();
    }

    private void CheckRay(Vector3 direction, ref bool applyThisModification)
    {
        _ray.direction = direction;
        // Uses all layers and ignores trigger colliders; all three rays use the _rayLenghtRight
        // length.
        _hits = Physics.RaycastAll(_ray, _rayLenghtRight, -1, QueryTriggerInteraction.Ignore);
        _incrementI = 0;
        while (_incrementI < _hits.Length)
        {
            if (_hits[_incrementI].transform.root != _originDotTrans.root)
                if(!IGNORED_TAGS.Contains(_hits[_incrementI].collider.tag))
                    applyThisModification = true;
            _incrementI++;
        }
    }

    private void CheckStuck()
    {
        if(_mainScr.GetRigidbody().velocity.sqrMagnitude <= STUCK_VELOCITY)
        {
            // Called from FixedUpdate, where Time.deltaTime equals the fixed step, so this adds up
            // seconds spent standing still. After more than six seconds the tank returns to its
            // start.
            _stuckTime += Time.deltaTime;
            if(_stuckTime > MAX_STUCK_TIME)
            {
                _stuckTime = 0;
                _mainScr.ReturnToStart();
            }
        }
        else
        {
            _stuckTime = 0.0f;
        }
    }

    private void CheckTarget()
    {
        // Reuses the ray origin set in FixedUpdate, so this must run after that assignment. Any
        // other tank hit within 15 units triggers a shot.
        _ray.direction = transform.forward;
        _hits = Physics.RaycastAll(_ray, 15, -1, QueryTriggerInteraction.Ignore);
        _incrementI = 0;
        while (_incrementI < _hits.Length)
        {
            if (_hits[_incrementI].transform.root != _originDotTrans.root)
                if (_hits[_incrementI].transform.root.CompareTag("Tank"))
                    _mainScr.SetShoot(true);
            _incrementI++;
        }
    }
}
