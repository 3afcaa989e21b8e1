namespace EVRINORMover
{
    /// <summary>
    /// Movement settings of one tank class, read from Resources "Tank{class}Params" by
    /// Mover.SerializeParams.
    /// </summary>
    public class MoverParams
    {
        public float SpeedMoveMax;
        public float SpeedMove;
        public float SpeedRotMax;
        public float SpeedRot;
        public float CenterMaxX;
        public float CenterMaxY;
        public float CenterMaxZ;
        public float LenghtOfRayRight;
        public float LenghtOfRayLeft;
        public int InverseRight;
        public int InverseLeft;
        public int NumOfMaterial;
        public float LenghOfSpringsX;
        public float LenghOfSpringsY;
        public float LenghOfSpringsZ;
        public float PowerOfSprings;
    }
}
