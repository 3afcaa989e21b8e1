/*
 * Drives a tank's rigidbody from two-axis input and animates its tracks and body. StartSettings
 * finds the Body, two ray dots and up to four track renderers under the tank transform. Its
 * SerializeParams call then loads per-class tuning from a JSON text resource, so StartSettings
 * must run before Move. Each Move call derives local acceleration to sway the body on springs and
 * scrolls the track textures. When isMove is set and at least one track ray touches ground, it
 * adds forward force and yaw torque while under the speed caps. AddMove and AddRot set bonuses
 * added to those caps and forces.
 */
using UnityEngine;
using Newtonsoft.Json;

namespace EVRINORMover {
    [System.Serializable]
    public class Mover {
        //transform of tank
        [SerializeField][Header("Transform of tank")]
        private Transform _selfTrans;
        //rigidbody of tank
        [SerializeField][Header("RigidBody of tank")]
        private Rigidbody _selfRB;
        //Max speed
        [SerializeField][Range(0, 25)][Header("MAX move speed")]
        private float _speedMoveMax;
        //speed of move change
        [Header("speed of move change")][SerializeField, Range(50000, 1000000)]
        private float _speedMove;
        //MAX rotation speed
        [SerializeField][Range(0, 10)][Header("MAX rotation speed")]
        private float _speedRotMax;
        //speed of rotation change
        [Header("speed of rotation change")][Range(50000, 1000000)][SerializeField] 
        private float _speedRot;
        //Center of mass
        [SerializeField][Header("Center of mass")]
        private Vector3 _centerMass;
        //Trucks
        [Header("Trucks")][SerializeField]
        private Truck[] _trucks;
        /// <summary>
        /// Effective cap and force, recomputed in each Move as the base value plus the bonus
        /// AddMove last stored; the bonus starts at zero.
        /// </summary>
        private float _speedMoveMaxAct;
        private float _speedMoveMaxAdd;

        private float _speedMoveAct;
        private float _speedMoveAdd;

        /// <summary>
        /// Same split for rotation, with the bonus set by AddRot.
        /// </summary>
        private float _speedRotMaxAct;
        private float _speedRotMaxAdd;

        private float _speedRotAct;
        private float _speedRotAdd;

        /// <summary>
        /// Local-space velocity now and at the previous call; their difference over deltaTime is
        /// the acceleration fed to the body springs.
        /// </summary>
        private Vector3 _actSpeed;
        private Vector3 _oldSpeed;
        private Vector3 _deltaSpeed;

        /// <summary>
        /// Scratch values kept as fields and reused by Move instead of locals.
        /// </summary>
        private bool _isFly;
        private int _incrementI;
        private float _bufferFloat;

        [SerializeField][Header("Body")]
        private Body _body = new Body();

        /// <summary>
        /// Get transform of tank, rigidbody and serialize all params.
        /// </summary>
        /// <param name="selfTransform">Transform of tank.</param>
        /// <param name="selfRB">RigidBody of tank.</param>
        public void StartSettings(Transform selfTransform, Rigidbody selfRB, int classOfTank) 
        {
            _selfTrans = selfTransform;
            _selfRB = selfRB;

            // Body.StartSettings reads the body's localPosition at once, so a tank without a child
            // named "Body" fails here.
            _body.StartSettings(_selfTrans.FindChild("Body"));

            // This variable is reused: first for the holder of the ray dots, then for each track
            // object in turn.
            Transform trunksParentTrans = _selfTrans.FindChild("CollidersAndDots");

            Transform rightDot = trunksParentTrans.FindChild("RightRayDot");
            Transform leftDot = trunksParentTrans.FindChild("LeftRayDot");

            // Always four trucks: right and left front at 0 and 1, right and left back at 2 and 3.
            // Both right ones cast from RightRayDot and both left ones from LeftRayDot.
            _trucks = new Truck[4];

            _trucks[0] = new Truck();
            trunksParentTrans = _selfTrans.FindChild("Track_R");
            // Front tracks are named either "Track_R"/"Track_L" or with an "_F" suffix; one of the
            // two names must exist because GetComponent is called on the result.
            if (trunksParentTrans == null)
                trunksParentTrans = _selfTrans.FindChild("Track_R_F");
            _trucks[0].StartSettings(rightDot, trunksParentTrans.GetComponent<MeshRenderer>());
            
            _trucks[1] = new Truck();
            trunksParentTrans = _selfTrans.FindChild("Track_L");
            if (trunksParentTrans == null)
                trunksParentTrans = _selfTrans.FindChild("Track_L_F");
            _trucks[1].StartSettings(leftDot, trunksParentTrans.GetComponent<MeshRenderer>());

            _trucks[2] = new Truck();
            trunksParentTrans = _selfTrans.FindChild("Track_R_B");
            // Back tracks are optional; without one the truck gets no renderer, so TruckRot skips
            // it, while isFly still casts from the shared dot.
            if (trunksParentTrans != null)
                _trucks[2].StartSettings(rightDot, trunksParentTrans.GetComponent<MeshRenderer>());
            else
                _trucks[2].StartSettings(rightDot, null);
            
            _trucks[3] = new Truck();
            trunksParentTrans = _selfTrans.FindChild("Track_L_B");
            if (trunksParentTrans != null)
                _trucks[3].StartSettings(leftDot, trunksParentTrans.GetComponent<MeshRenderer>());
            else
                _trucks[3].StartSettings(leftDot, null);

            // Runs last because it writes ray settings into all four trucks; it overwrites the
            // inspector values for speeds and center of mass.
            SerializeParams(classOfTank);
        }

