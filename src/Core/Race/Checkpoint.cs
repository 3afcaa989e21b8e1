/*
 * Trigger on the track. When a tank enters, it sets the tank's respawn point here and passes this
 * checkpoint and the wrapped index of the next one to AddCheckPoint. It hands a bot the next
 * checkpoint's transform and marks a win once the tank's count reaches the RaceManager target.
 */
using UnityEngine;

namespace Core.Race
{
    public class Checkpoint : MonoBehaviour
    {
        [SerializeField]
        private RaceManager _raceManager;
        [SerializeField]
        private int _actNum;

        private void OnEnable()
        {
            if (!_raceManager)
            {
                _raceManager = GetComponentInParent<RaceManager>();
            }
        }

        private void OnTriggerEnter(Collider c)
        {
            TankMain_Scr tankMainScr = c.GetComponentInParent<TankMain_Scr>();
            Bot_Scr botScr = c.GetComponentInParent<Bot_Scr>();
            
            if (tankMainScr)
            {
                tankMainScr.SetReturnDot(_raceManager.GetPoint(_actNum));

                // GetNum wraps _actNum + 1, so after the last child the next index is 0.
                tankMainScr.AddCheckPoint(_actNum, _raceManager.GetNum(_actNum + 1));

                if (botScr)
                {
                    botScr.SetCheckPoint(_raceManager.GetPoint(_actNum + 1));
                }

                if (tankMainScr.GetCheckPoints() >= _raceManager.GetTargetPoints())
                    tankMainScr.SetWin(true);
            }
        }
    }
}
