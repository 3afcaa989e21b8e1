/*
 * A pickup that applies its current effect, a timed speed bonus or a single upward push, to a
 * moving tank that touches it. It then hides and, when it reappears, rerolls which effect it
 * holds. A tank that is not moving only uses it up.
 */
using UnityEngine;

public class PowerUp_Scr : MonoBehaviour
{
    [SerializeField]
    private PowerUps _powerUpsEnum;

    [SerializeField]
    private SpeedPU _speedPU;
    [SerializeField]
    private JumpPU _jumpPU;

    private TankMain_Scr _actTank;

    [SerializeField]
    private float _rebornTime = 5f;

    private void OnTriggerEnter(Collider collider)
    {
        _actTank = collider.GetComponentInParent<TankMain_Scr>();
        if (!_actTank)
            return;
        //Activated and use by bot
        if (_actTank.GetMove())
        {
            switch (_powerUpsEnum)
            {
                case PowerUps.Speed:
                    _speedPU.SpeedBonusOn(_actTank);
                    // SpeedOff runs five seconds later on whichever tank _actTank refers to at
                    // that time, and removes the bonus through AddMove(0, 0).
                    Invoke("SpeedOff", 5);
                    break;
                case PowerUps.Jump:
                    _jumpPU.Jump(_actTank.GetRigidbody());
                    break;
                default:
                    Debug.Log("Something wrong :(");
                    break;
            }
            Getting();
        }
        //Deactivated and not use by bot
        else
        {
            Getting();
        }
    }

    private void Getting()
    {
        Invoke("Active", _rebornTime);
        gameObject.SetActive(false);
    }

    private void Active()
    {
        gameObject.SetActive(true);
        // Integer Range excludes its maximum, so this picks 0 or 1, that is Speed or Jump.
        _powerUpsEnum = (PowerUps)Random.Range(0, 2);
    }

    private void SpeedOff()
    {
        _speedPU.SpeedBonusOff(_actTank);
    }

    public enum PowerUps { Speed, Jump }

    [System.Serializable]
    public class SpeedPU
    {
        [SerializeField]
        private float _addMaxSpeed = 25;
        [SerializeField]
        private float _addSpeed = 25000;

        public void SpeedBonusOn(TankMain_Scr tank)
        {
            tank.AddMove(_addMaxSpeed, _addSpeed);
        }
        public void SpeedBonusOff(TankMain_Scr tank)
        {
            tank.AddMove(0, 0);
        }
    }

    [System.Serializable]
    public class JumpPU
    {
        [SerializeField]
        private float _jumpForce = 50000;

        public void Jump(Rigidbody rb)
        {
            // Applied once with the default force mode, so how high the tank rises depends on its
            // mass.
            rb.AddForce(Vector3.up * _jumpForce);
        }
    }
}
