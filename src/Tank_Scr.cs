/*
 * Runs a tank in a networked race on each physics step. Locally driven tanks (_isMove) read input
 * and send a quantized snapshot of their Rigidbody over SocketConnect_Scr, both on a fixed
 * interval and on fire or power-up presses. Other tanks read the snapshot for their opponent slot
 * and ease towards it. The player's tank also runs the camera, race clock, round text and place
 * text. MasterObjectSettings multiplies by _accuracyValue and Receiving divides by it, so both
 * sides must use the same value.
 */
using System.Collections;
using System.Collections.Generic;
using Core.Race;
using UnityEngine;
using UnityEngine.UI;
using GarreZa;
using UnityStandardAssets.CrossPlatformInput;
using EVRINORMover;
using EVRINORShooting;
using Core.Utilitys;

public class Tank_Scr : TankMain_Scr
{
    private float _deltaTime;

    /// <summary>
    /// Scale used to pack floats into shorts; at 10, values keep one decimal and must lie within
    /// about ±3276.7 to fit.
    /// </summary>
    [SerializeField]
    private float _accuracyValue = 10.0f;
    /// <summary>
    /// Seconds between regular snapshots; 0.05 gives about twenty sends a second.
    /// </summary>
    [SerializeField]
    private float _timeForSend = 0.05f;
    /// <summary>
    /// Multiplies the step time to form the lerp factor for the received position and rotation.
    /// </summary>
    [SerializeField]
    private float _interpolateValue = 10.0f;

    private bool _isJump = false;

    private CameraClass _cameraClass;

    private SocketConnect_Scr.MasterObject _masterObject;

    [SerializeField]
    private byte _opponentNum;

    private Vector3 _bufferVector;
    
    /// <summary>
    /// Countdown before the race; while it is positive, FixedUpdate stops before movement, shooting
    /// and power-ups.
    /// </summary>
    [SerializeField]
    private float _timeSinceStart = 5.0f;

    [SerializeField]
    private float _timeSinceRace = 0.0f;
    [SerializeField]
    private Text textTime;

    [SerializeField]
    private Text textRound;

    private RaceManager _raceManager;
    private int _endedRounds = 0;

    public Text progressTest;

    public void SetOpponentNum(byte num)
    {
        _opponentNum = num;
    }

    // Use this for initialization
    void Start ()
   {
        if (_isPlayer)
        {
            textTime = GameObject.FindGameObjectWithTag("TimeRace").GetComponent<Text>();
            textRound = GameObject.FindGameObjectWithTag("Round").GetComponent<Text>();
            _raceManager = GameObject.FindGameObjectWithTag("RaceManager").GetComponent<RaceManager>();
            _cameraClass = new CameraClass(); // Default constructor for camera
            _cameraClass.StartSettings(transform, GameObject.FindGameObjectWithTag("MainCamera").transform);
            _cameraClass.SerializeParams(_classOfTank);
            _healtBar = GameObject.FindGameObjectWithTag("HealthBar").GetComponent<RectTransform>();
            _healtBar.localScale = new Vector3(1.0f, 1.0f, 1.0f);
        }
        if (_isMove)
        {
            _masterObject = new SocketConnect_Scr.MasterObject();
            if (_sendingEnum != null)
            {
                StopCoroutine(_sendingEnum);
            }
            _sendingEnum = SendingEnum();
            StartCoroutine(_sendingEnum);
        }
    }
    int GetPlace()
    {
        int count = 1;
        // Place is 1 plus the number of other tanks with more checkpoints, so with two tanks ahead
        // and one tied it is 3. Each entry must carry a Tank_Scr.
        foreach (KeyValuePair<byte, GameObject> player in SocketConnect_Scr._tanksDict)
        {
            if (player.Key != SocketConnect_Scr.Instance._playerID)
                if (player.Value.GetComponent<Tank_Scr>()._collideCheckPoints > _collideCheckPoints)
                    count++;
        }

        return count;
    }

    public void IndicateProgress()
    {
        if (!_isPlayer)
            return;
        // The first call only finds the text by tag; the place is written from the next call on,
        // out of a fixed 4.
        if (progressTest != null)
            progressTest.text = string.Format("{0}/4", GetPlace());
        else
            progressTest = GameObject.FindGameObjectWithTag("ProgressText").GetComponent<Text>();
    }


