/*
 * Holds one sole's link record: its address and address type, bonding handle, signal strength,
 * name bytes and the attribute handles for its data channels.
 */
namespace dorviVo.SoleConnector.Controller
{
    public struct GarrovanSole
    {
        public byte primary_sole_addr_type;
        public byte bonding_handle;
        public double rssi_dbm;
        /// <summary>
        /// Copying this struct copies only the array references, so every copy shares the same
        /// address and name arrays.
        /// </summary>
        public byte[] primary_sole_addr;
        public byte[] primary_sole_name;
        public ushort att_handle_RX_primary_data;
        public ushort att_handle_TX_primary_data;
        public ushort att_handle_RX_primary_sync;
        public ushort att_handle_RX_primary_rdy;
        public ushort att_handle_RX_primary_blocking;
        public ushort att_handle_RX_primary_pressure;
        public ushort att_handle_RX_primary_accel;
        public ushort att_handle_RX_primary_gyro;
        public ushort att_handle_RX_primary_magn;
    }
}
