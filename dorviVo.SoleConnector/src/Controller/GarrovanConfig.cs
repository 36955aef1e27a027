/*
 * Holds fixed byte identifiers, side identifiers and response key strings, all as static readonly
 * fields on a struct with no instance state. The fields are readonly rather than const, so their
 * values are read at run time. As a result they cannot be used as switch case labels or attribute
 * arguments.
 */
using System;

namespace dorviVo.SoleConnector.Controller
{
	/// <summary>
	/// An instance, including default(GarrovanConfig), carries no data. Every member is reached
	/// through the type name.
	/// </summary>
	public struct GarrovanConfig
	{
		public static readonly ushort Notify_handle_offset = 1;
		/// <summary>
		/// Right is 1 and left is 2. The two values differ, so a side can be told apart by this
		/// number alone.
		/// </summary>
		public static readonly Int64 Sole_Id_Right = 1;
		public static readonly Int64 Sole_Id_Left = 2;
		public static readonly byte[] Sole_Identify_Left = { 0x53, 0x31, 0x4C };               // Hex-encoded User data for indentify sole S1L
		public static readonly byte[] Sole_Identify_Right = { 0x53, 0x31, 0x52 };               // Hex-encoded User data for indentify sole S1R

		public static readonly byte[] Notify_enable = { 0x01, 0x00 };                         //Enable notifications
		public static readonly byte[] Company_ID = { 0xE2, 0x05 };                          // compan ID for @home BT 
		public static readonly byte[] BLE_Service_UUID = { 0x00, 0x28 };              // Service UUID for BT 

		/// <summary>
		/// All ten UUID arrays below are sixteen bytes long and share every byte except the one at
		/// index 12. An edit to the shared bytes must therefore be repeated in each array to keep
		/// them in step.
		/// </summary>
		public static readonly byte[] Garrovan_Primary_UUID = { 0xF6, 0x5F, 0x3D, 0xD7, 0xF8, 0x09, 0x5F, 0xB9, 0x9C, 0x46, 0x05, 0x5B, 0x01, 0x00, 0x5A, 0xA9 };
		public static readonly byte[] UUID_Rx_Primary = { 0xF6, 0x5F, 0x3D, 0xD7, 0xF8, 0x09, 0x5F, 0xB9, 0x9C, 0x46, 0x05, 0x5B, 0x03, 0x00, 0x5A, 0xA9 };
		public static readonly byte[] UUID_Tx_Primary = { 0xF6, 0x5F, 0x3D, 0xD7, 0xF8, 0x09, 0x5F, 0xB9, 0x9C, 0x46, 0x05, 0x5B, 0x02, 0x00, 0x5A, 0xA9 };
		public static readonly byte[] UUID_Rx_Primary_Sync = { 0xF6, 0x5F, 0x3D, 0xD7, 0xF8, 0x09, 0x5F, 0xB9, 0x9C, 0x46, 0x05, 0x5B, 0x05, 0x00, 0x5A, 0xA9 };
		public static readonly byte[] UUID_Rx_Primary_Rdy = { 0xF6, 0x5F, 0x3D, 0xD7, 0xF8, 0x09, 0x5F, 0xB9, 0x9C, 0x46, 0x05, 0x5B, 0x06, 0x00, 0x5A, 0xA9 };
		public static readonly byte[] UUID_Rx_Primary_Blocking = { 0xF6, 0x5F, 0x3D, 0xD7, 0xF8, 0x09, 0x5F, 0xB9, 0x9C, 0x46, 0x05, 0x5B, 0x0B, 0x00, 0x5A, 0xA9 };
		public static readonly byte[] UUID_Rx_Primary_Pressure = { 0xF6, 0x5F, 0x3D, 0xD7, 0xF8, 0x09, 0x5F, 0xB9, 0x9C, 0x46, 0x05, 0x5B, 0x07, 0x00, 0x5A, 0xA9 };
		public static readonly byte[] UUID_Rx_Primary_Accel = { 0xF6, 0x5F, 0x3D, 0xD7, 0xF8, 0x09, 0x5F, 0xB9, 0x9C, 0x46, 0x05, 0x5B, 0x09, 0x00, 0x5A, 0xA9 };
		public static readonly byte[] UUID_Rx_Primary_Gyro = { 0xF6, 0x5F, 0x3D, 0xD7, 0xF8, 0x09, 0x5F, 0xB9, 0x9C, 0x46, 0x05, 0x5B, 0x0C, 0x00, 0x5A, 0xA9 };
		public static readonly byte[] UUID_Rx_Primary_Magn = { 0xF6, 0x5F, 0x3D, 0xD7, 0xF8, 0x09, 0x5F, 0xB9, 0x9C, 0x46, 0x05, 0x5B, 0x0E, 0x00, 0x5A, 0xA9 };

