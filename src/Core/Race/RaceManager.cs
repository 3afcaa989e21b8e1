/*
 * Treats its children as the ordered checkpoint list and maps any non-negative checkpoint number
 * onto a child by wrapping around the child count. It also supplies the checkpoint total needed to
 * win.
 */
using UnityEngine;

namespace Core.Race
{
    public class RaceManager : MonoBehaviour
    {
        [SerializeField]
        private int _targetCheckPoints;

        private Transform _selfTrans;

        private void OnEnable()
        {
            _selfTrans = transform;
        }

        public Transform GetPoint(int pointNum)
        {
            int bufferInt = 0;
            Transform pointTrans = null;

            while (pointTrans == null)
            {
                // Example with 4 children and pointNum 9: the loop tries blocks 0–3 and 4–7, then
                // finds 9 below 12 and returns child 9 − 8 = 1.
                if (pointNum < _selfTrans.childCount * (bufferInt + 1))
                {
                    pointTrans = _selfTrans.GetChild(pointNum - _selfTrans.childCount * bufferInt);
                }

                bufferInt++;
            }

            return pointTrans;
        }

        public int GetNum(int pointNum)
        {
            int bufferInt = 0;

            while (pointNum >= _selfTrans.childCount * (bufferInt + 1))
            {
                bufferInt++;
            }

            return pointNum - _selfTrans.childCount * bufferInt;
        }

        public int GetTargetPoints()
        {
            return _targetCheckPoints;
        }
    }
}
