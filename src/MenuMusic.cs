/*
 * Plays the menu music and enables the audio listener only while the HUD object is inactive, and
 * turns both off while it is active. Each branch acts only when the state changes, so Play is not
 * restarted every frame.
 */
using UnityEngine;

public class MenuMusic : MonoBehaviour
{
    [SerializeField]
    private GameObject _hud;
    [SerializeField]
    private AudioSource _audioSource;
    [SerializeField]
    private AudioListener _audioListener;

    private void Update()
    {
        if (!_hud.activeSelf)
        {
            if (!_audioListener.enabled)
            {
                _audioListener.enabled = true;
                _audioSource.Play();
            }
        }
        else
        {
            if (_audioListener.enabled)
            {
                _audioListener.enabled = false;
                _audioSource.Stop();
            }
        }
    }
}
