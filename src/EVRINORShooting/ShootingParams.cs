namespace EVRINORShooting
{
    /// <summary>
    /// Tower, cannon and bullet settings of one tank class, read from Resources
    /// "Tank{class}ShootParams" by Shooting.SerializeParams.
    /// </summary>
    public class ShootingParams
    {
        public float TowerLeftBorder;
        public float TowerRightBorder;
        public float TowerSpeed;
        public float CannonUpBorder;
        public float CannonDownBorder;
        public float CannonSpeed;
        public float CannonBackForce;
        public float CannonBackForceSpeed;
        public float ShootRate;
        public string BulletName;
        public int BulletSum;
        public float BulletRate;
        public float BulletLife;
        public float BulletStartSpeed;
        public float GravityX;
        public float GravityY;
        public float GravityZ;
        public string ExplName;
        public float ExplLifeTime;
    }
}
