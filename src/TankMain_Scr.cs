/*
 * Base behaviour for a racing tank, covering health and its bar, respawn, checkpoint counting,
 * audio and four timed power-ups. Awake wires up the tank's Rigidbody, Target child, socket script
 * and audio, then configures the Mover and Shooting helpers by tank class. Power-ups and
 * destruction run as coroutines guarded by a stored IEnumerator, so a second call while one is
 * running is ignored. The power-up helper classes are plain serializable objects that borrow the
 * tank to start coroutines and change speed.
 */
using System.Collections;
using Core.Utilitys;

using UnityEngine;

public abstract class TankMain_Scr : MonoBehaviour, IDamageable
{
    [SerializeField]
    protected GameObject _destroyedPref;

    [SerializeField]
    protected bool _isPlayer;

    /// <summary>
    /// Marks the tank this client drives; damage only applies to such tanks, and Tank_Scr sends
    /// their state over the socket.
    /// </summary>
    protected bool _isMove;

    protected bool _isWin;

    protected bool _isDie;

    protected bool _isGhost;

    protected bool _isOnline;
    protected bool _isPowerUp;

    [SerializeField]
    protected byte _classOfTank;

    [SerializeField]
    protected byte _classOfPowerUp;


    Transform _returnDotTrans;

    /// <summary>
    /// Index of the checkpoint that must be touched next for _collideCheckPoints to grow; it starts
    /// at 0.
    /// </summary>
    private int _nextCheckPoint = 0;
    [SerializeField]
    protected int _collideCheckPoints;

    protected Transform _targetTrans;

    protected SocketConnect_Scr _socketScr;

    protected Vector2 _moveVector = new Vector2();

    protected bool _isShoot;

    protected Transform _selfTrans;
    protected Rigidbody _selfRB;

    protected RectTransform _healtBar;
    [SerializeField]
    protected float _health = 100.0f;

    protected EVRINORShooting.Shooting _shooting = new EVRINORShooting.Shooting();

    protected EVRINORMover.Mover _mover = new EVRINORMover.Mover();

    protected AudioSource _audioSource;
    [SerializeField]
    protected AudioClip _audioShoot;

    /// <summary>
    /// Values are cast from _classOfPowerUp bytes, so the order matters: 0 is None, 1 Speed, 2
    /// Jump, 3 Bomb and 4 Shield.
    /// </summary>
    public enum PowerUps
    {
        None,
        Speed,
        Jump,
        Bomb,
        Shield
    }

    [SerializeField]
    private PowerUps _powerUpsEnum;

    [System.Serializable]
    public class SpeedPU
    {
        [SerializeField]
        private GameObject _thrusterA;
        [SerializeField]
        private GameObject _thrusterB;
        [SerializeField]
        private float _addMaxSpeed = 25.0f;
        [SerializeField]
        private float _addSpeed = 25000.0f;
        [SerializeField]
        private float _length = 5.0f;

        /// <summary>
        /// Adds the configured speed, shows both thrusters and starts the timed reset on the tank,
        /// since this class is not a MonoBehaviour and cannot run coroutines itself.
        /// </summary>
        public void SpeedBonusOn(TankMain_Scr tank)
        {
            tank.AddMove(_addMaxSpeed, _addSpeed);
            _thrusterA.SetActive(true);
            _thrusterB.SetActive(true);
            tank.StartCoroutine(SpeedBonusOff(tank));
        }

        private IEnumerator SpeedBonusOff(TankMain_Scr tank)
        {
            yield return new WaitForSeconds(_length);
            // Runs after _length seconds; the tank then gets zero additions through AddMove.
            _thrusterA.SetActive(false);
            _thrusterB.SetActive(false);
            tank.AddMove(0.0f, 0.0f);
        }
    }
    [SerializeField]
    private SpeedPU _speedPU;

    [System.Serializable]
    public class JumpPU
    {
        [SerializeField]
        private float _jumpForce = 50000.0f;

        public void Jump(Rigidbody rb)
        {
            rb.AddForce(Vector3.up * _jumpForce);
        }
    }
    [SerializeField]
    private JumpPU _jumpPU;

    [System.Serializable]
    public class BombPU
    {
        [SerializeField]
        private GameObject _bombPref;
        [SerializeField]
        private Transform _plantPoint;

        public void Plant()
        {
            // The bomb is spawned at the plant point's position and rotation and is not tracked
            // afterwards.
            Instantiate(_bombPref, _plantPoint.position, _plantPoint.rotation);
        }
    }
    [SerializeField]
    private BombPU _bombPU;

    [System.Serializable]
    public class ShieldPU
    {
        [SerializeField]
        private GameObject _shield;
        [SerializeField]
        private float _length = 5.0f;

        public void SetShield(TankMain_Scr tank)
        {
            _shield.SetActive(true);
            tank.StartCoroutine(ShieldOff(tank));
        }
        private IEnumerator ShieldOff(TankMain_Scr tank)
        {
            yield return new WaitForSeconds(_length);
            _shield.SetActive(false);
        }
    }
    [SerializeField]
    private ShieldPU _shieldPU;

