/*
 * Works as a cooldown display: each time the object is enabled, the button is disabled and its
 * image emptied. The fill then grows every frame and reaches 1 after _coulDownTime seconds, at
 * which point the button becomes clickable.
 */
using UnityEngine;
using UnityEngine.UI;

public class PowerUpBtn : MonoBehaviour
{
    private Image _image;
    private Button _button;

    [SerializeField]
    private float _coulDownTime = 5;

    private void OnEnable()
    {
        if(_image == null)
        {
            _image = GetComponent<Image>();
        }
        if(_button == null)
        {
            _button = GetComponent<Button>();
        }

        _button.interactable = false;
        _image.fillAmount = 0;
    }

    private void Update()
    {
        _image.fillAmount += Time.deltaTime / _coulDownTime;
        if (_image.fillAmount >= 1 && !_button.interactable)
            _button.interactable = true;
    }
}
