/*
 * Shows only the button at index number and hides all others. number indexes the array directly,
 * so the array must have an entry at that index.
 */
using UnityEngine;

public class PowerUpManager : MonoBehaviour
{
    [SerializeField]
    private GameObject[] _powerUpsBtns;

    public void SetNewPowerUp(int number)
    {
        for (int i = 0; i < _powerUpsBtns.Length; i++)
        {
            _powerUpsBtns[i].SetActive(false);
        }
        _powerUpsBtns[number].SetActive(true);
    }
}