        /// <summary>
        /// Move tank.
        /// </summary>
        /// <param name="moveVector">Movement vector (x - rot y- move).</param>
        /// <param name="isMove">Rotation only.</param>
        public void Move(Vector2 moveVector, bool isMove, float deltaTime) 
        {
            // Converting world velocity into tank axes makes z the forward speed and y the
            // vertical one.
            _actSpeed = _selfTrans.InverseTransformDirection(_selfRB.velocity);
            // Example: forward speed rising from 5 to 5.5 over 0.02 s gives deltaSpeed.z = 25.
            _deltaSpeed = (_actSpeed - _oldSpeed) / deltaTime;
            _oldSpeed = _actSpeed;

            _body.Springs(_deltaSpeed, deltaTime);

            // Springs and track scrolling run before the isMove check, so they update even when no
            // force is applied.
            for (_incrementI = 0; _incrementI < _trucks.Length; _incrementI++)
            {
                _trucks[_incrementI].TruckRot(moveVector, deltaTime);
            }

            // The center of mass is reapplied on every call from the loaded value.
            _selfRB.centerOfMass = _centerMass;

            if (!isMove) return;

            // The loop stops at the first truck whose ray hits, so _isFly ends true only when
            // every ray misses and the tank counts as airborne.
            for (_incrementI = 0; _incrementI < _trucks.Length; _incrementI++)
            {
                _isFly = _trucks[_incrementI].isFly();
                if (!_isFly) break;
            }

            if (_isFly) return;
         
            _speedMoveMaxAct = _speedMoveMax + _speedMoveMaxAdd;
            _speedMoveAct = _speedMove + _speedMoveAdd;
            _bufferFloat = _selfTrans.InverseTransformDirection(_selfRB.velocity).z;
            // Comparing squares compares magnitudes regardless of direction. Example: cap 10 plus
            // bonus 2 and forward speed −13 give 169 ≥ 144, so no force is added in either
            // direction until the speed drops.
            if (_bufferFloat * _bufferFloat < _speedMoveMaxAct * _speedMoveMaxAct)
            {
                // Force scales with input, force setting and deltaTime; example: input 1, 100000
                // and 0.02 give a push of 2000 along the tank's forward axis.
                _selfRB.AddForce(_selfTrans.forward * moveVector.y * _speedMoveAct * deltaTime);
            }

            _speedRotMaxAct = _speedRotMax + _speedRotMaxAdd;
            _speedRotAct = _speedRot + _speedRotAdd;
            // Yaw rate around the tank's own up axis, capped the same way with squares.
            _bufferFloat = _selfTrans.InverseTransformDirection(_selfRB.angularVelocity).y;
            if (_bufferFloat * _bufferFloat < _speedRotMaxAct * _speedRotMaxAct)
            {
                _selfRB.AddTorque(_selfTrans.up * moveVector.x * _speedRotAct * deltaTime);
            }
        }

