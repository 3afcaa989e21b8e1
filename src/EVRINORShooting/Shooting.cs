/*
 * Aims a tank's turret and fires its projectiles. StartSettings finds the Tower and its Cannon
 * under Body, then loads per-class tuning from JSON. Guidance yaws the tower and pitches the
 * cannon toward a target within angle limits and eases the cannon back from recoil. Shoot starts a
 * coroutine on the tank script that fires a burst of projectiles. Each projectile moves once per
 * physics step along a path bent by a gravity vector until a raycast hit or the end of its
 * lifetime, and a hit spawns an explosion and may deal damage. The cannon's _shootEnum field is
 * the lock that spaces shots by the shoot rate.
 */
using UnityEngine;
using System.Collections;
using Newtonsoft.Json;
using Core.Utilitys;

namespace EVRINORShooting
{
    [System.Serializable]
    public class Shooting
    {
        [SerializeField][Header("Tank main script")]
        private TankMain_Scr _tankMainScr;
        private Vector3 _bufferVector3;
        [SerializeField][Header("Tower")]
        private Tower _tower = new Tower();
        [SerializeField][Header("Cannon")]
        private Cannon _cannon = new Cannon();
        [SerializeField][Header("Depart things")]
        private DepartThing _departThing = new DepartThing();

        public void StartSettings (Transform selfTransform, TankMain_Scr tankMainScript, int classOfTank)
        {
            _tankMainScr = tankMainScript;

            // The cannon is a child of the tower, so the tower's yaw carries it and the cannon
            // only needs pitch.
            _tower.StartSettings(selfTransform.FindChild("Body").FindChild("Tower"));
            _cannon.StartSettings(selfTransform.FindChild("Body").FindChild("Tower").FindChild("Cannon"));
            // Runs after the transforms are found and overwrites the inspector values with the
            // JSON ones.
            SerializeParams(classOfTank);
        }

        //move tower and cannon
        public void Guidance(Transform targetTrans, float deltaTime)
        {
            _tower.Guidance(targetTrans, deltaTime);
            _cannon.Guidance(targetTrans, deltaTime);
        }

        //open fire
        public void Shoot()
        {
            _cannon.Shoot(_tankMainScr, _departThing);
        }

        //get params from json
        public void SerializeParams(int classOfTank)
        {
            try
            {
                // The resource name comes from the class, e.g. class 3 reads "Tank3ShootParams".
                // Any load or parse error is caught and logged, and parts not yet reached keep
                // their earlier values.
                TextAsset shootParams = Resources.Load<TextAsset>("Tank" + classOfTank.ToString() + "ShootParams");

                ShootingParams deserializeParams = JsonConvert.DeserializeObject<ShootingParams>(shootParams.text);

                _tower.SerializeParams(
                    deserializeParams.TowerLeftBorder,
                    deserializeParams.TowerRightBorder,
                    deserializeParams.TowerSpeed);

                _cannon.SerializeParams(
                    deserializeParams.CannonUpBorder,
                    deserializeParams.CannonDownBorder,
                    deserializeParams.CannonSpeed,
                    deserializeParams.CannonBackForce,
                    deserializeParams.CannonBackForceSpeed,
                    deserializeParams.ShootRate);

                // Projectile and explosion are prefab names loaded here; the three gravity numbers
                // form the vector added to each projectile step.
                _departThing.SerializeParams(
                    deserializeParams.BulletName,
                    deserializeParams.BulletSum,
                    deserializeParams.BulletRate,
                    deserializeParams.BulletLife,
                    deserializeParams.BulletStartSpeed,
                    new Vector3(deserializeParams.GravityX,
                    deserializeParams.GravityY,
                    deserializeParams.GravityZ),
                    deserializeParams.ExplName,
                    deserializeParams.ExplLifeTime);
            }
            catch (System.Exception e)
            {
                Debug.Log(e.Message);
            }
        }

        [System.Serializable]
        public class Tower
        {
            [SerializeField][Header("Tower transform")]
            private Transform _trans;
            [SerializeField][Header("Left border angle")]
            private float _lBorder;
            [SerializeField][Header("Right border angle")]
            private float _rBorder;
            [SerializeField][Header("Speed of tower")]
            private float _speed;

            private Vector3 _bufferVector3;

            public void StartSettings (Transform towerTransform)
            {
                _trans = towerTransform;
            }

            //set params
            public void SerializeParams(float lBorder, float rBorder, float speed)
            {
                _lBorder = lBorder;
                _rBorder = rBorder;
                _speed = speed;
            }

