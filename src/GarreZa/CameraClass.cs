/*
 * Holds camera-follow settings for one target. StartSettings assigns the two transforms,
 * SerializeParams can load speed and offsets from a JSON resource, and CameraPur, given a frame's
 * delta time, aims and moves the camera. The transforms must be set before CameraPur runs.
 */
using System;
using Newtonsoft.Json;
using UnityEngine;

namespace GarreZa
{
    [Serializable]
    public class CameraClass
    {
        [SerializeField, Header("Speed of camera"), Range(0, 15)] private float _speed;
        [SerializeField, Header("Transform of target")] private Transform _targetTrans;
        [SerializeField, Header("Transform of camera")] private Transform _selfTrans;
        [Header("OffSet position of camera"), SerializeField] private Vector3 _offSetPos;
        [Header("OffSet rotation of camera"), SerializeField] private Vector3 _offSetRot;

        public void StartSettings(Transform targetTransform, Transform cameraTransform)
        {

            this._targetTrans = targetTransform;
            this._selfTrans = cameraTransform;

        }

        public void CameraPur(float deltaTime)
        {
            _selfTrans.LookAt(_targetTrans.position);
            _selfTrans.localEulerAngles += _offSetRot;

            // The lerp factor is speed times delta time: speed 5 at 0.02 s moves 10% of the
            // remaining distance per call, and factors above 1 clamp to reaching the target.
            deltaTime *= _speed;
            _selfTrans.position = Vector3.Lerp(_selfTrans.position, _targetTrans.position + _targetTrans.TransformVector(_offSetPos), deltaTime);
        }

        public void SerializeParams(int classOfTank)
        {
            try
            {
                // For classOfTank 2 this loads "Tank2CamParams"; a missing resource or bad JSON is
                // only logged, and the earlier values stay.
                TextAsset camParams = Resources.Load<TextAsset>("Tank" + classOfTank + "CamParams");
                CamParams deserializeParams = JsonConvert.DeserializeObject<CamParams>(camParams.text);
                _speed = deserializeParams.Speed;
                _offSetPos = new Vector3(deserializeParams.OffSetPosX, deserializeParams.OffSetPosY, deserializeParams.OffSetPosZ);
                _offSetRot = new Vector3(deserializeParams.OffSetRotX, deserializeParams.OffSetRotY, deserializeParams.OffSetRotZ);
            }
            catch (Exception e)
            {
                Debug.Log(e.Message);
            }
        }
    }
}
