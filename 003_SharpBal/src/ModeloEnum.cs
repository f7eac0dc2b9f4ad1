/*
 * Lists the scale models Balanca.Modelo accepts; its setter handles balFilizola only.
 */
namespace SharpBal
{
    public enum ModeloEnum
    {
        /// <summary>
        /// SharpBal.Devices.Filizola.FilizolaDeviceOld
        /// </summary>
        balFilizola,
    }
}