            //aim tower to target
            public void Guidance(Transform targetTrans, float deltaTime)
            {
                // Current angles are saved first because LookAt overwrites the rotation; the
                // rotation is then rebuilt from the saved values.
                _bufferVector3 = _trans.localEulerAngles;
                _trans.LookAt(targetTrans);
                
                // Only yaw survives; pitch and roll are forced to zero.
                _bufferVector3.x = 0;
                // LerpAngle takes the shorter way round; example: current 350, target 10 and
                // factor 0.5 give 360, which the next step turns into 0 before clamping.
                _bufferVector3.y = Mathf.LerpAngle(_bufferVector3.y, _trans.localEulerAngles.y, deltaTime * _speed);
                // Mapping into −180 to 180 lets borders be given as signed angles, e.g. 300
                // becomes −60 before the clamp.
                if (_bufferVector3.y > 180)
                    _bufferVector3.y -= 360;
                _bufferVector3.y = Mathf.Clamp(_bufferVector3.y, _lBorder, _rBorder);
                
                _bufferVector3.z = 0;
                _trans.localEulerAngles = _bufferVector3;
            }
        }

        //cannon transform
        [System.Serializable]
        public class Cannon
        {
            [SerializeField][Header("Cannon transform")]
            private Transform _trans;
            [SerializeField][Header("Up border angle")]
            private float _upBorder;
            [SerializeField][Header("Down border angle")]
            private float _downBorder;
            [SerializeField][Header("Speed of cannon")]
            private float _speed;
            [SerializeField][Header("Backforce")]
            private float _backForce;
            [SerializeField][Header("Backforce speed")]
            private float _backForceSpeed;
            [SerializeField][Header("Shoot point")]
            private Transform _shootPointTrans;
            [SerializeField][Header("Shoot rate")]
            private float _shootRate;

            private Vector3 _startPosition;
            private Vector3 _bufferVector3;
            private IEnumerator _shootEnum;

            public void StartSettings (Transform cannonTrans)
            {
                _trans = cannonTrans;
                _shootPointTrans = _trans.FindChild("ShootPoint");
                _startPosition = _trans.localPosition;
            }

            //set params
            public void SerializeParams(float upBorder, float downBorder, float speed, float backForce, float backForceSpeed, float shootRate)
            {
                _upBorder = upBorder;
                _downBorder = downBorder;
                _speed = speed;
                _backForce = backForce;
                _backForceSpeed = backForceSpeed;
                _shootRate = shootRate;
            }

            //aim cannon to target
            public void Guidance(Transform targetTrans, float deltaTime)
            {
                _bufferVector3 = _trans.localEulerAngles;
                _trans.LookAt(targetTrans);

                _bufferVector3.x = Mathf.LerpAngle(_bufferVector3.x, _trans.localEulerAngles.x, deltaTime * _speed);
                if (_bufferVector3.x > 180)
                    _bufferVector3.x -= 360;
                // Mathf.Clamp needs _upBorder ≤ _downBorder; a positive x angle tips the forward
                // axis down, so the upward limit is the smaller number.
                _bufferVector3.x = Mathf.Clamp(_bufferVector3.x, _upBorder, _downBorder);
                // Yaw and roll are zeroed because the tower already provides yaw.
                _bufferVector3.y = 0;
                _bufferVector3.z = 0;

                _trans.localEulerAngles = _bufferVector3;

                // Recoil recovery happens here, so the cannon only returns toward its rest
                // position while Guidance keeps being called.
                _trans.localPosition = Vector3.Lerp(_trans.localPosition, _startPosition, deltaTime * _backForceSpeed);
            }

            //shoot
            public void Shoot(TankMain_Scr tankMainScr, DepartThing departThing)
            {
                // While a cycle is running the field is non-null and extra Shoot calls are
                // ignored.
                if (_shootEnum != null) return;

                _shootEnum = ShootEnum(tankMainScr, departThing);
                // Coroutines run on the tank's MonoBehaviour, since these serializable classes
                // cannot start them.
                tankMainScr.StartCoroutine(_shootEnum);

                // Kicks the cannon back along its world forward axis; Guidance later eases it
                // home.
                _trans.position -= _trans.forward * _backForce; 
            }

            //enum shoot
            private IEnumerator ShootEnum(TankMain_Scr tankMainScr, DepartThing departThing)
            {
                // The burst runs as its own coroutine, so projectiles keep firing while this cycle
                // waits.
                tankMainScr.StartCoroutine(departThing.StartFly(tankMainScr, _shootPointTrans));

                // Example: a shoot rate of 1 s clears the shoot flag and sends state at 0.5 s, and
                // unlocks the next shot at 1 s.
                yield return new WaitForSeconds(_shootRate / 2);

                tankMainScr.SetShoot(false);

                (tankMainScr as Tank_Scr).SendBytes();

                yield return new WaitForSeconds(_shootRate / 2);

                // Clearing the field lets the next Shoot call start a new cycle.
                _shootEnum = null;
            }
        }