        /// <summary>
        /// Add parametrs move.
        /// </summary>
        /// <param name="speedMoveMaxAdd">Max speed.</param>
        /// <param name="speedMoveAdd">speed.</param>
        public void AddMove(float speedMoveMaxAdd, float speedMoveAdd) 
        {
            // Replaces the previous bonus instead of adding to it.
            _speedMoveMaxAdd = speedMoveMaxAdd;
            _speedMoveAdd = speedMoveAdd;
        }

        /// <summary>
        /// Add parametrs rot.
        /// </summary>
        /// <param name="speedRotMaxAdd">Max rotation speed.</param>
        /// <param name="speedRotAdd">speed.</param>
        public void AddRot(float speedRotMaxAdd, float speedRotAdd) 
        {
            _speedRotMaxAdd = speedRotMaxAdd;
            _speedRotAdd = speedRotAdd;
        }

        /// <summary>
        /// Serialize params from json.
        /// </summary>
        public void SerializeParams (int classOfTank)
        {
            try
            {
                // The resource name comes from the class, e.g. class 2 reads "Tank2Params". A
                // missing resource or bad JSON throws and is logged, and fields not yet assigned
                // keep their earlier values.
                TextAsset moverParams = Resources.Load<TextAsset>("Tank" + classOfTank.ToString() + "Params");

                MoverParams deserializeParams = JsonConvert.DeserializeObject<MoverParams>(moverParams.text);

                _speedMoveMax = deserializeParams.SpeedMoveMax;
                _speedMove = deserializeParams.SpeedMove;
                _speedRotMax = deserializeParams.SpeedRotMax;
                _speedRot = deserializeParams.SpeedRot;
                _centerMass = new Vector3(deserializeParams.CenterMaxX, deserializeParams.CenterMaxY, deserializeParams.CenterMaxZ);

                // Right-side trucks 0 and 2 share the right ray length and direction, and
                // left-side trucks 1 and 3 the left ones; all share one material index.
                _trucks[0].SerializeParams(
                    deserializeParams.LenghtOfRayRight,
                    deserializeParams.InverseRight,
                    deserializeParams.NumOfMaterial);

                _trucks[1].SerializeParams(
                    deserializeParams.LenghtOfRayLeft,
                    deserializeParams.InverseLeft,
                    deserializeParams.NumOfMaterial);

                _trucks[2].SerializeParams(
                    deserializeParams.LenghtOfRayRight,
                    deserializeParams.InverseRight,
                    deserializeParams.NumOfMaterial);

                _trucks[3].SerializeParams(
                    deserializeParams.LenghtOfRayLeft,
                    deserializeParams.InverseLeft,
                    deserializeParams.NumOfMaterial);

                Vector3 lenghBuffer = new Vector3(
                    deserializeParams.LenghOfSpringsX,
                    deserializeParams.LenghOfSpringsY,
                    deserializeParams.LenghOfSpringsZ);

                _body.SerializeParams(
                    lenghBuffer,
                    deserializeParams.PowerOfSprings);
            }
            catch (System.Exception e)
            {
                Debug.Log(e.Message);
            }
        }

        /// <summary>
        /// Full truck class.
        /// </summary>
        [System.Serializable]
        public class Truck
        {
            [SerializeField][Header("Offset of ray")]
            private Transform _originOfRayTrans;
            [SerializeField][Range(0.1f, 2)][Header("Lenght of ray")]
            private float _lenghtOfRay;
            [SerializeField][Header("Truck MeshRenderer")]
            private MeshRenderer _meshRenderer;
            /// <summary>
            /// Set per side from JSON, this signs how turning input scrolls this track.
            /// </summary>
            [SerializeField][Range(-1, 1)][Header("Direction of truck")]
            private int _inverse;
            [SerializeField][Range(0, 1)][Header("Num of material")]
            private int _numOfMaterial = 0;

            private Ray _ray;

            /// <summary>
            /// Get original data at start.
            /// </summary>
            /// <param name="originOfRayTrans">Offset of ray</param>
            /// <param name="meshRenderer">Truck MeshRenderer</param>
            public void StartSettings(Transform originOfRayTrans, MeshRenderer meshRenderer) 
            {
                _originOfRayTrans = originOfRayTrans;
                _meshRenderer = meshRenderer;
            }