    void FixedUpdate ()
    {
        if (_isWin)
        {
            // After a win, only the player's tank acts: it shows stats and copies place and time
            // into the final text every step, and nothing else runs.
            if (!_isPlayer)
                return;
            _socketScr.ShowStat();
            GameObject.FindGameObjectWithTag("FinalTime").GetComponent<Text>().text = progressTest.text + "\n" +textTime.text;
            return;
        }
         _deltaTime = Time.fixedDeltaTime;

        _shooting.Guidance(_targetTrans, _deltaTime);


        // Health at or below zero sends a last snapshot and starts destruction; Destroy's own
        // guard ignores repeats while its coroutine runs.
        if (_health <= 0.0f)
        {
            SendBytes();
            Destroy();
        }

        if (_isPlayer)
        {
            _cameraClass.CameraPur(_deltaTime);
            
            // Forward input is fixed at 1, so the player's tank always drives ahead and only
            // steers with the horizontal axis.
            SetMoveVector(CrossPlatformInputManager.GetAxis("Horizontal"), 1.0f);
            if (CrossPlatformInputManager.GetButtonDown("Fire"))
            {
                _isShoot = true;

                // A press also sends a snapshot at once, so the opponent sees it without waiting
                // for the regular interval.
                if (_isMove)
                {
                    SendBytes();
                }
            }
            if (CrossPlatformInputManager.GetButtonDown("PowerUp"))
            {
                _isPowerUp = true;

                if (_isMove)
                {
                    SendBytes();
                }
            }
            // Jump here does not trigger the jump power-up; for a driven tank it sends the tank
            // back to its return dot.
            _isJump = CrossPlatformInputManager.GetButtonDown("Jump");
        }
            if (_timeSinceStart > 0.0f)
            {
                _timeSinceStart -= Time.fixedDeltaTime;
                return;
            }
            _timeSinceRace += Time.fixedDeltaTime;
            if (_isPlayer)
            {
                // Race time is shown to one decimal: 12.34 becomes 123.4, rounds to 123 and shows
                // as 12.3.
                textTime.text = (Mathf.Round(_timeSinceRace * 10.0f) / 10.0f).ToString();
                // Integer math gives finished rounds out of 3. With 30 target points and 12
                // checkpoints, 36 / 30 is 1, and the text reads 2 / 3 because the 1 is added
                // before joining the string.
                _endedRounds = (_collideCheckPoints * 3 / _raceManager.GetTargetPoints());
                textRound.text = _endedRounds + 1 + " / 3";
                IndicateProgress();
            }
        if (_isMove)
        {
            if (_isJump)
            {
                ReturnToStart();
            }
        }
        else
        {
            // Remote tanks read their slot's snapshot. At a 0.02 s step and an _interpolateValue
            // of 10 the factor is 0.2, which closes a fifth of the gap each step.
            Receiving(_socketScr.Receiving(_opponentNum), _deltaTime * _interpolateValue);
        }
        
        if (_isShoot)
        {
            _shooting.Shoot();
        }

        if (_isPowerUp)
        {
            ActivatePowerUp();
        }

        _mover.Move(_moveVector, _isMove, _deltaTime);
    }

    private IEnumerator _sendingEnum;
    private IEnumerator SendingEnum()
    {
        WaitForSeconds waitTime = new WaitForSeconds(_timeForSend);
        // Loops only while _isOnline, so if it is false when started the coroutine ends without
        // sending; one WaitForSeconds is reused for every wait.
        while(_isOnline)
        {
            SendBytes();
            yield return waitTime;
        }
    }

