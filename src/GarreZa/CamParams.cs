namespace GarreZa
{
    /// <summary>
    /// Camera settings of one tank class, read from Resources "Tank{class}CamParams" by
    /// CameraClass.SerializeParams.
    /// </summary>
    public class CamParams
    {
        public float Speed;
        public float OffSetPosX;
        public float OffSetPosY;
        public float OffSetPosZ;
        public float OffSetRotX;
        public float OffSetRotY;
        public float OffSetRotZ;
    }
}