            /// <summary>
            /// Serialize params.
            /// </summary>
            /// <param name="lenghtOfRay">Lenght of ray.</param>
            /// <param name="inverse">Direction of truck.</param>
            /// <param name="numOfMaterial">Num of material.</param>
            public void SerializeParams(float lenghtOfRay, int inverse, int numOfMaterial) 
            {
                _lenghtOfRay = lenghtOfRay;
                _inverse = inverse;
                _numOfMaterial = numOfMaterial;
            }

            /// <summary>
            /// Setting truck moving.
            /// </summary>
            /// <param name="moveVector">Input move vector.</param>
            /// <param name="deltaTime">Delta time.</param>
            public void TruckRot(Vector2 moveVector, float deltaTime)
            {
                if (_meshRenderer != null)
                {
                    // moveVector is a struct copy, so reusing it as the new offset leaves the
                    // caller's input untouched. Example: offset 0.3, turn input 1, forward 0,
                    // _inverse −1 and deltaTime 0.02 give 0.3 − (−1 · 0.02) = 0.32.
                    moveVector.y = _meshRenderer.materials[_numOfMaterial].GetTextureOffset("_MainTex").y -
                        (moveVector.x * _inverse - moveVector.y) * deltaTime;
                    // The horizontal offset is reset to zero; only the vertical scroll carries
                    // over between calls.
                    moveVector.x = 0;
                    _meshRenderer.materials[_numOfMaterial].SetTextureOffset("_MainTex", moveVector);
                }
            }

            /// <summary>
            /// Is tank fall, method cheack cast.
            /// </summary>
            public bool isFly()
            {
                _ray.origin = _originOfRayTrans.position;
                _ray.direction = -_originOfRayTrans.up;
                // True when nothing is hit within _lenghtOfRay along the dot's downward axis.
                return !Physics.Raycast(_ray, _lenghtOfRay);
            }
        }

        [System.Serializable]
        public class Body 
        {
            [SerializeField][Header("Body transform")]
            private Transform _bodyTransform;
            [SerializeField][Header("Lenght of springs")]
            private Vector3 _lenghOfSprings;
            [SerializeField][Header("Power of springs")]
            private float _powerOfSprings;
            [SerializeField][HideInInspector]
            private Vector3 _startPosition;

            /// <summary>
            /// Get body transform and start position of body of tank.
            /// </summary>
            public void StartSettings(Transform bodyTransform) 
            {
                _bodyTransform = bodyTransform;
                // The starting local position is the rest point that Springs pulls the body back
                // toward.
                _startPosition = _bodyTransform.localPosition;
            }

            /// <summary>
            /// Serialize params.
            /// </summary>
            /// <param name="lenghOfSprings">Lenght of springs.</param>
            /// <param name="powerOfSprings">Power of springs.</param>
            public void SerializeParams(Vector3 lenghOfSprings, float powerOfSprings) 
            {
                _lenghOfSprings = lenghOfSprings;
                _powerOfSprings = powerOfSprings;
            }

            /// <summary>
            /// Simulation body springs.
            /// </summary>
            /// <param name="deltaSpeed">delta speed of rigidbody</param>
            /// <param name="deltaTime">Delta time</param>
            public void Springs(Vector3 deltaSpeed, float deltaTime) 
            {
                // The body is shifted against the acceleration, scaled per axis by spring length,
                // then eased back toward rest. Example: deltaSpeed.z 25 and length 0.001 move it
                // −0.025 on z. Power 5 and deltaTime 0.02 give a Lerp factor of 0.1, which
                // recovers a tenth of the offset; a factor of 1 or more snaps it straight to rest.
                deltaSpeed.x = -deltaSpeed.x * _lenghOfSprings.x;
                deltaSpeed.y = -deltaSpeed.y * _lenghOfSprings.y;
                deltaSpeed.z = -deltaSpeed.z * _lenghOfSprings.z;
                _bodyTransform.localPosition += deltaSpeed;
                deltaTime *= _powerOfSprings;
                _bodyTransform.localPosition = Vector3.Lerp(_bodyTransform.localPosition, _startPosition, deltaTime);
            }
        }
    }
}