    public void ActivatePowerUp()
    {
        // A running activation keeps the handle non-null, so presses during it and during its 0.5
        // second tail are ignored.
        if (_activatePUEnum == null)
        {
            _activatePUEnum = ActivatePUEnum();
            StartCoroutine(_activatePUEnum);
        }
    }
    private IEnumerator _activatePUEnum;
    private IEnumerator ActivatePUEnum()
    {
        switch (_powerUpsEnum)
        {
            case PowerUps.Speed:
                _speedPU.SpeedBonusOn(this);
                break;
            case PowerUps.Jump:
                _jumpPU.Jump(_selfRB);
                break;
            case PowerUps.Bomb:
                _bombPU.Plant();
                break;
            case PowerUps.Shield:
                _shieldPU.SetShield(this);
                break;
            default:
                Debug.Log("Something wrong :(");
                break;
        }
        // The literal 0 picks the byte overload, which resets the slot to PowerUps.None; the
        // player's PowerUpManager is told the same.
        SetPowerUp(0);
        if (_isPlayer)
        {
            GameObject.FindGameObjectWithTag("GameController").GetComponent<PowerUpManager>().SetNewPowerUp(0);
        }
        yield return new WaitForSeconds(0.5f);
        // The flag and handle are only cleared after the wait, which allows the next activation.
        _isPowerUp = false;
        _activatePUEnum = null;
    }
    

    void Awake()
    {
        _selfTrans = transform;
        _selfRB = GetComponent<Rigidbody>();
        // Requires a child named Target, a SocketConnect_Scr in the scene and an AudioSource on
        // this object; sound is switched on or off from the socket script's isSoundOn.
        _targetTrans = _selfTrans.FindChild("Target");
        _socketScr = FindObjectOfType<SocketConnect_Scr>();
        _mover.StartSettings(_selfTrans, _selfRB, _classOfTank);
        _shooting.StartSettings(_selfTrans, this, _classOfTank);

        _audioSource = GetComponent<AudioSource>();
        _audioSource.enabled = _socketScr.isSoundOn;
    }

    public void PlayAudio(AudioClip clip)
    {
        _audioSource.clip = clip;
        _audioSource.Play();
    }
    public void PlayAudioShot()
    {
        _audioSource.PlayOneShot(_audioShoot);
    }
    
    public void Damage(float damageTaken)
    {
        // Health only changes when _isMove is set. Negative damage heals, and health is capped at
        // 100 afterwards, so 90 minus -30 gives 120, clamped to 100.
        if (_isMove)
        {
            _health -= damageTaken;
        }
        if (_health > 100.0f)
        {
            _health = 100.0f;
        }
        if (_isPlayer)
        {
            // The bar's x scale is health divided by 100, so 50 health shows half a bar.
            _healtBar.localScale = new Vector3(_health / 100.0f, 1.0f, 1.0f);
        }
    }

    private IEnumerator _destroyEnum;
    public void Destroy()
    {
        if (_destroyEnum == null)
        {
            _destroyEnum = DestroyEnum();
            StartCoroutine(_destroyEnum);
        }
    }
    private IEnumerator DestroyEnum()
    {
        // The spawned wreck is removed after 3 seconds.
        Destroy(Instantiate(_destroyedPref, _selfTrans.position, _selfTrans.rotation), 3.0f);
        if (_isMove)
        {
            // Heals by what is missing, so health is back at 100 before the respawn, even below 0.
            Damage(_health - 100.0f);
            ReturnToStart();
        }
        // The 3 second wait keeps _destroyEnum set, so Destroy calls during it are ignored.
        yield return new WaitForSeconds(3.0f);
        _destroyEnum = null;
    }
    public void SetReturnDot(Transform returnDotTrans)
    {
        _returnDotTrans = returnDotTrans;
    }
    public void ReturnToStart()
    {
        // SetReturnDot must have been called first. Both velocities are zeroed so the tank does
        // not keep moving after the teleport.
        _selfTrans.position = _returnDotTrans.position;
        _selfTrans.rotation = _returnDotTrans.rotation;

        _selfRB.velocity = Vector3.zero;
        _selfRB.angularVelocity = Vector3.zero;
    }

    public void SetPlayer(bool isPlayer)
    {
        _isPlayer = isPlayer;
    }
    public void SetMove(bool isMove)
    {
        _isMove = isMove;
    }
    public void SetWin(bool isWin)
    {
        _isWin = isWin;
    }

    public void SetMoveVector(float inputX, float inputY)
    {
        _moveVector.x = inputX;
        _moveVector.y = inputY;
    }

    public Rigidbody GetRigidbody()
    {
        return _selfRB;
    }
    public bool GetMove()
    {
        return _isMove;
    }
    public bool GetPlayer()
    {
        return _isPlayer;
    }
    public bool GetWin()
    {
        return _isWin;
    }
    public void SetShoot(bool isShoot)
    {
        _isShoot = isShoot;
    }
    public void SetPowerUp(bool isPowerUp)
    {
        _isPowerUp = isPowerUp;
    }


    public void SetOnline(bool isOnline)
    {
        _isOnline = isOnline;
    }
    public void SetPowerUp(byte powerUpNum)
    {
        _classOfPowerUp = powerUpNum;
        // The byte is cast straight to PowerUps, so 2 selects Jump.
        _powerUpsEnum = (PowerUps)_classOfPowerUp;
    }

    public int GetCheckPoints()
    {
        return _collideCheckPoints;
    }

    public void AddMove(float speedMoveMaxAdd, float speedMoveAdd)
    {
        _mover.AddMove(speedMoveMaxAdd, speedMoveAdd);
    }
    public void AddCheckPoint(int actCheckPoint, int nextCheckPoint)
    {
        // Counts a checkpoint only when it is the expected one. With _nextCheckPoint at 0,
        // touching checkpoint 0 with next 1 raises the count and then expects 1; touching 0 again
        // is ignored.
        if (_nextCheckPoint == actCheckPoint)
        {
            _collideCheckPoints++;
            _nextCheckPoint = nextCheckPoint;
        }
    }
}