    public void SendBytes()
    {
        if (!_isOnline)
        {
            return;
        }
        MasterObjectSettings();
        _socketScr.SendingBytes(_masterObject, _opponentNum);
    }
    private void MasterObjectSettings()
    {
        if (!_isOnline)
        {
            return;
        }

        _masterObject.Type = _classOfTank;

        _masterObject.IsShoot = _isShoot;

        // Each float is scaled and rounded to a short: an x of 12.34 at accuracy 10 becomes 123
        // and is read back as 12.3. Euler angles up to 360 become at most 3600.
        _masterObject.PositionX = (short)Mathf.RoundToInt(_selfRB.position.x * _accuracyValue);
        _masterObject.PositionY = (short)Mathf.RoundToInt(_selfRB.position.y * _accuracyValue);
        _masterObject.PositionZ = (short)Mathf.RoundToInt(_selfRB.position.z * _accuracyValue);

        _masterObject.RotationX = (short)Mathf.RoundToInt(_selfRB.rotation.eulerAngles.x * _accuracyValue);
        _masterObject.RotationY = (short)Mathf.RoundToInt(_selfRB.rotation.eulerAngles.y * _accuracyValue);
        _masterObject.RotationZ = (short)Mathf.RoundToInt(_selfRB.rotation.eulerAngles.z * _accuracyValue);

        _masterObject.VelocityX = (short)Mathf.RoundToInt(_selfRB.velocity.x * _accuracyValue);
        _masterObject.VelocityY = (short)Mathf.RoundToInt(_selfRB.velocity.y * _accuracyValue);
        _masterObject.VelocityZ = (short)Mathf.RoundToInt(_selfRB.velocity.z * _accuracyValue);

        _masterObject.AngularVelocityX = (short)Mathf.RoundToInt(_selfRB.angularVelocity.x * _accuracyValue);
        _masterObject.AngularVelocityY = (short)Mathf.RoundToInt(_selfRB.angularVelocity.y * _accuracyValue);
        _masterObject.AngularVelocityZ = (short)Mathf.RoundToInt(_selfRB.angularVelocity.z * _accuracyValue);

        _masterObject.TargetPositionX = (short)Mathf.RoundToInt(_targetTrans.position.x * _accuracyValue);
        _masterObject.TargetPositionY = (short)Mathf.RoundToInt(_targetTrans.position.y * _accuracyValue);
        _masterObject.TargetPositionZ = (short)Mathf.RoundToInt(_targetTrans.position.z * _accuracyValue);

        _masterObject.InputAxisX = (short)Mathf.RoundToInt(_moveVector.x * _accuracyValue);
        _masterObject.InputAxisY = (short)Mathf.RoundToInt(_moveVector.y * _accuracyValue);

        _masterObject.IsDie = _isDie;
        _masterObject.IsGhost = _isGhost;
        
        _masterObject.PowerUpType = _classOfPowerUp;
        _masterObject.IsPowerUp = _isPowerUp;

    }
    private void Receiving(SocketConnect_Scr.MasterObject masterObject, float deltaTime)
    {
        if (!_isOnline)
        {
            return;
        }

        _isShoot = masterObject.IsShoot;

        // Position and rotation are eased towards the received values, while the velocities,
        // target position and input are set outright.
        _bufferVector = new Vector3(masterObject.PositionX, masterObject.PositionY, masterObject.PositionZ);
        _bufferVector /= _accuracyValue;
        _selfRB.position = Vector3.Lerp(_selfRB.position, _bufferVector, deltaTime);

        _bufferVector = new Vector3(masterObject.RotationX, masterObject.RotationY, masterObject.RotationZ);
        _bufferVector /= _accuracyValue;
        _selfRB.rotation = Quaternion.Lerp(_selfRB.rotation, Quaternion.Euler(_bufferVector), deltaTime);

        _bufferVector = new Vector3(masterObject.VelocityX, masterObject.VelocityY, masterObject.VelocityZ);
        _selfRB.velocity = _bufferVector / _accuracyValue;

        _bufferVector = new Vector3(masterObject.AngularVelocityX, masterObject.AngularVelocityY, masterObject.AngularVelocityZ);
        _selfRB.angularVelocity = _bufferVector / _accuracyValue;

        _bufferVector = new Vector3(masterObject.TargetPositionX, masterObject.TargetPositionY, masterObject.TargetPositionZ);
        _targetTrans.position = _bufferVector / _accuracyValue;

        _moveVector = new Vector2(masterObject.InputAxisX, masterObject.InputAxisY) / _accuracyValue;

        _isDie = masterObject.IsDie;
        _isGhost = masterObject.IsGhost;
        _isPowerUp = masterObject.IsPowerUp;
        // The byte overload also updates the power-up enum that ActivatePowerUp switches on.
        SetPowerUp(masterObject.PowerUpType);
    }
    
}