		#region Response names


		/// <summary>
		/// The field names do not mirror the strings. Sync_Info_DataSet holds "sync_info_dataset"
		/// while Sync_DataSet holds "sync_info", so search for keys by string value, not by field
		/// name.
		/// </summary>
		public static readonly string Sync_Info_DataSet = "sync_info_dataset";
		public static readonly string Sync_DataSet = "sync_info";

		/// <summary>
		/// Each key below carries a "record_" prefix except Record_Module_Active, whose value is
		/// plain "module_active". Its prefix does not match the others.
		/// </summary>
		public static readonly string Record_Pressure_Status = "record_pressure_status";
		public static readonly string Record_Acceleration_Status = "record_accel_status";
		public static readonly string Record_Gyro_Status = "record_gyro_status";
		public static readonly string Record_Magn_Status = "record_magn_status";
        public static readonly string Record_Module_Active = "module_active";


		public static readonly string Sole_Id = "sole_id";
		public static readonly string Status_DataSet = "status_dataset";
		public static readonly string Status_Primary = "status_data_primary";
		public static readonly string Status_Secondary = "status_data_secondary";
		public static readonly string Info_Primary = "info_data_primary";
		public static readonly string Info_Secondary = "info_data_secondary";
		public static readonly string Interaction_State = "interaction_state";
		/// <summary>
		/// Several keys here differ from their field names. Battery_Info is "battery",
		/// SoleStatus_Info is "sole_status" and Charging_Info is "is_charging", so match on the
		/// strings.
		/// </summary>
		public static readonly string Battery_Info = "battery";
		public static readonly string SoleStatus_Info = "sole_status";
		public static readonly string Charging_Info = "is_charging";
		public static readonly string Status_Flash = "flash_status";
		public static readonly string Flash_WipeInProgress = "flash_wipe_in_progress";
		public static readonly string Flash_IsEmpty = "flash_is_empty";
		public static readonly string Record_Status = "record_status";	
		public static readonly string Record_DataTransmitted = "record_data_transmitted";

		/// <summary>
		/// Firmware and secondary info keys follow the "_dataset" suffix pattern used by most
		/// dataset keys in this struct.
		/// </summary>
		public static readonly string FirmwareInfo_DataSet = "firmware_info_dataset";
		public static readonly string SecondaryInfo_DataSet = "secondary_info_dataset";
		public static readonly string Mac_Address = "mac_address";
		public static readonly string Product_Id = "product_id";
		public static readonly string Firmware_Version = "firmware_version";

		/// <summary>
		/// The pressure fields hold "sensor_dataset" and "sensor_data", not any string containing
		/// "pressure". Text searches for the key must use the value.
		/// </summary>
		public static readonly string Pressure_Dataset = "sensor_dataset";
		public static readonly string Pressure_Data = "sensor_data";
		public static readonly string Timestamp = "timestamp";
		/// <summary>
		/// Accel_Dataset spells its value out in full as "accelerometer_dataset", while the gyro
		/// and magn keys use the short forms that match their field names.
		/// </summary>
		public static readonly string Accel_Dataset = "accelerometer_dataset";
		public static readonly string Accel_Data = "accelerometer_data";
		public static readonly string Gyro_Dataset = "gyro_dataset";
		public static readonly string Gyro_Data = "gyro_data";
		public static readonly string Magn_Dataset = "magn_dataset";
		public static readonly string Magn_Data = "magn_data";

		/// <summary>
		/// The three force component keys share the "grf_" prefix and "_value" suffix and differ
		/// only in the axis letter.
		/// </summary>
		public static readonly string GRF_Dataset = "grf_dataset";
		public static readonly string Estimation_Type = "estimation_type";
		public static readonly string GRF_X = "grf_x_value";
		public static readonly string GRF_Y = "grf_y_value";
		public static readonly string GRF_Z = "grf_z_value";

		#endregion

	}
}
