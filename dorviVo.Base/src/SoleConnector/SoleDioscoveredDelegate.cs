/*
 * Callback type that receives each discovered device, matching the discovery Action of
 * StartScanningAsync.
 */
namespace dorviVo.Base.SoleConnector
{
    public delegate void SoleDioscoveredDelegate(ISoleDevice soleDevice);
}
