namespace Assets.Race_Hub_Scripts.Services.SimData.SimClasses.PMR_UDPFormat
{
    /// <summary>
    /// A vector of the game's world or car space; y points up.
    /// </summary>
    public struct Vec3
    {
        public float x;
        public float y;
        public float z;
    }
}
