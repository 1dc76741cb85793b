
/*
 * Declares an empty class UDPFormat with no members or behavior.
 */
namespace Assets.Race_Hub_Scripts.Services.SimData.UDP
{
    class UDPFormat
    {
    }
}
