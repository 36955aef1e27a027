/*
 * Turns a nullable GATT protocol error code from Windows Bluetooth into the name of the matching
 * GattProtocolError constant, for readable error text. A single static method compares the code
 * against the constants one after another, returns on the first match and falls back to "Unknown"
 * when nothing matches.
 */
namespace dorviVo.Ble
{
    /// <summary>
    /// Windows uwp extension class for translating the exception codes to text.
    /// </summary>
    public static class GattProtocolErrorHelper
    {
        /// <summary>
        /// Translate the exception code to text.
        /// </summary>
        /// <param name="error"></param>
        /// <returns>Error string.</returns>
        public static string ToString(byte? error)
        {
            // Each test compares a byte? with a byte through lifted nullable equality, so a null
            // error never matches and drops through every check. The returned strings are written
            // by hand rather than taken from the constant, so each one must be kept in step with
            // the constant compared on its line.
            if (error == Windows.Devices.Bluetooth.GenericAttributeProfile.GattProtocolError.AttributeNotFound) { return "AttributeNotFound"; }
            if (error == Windows.Devices.Bluetooth.GenericAttributeProfile.GattProtocolError.AttributeNotLong) { return "AttributeNotLong"; }
            if (error == Windows.Devices.Bluetooth.GenericAttributeProfile.GattProtocolError.InsufficientAuthentication) { return "InsufficientAuthentication"; }
            if (error == Windows.Devices.Bluetooth.GenericAttributeProfile.GattProtocolError.InsufficientAuthorization) { return "InsufficientAuthorization"; }
            if (error == Windows.Devices.Bluetooth.GenericAttributeProfile.GattProtocolError.InsufficientEncryption) { return "InsufficientEncryption"; }
            if (error == Windows.Devices.Bluetooth.GenericAttributeProfile.GattProtocolError.InsufficientEncryptionKeySize) { return "InsufficientEncryptionKeySize"; }
            if (error == Windows.Devices.Bluetooth.GenericAttributeProfile.GattProtocolError.InsufficientResources) { return "InsufficientResources"; }
            if (error == Windows.Devices.Bluetooth.GenericAttributeProfile.GattProtocolError.InvalidAttributeValueLength) { return "InvalidAttributeValueLength"; }
            if (error == Windows.Devices.Bluetooth.GenericAttributeProfile.GattProtocolError.InvalidHandle) { return "InvalidHandle"; }
            if (error == Windows.Devices.Bluetooth.GenericAttributeProfile.GattProtocolError.InvalidOffset) { return "InvalidOffset"; }
            if (error == Windows.Devices.Bluetooth.GenericAttributeProfile.GattProtocolError.InvalidPdu) { return "InvalidPdu"; }
            if (error == Windows.Devices.Bluetooth.GenericAttributeProfile.GattProtocolError.PrepareQueueFull) { return "PrepareQueueFull"; }
            if (error == Windows.Devices.Bluetooth.GenericAttributeProfile.GattProtocolError.ReadNotPermitted) { return "ReadNotPermitted"; }
            if (error == Windows.Devices.Bluetooth.GenericAttributeProfile.GattProtocolError.RequestNotSupported) { return "RequestNotSupported"; }
            if (error == Windows.Devices.Bluetooth.GenericAttributeProfile.GattProtocolError.UnlikelyError) { return "UnlikelyError"; }
            if (error == Windows.Devices.Bluetooth.GenericAttributeProfile.GattProtocolError.UnsupportedGroupType) { return "UnsupportedGroupType"; }
            if (error == Windows.Devices.Bluetooth.GenericAttributeProfile.GattProtocolError.WriteNotPermitted) { return "WriteNotPermitted"; }
            // Reached for null and for any byte that no listed constant equals, so callers get the
            // same text for a missing code and an unlisted one and cannot tell these two cases
            // apart from the result.
            return "Unknown";
        }
    }
}
