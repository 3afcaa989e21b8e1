/*
 * Scrolls the main texture of this object's material at a random speed, which is redrawn every
 * _changePeriod seconds.
 */
using UnityEngine;

public class TextureRotator : MonoBehaviour {

    private MeshRenderer _meshRend;
    [SerializeField]
    private float _changePeriod;
    [SerializeField]
    private float _maxSpeed;
    private float _timer;
    private Vector2 newRotation;

    void Start()
    {
        _meshRend = GetComponent<MeshRenderer>();
    }
    
	void Update () {
        // _timer and newRotation start at zero, so the texture stays still until the first
        // _changePeriod has passed; each axis then gets a speed within ±_maxSpeed.
        if (Time.timeSinceLevelLoad - _timer > _changePeriod)
        {
            _timer = Time.timeSinceLevelLoad;
            newRotation.x = Random.Range(-_maxSpeed, _maxSpeed);
            newRotation.y = Random.Range(-_maxSpeed, _maxSpeed);
        }
        _meshRend.material.SetTextureOffset("_MainTex", _meshRend.material.GetTextureOffset("_MainTex") + newRotation * Time.deltaTime);
	}
}
