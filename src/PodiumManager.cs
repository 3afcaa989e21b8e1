/*
 * Shows one tank at a time on a podium and turns its "Podium_Rot" child around the local z axis.
 * The rotation eases toward a target angle, which horizontal mouse movement shifts while a finger
 * or the mouse is held down.
 */
using UnityEngine;

public class PodiumManager : MonoBehaviour
{
    [SerializeField]
    private GameObject[] _tanks;
    private Transform[] _rotations;

    [SerializeField]
    private float _rotationSpeed;
    [SerializeField]
    private float _rotationSens;
    [SerializeField]
    private int _actualTank;
    private float _targetAngle;
    private Vector3 _newAngle;
    [SerializeField]
    private bool _isFingerDown;

    private void Start()
    {
        _rotations = new Transform[_tanks.Length];
        for (int i = 0; i < _rotations.Length; i++)
            _rotations[i] = _tanks[i].transform.FindChild("Podium_Rot");
        // The rotation transforms must be found before ChangeTank runs, because Update indexes
        // them by _actualTank.
        ChangeTank(0);
    }
    public void ChangeTank(int num)
    {
        _actualTank = num;
        for (int i = 0; i < _tanks.Length; i++)
            _tanks[i].SetActive(i == num);

        // Every switch of tank sends the podium back toward 125 degrees.
        _targetAngle = 125;
    }

    private void Update()
    {
        //Rotate with finger mouse controll.
        if (_isFingerDown)
            _targetAngle = _rotations[_actualTank].localEulerAngles.z + Input.GetAxis("Mouse X") * _rotationSens;

        // Only z is written, so x and y rotation stay at zero. LerpAngle takes the shorter way
        // round, so easing from 350 to 10 degrees passes through 0.
        _newAngle.z = Mathf.LerpAngle(_rotations[_actualTank].localEulerAngles.z, _targetAngle,
                    _rotationSpeed * Time.deltaTime);
        _rotations[_actualTank].localRotation = Quaternion.Euler(_newAngle);
    }

    public void OnFingerDown()
    {
        _isFingerDown = true;
    }
    public void OnFingerUp()
    {
        _isFingerDown = false;
    }
}