        [System.Serializable]
        public class DepartThing
        {
            [SerializeField][Header("Depart thing")]
            private GameObject _departThing;
            [SerializeField][Header("Sum of things")]
            private int _thingsSum;
            [SerializeField][Header("Rate of things")]
            private float _thingsRate;
            [SerializeField][Header("Lifetime")]
            private float _lifeTime;
            [SerializeField][Header("Start speed")]
            private float _startSpeed;
            [SerializeField][Header("Gravity")]
            private Vector3 _gravity;
            [SerializeField][Header("Explosion prefab")]
            private GameObject _explosionPref;
            [SerializeField][Header("Explosion lifetime")]
            private float _explLifeTime;

            private int _incrementI;

            //set params
            public void SerializeParams(
                string departThing,
                int thingSum,
                float thingsRate,
                float lifeTime,
                float startSpeed,
                Vector3 gravity,
                string explosionPref,
                float explLifeTime)
            {
                _departThing = Resources.Load<GameObject>(departThing);
                _thingsSum = thingSum;
                _thingsRate = thingsRate;
                _lifeTime = lifeTime;
                _startSpeed = startSpeed;
                _gravity = gravity;
                _explosionPref = Resources.Load<GameObject>(explosionPref);
                _explLifeTime = explLifeTime;
            }

            //start shoot enum
            public IEnumerator StartFly(TankMain_Scr tankMainScr, Transform shootPointTrans)
            {
                // Fires _thingsSum projectiles _thingsRate seconds apart, each with its own sound
                // and flight coroutine; example: 3 and 0.1 fire at 0, 0.1 and 0.2 s, and 0 fires
                // none.
                for (int incrementI = 0; incrementI < _thingsSum; incrementI++)
                {
                    tankMainScr.PlayAudioShot();
                    tankMainScr.StartCoroutine(Fly(shootPointTrans));
                    yield return new WaitForSeconds(_thingsRate);
                }
            }

            //calculate beezier trajectory
            private IEnumerator Fly(Transform shootPointTrans)
            {
                GameObject bufferGO = GameObject.Instantiate(_departThing);
                Transform bulletTrans = bufferGO.transform;
                bufferGO.transform.position = shootPointTrans.position;
                bufferGO.transform.rotation = shootPointTrans.rotation;

                float startTime = Time.time;

                Vector3 oldPos = bulletTrans.position;
                // Speed becomes distance per physics step; example: 50 and a fixed step of 0.02
                // give 1 unit.
                float speed = _startSpeed * Time.fixedDeltaTime;
                Vector3 newPos = bulletTrans.position + bulletTrans.forward * speed + _gravity * Time.fixedDeltaTime;

                Ray ray = new Ray(bulletTrans.position, bulletTrans.forward);
                RaycastHit hit;
                // Each step first casts ahead by the distance of the last move, ignoring triggers;
                // a hit ends the loop with hit filled in.
                while (!Physics.Raycast(ray, out hit, speed, Physics.AllLayers, QueryTriggerInteraction.Ignore))
                {
                    // The next point adds one forward step and one gravity step, and LookAt turns
                    // the projectile along it, so its forward axis bends over time.
                    newPos = bulletTrans.position + bulletTrans.forward * speed + _gravity * Time.fixedDeltaTime;

                    bulletTrans.LookAt(newPos);
                    bulletTrans.position = newPos;

                    // The ray length follows the real step; example: forward 1 plus gravity (0,
                    // −9.8, 0) × 0.02 = 0.196 down gives about 1.019.
                    speed = Vector3.Distance(oldPos, newPos);
                    oldPos = bulletTrans.position;

                    yield return new WaitForFixedUpdate();

                    // Lifetime is checked after each step; running out leaves the loop without a
                    // valid hit.
                    if (Time.time - startTime >= _lifeTime)
                    {
                        break;
                    }

                    ray.origin = bulletTrans.position;
                    ray.direction = bulletTrans.forward;
                }

                GameObject.Destroy(bufferGO);

                //if it`s not hit the wall
                if (Time.time - startTime < _lifeTime)
                {
                    bufferGO = GameObject.Instantiate(_explosionPref, hit.point, Quaternion.LookRotation(hit.normal));
                    GameObject.Destroy(bufferGO, _explLifeTime);

                    // Hits on an object tagged "Shield" get an explosion but no damage.
                    if (!hit.transform.CompareTag("Shield"))
                    {
                        var damageableThing = hit.transform.GetComponentInParent<IDamageable>();
                        // Damage is skipped while the hit object's root has an active child named
                        // "Ball"; otherwise a fixed 25 is dealt.
                        if (damageableThing != null && !hit.transform.root.FindChild("Ball").gameObject.activeSelf)
                        {
                            damageableThing.Damage(25);
                        }
                    }
                }
            }
        }
    }
}
