/*
 * Defines event argument types that carry the fields of Bluetooth Low Energy system responses, one
 * class per response, grouped by region. Each class takes its values in its constructor and
 * exposes them as readonly public fields, so they cannot change after the event is raised.
 */
using System;
using dorviVo.SoleConnector.Bluegiga;
using dorviVo.SoleConnector.Bluegiga.BLE;

namespace dorviVo.SoleConnector.Bluegiga.BLE.Responses.System {

#region Whitelist_remove
public class WhitelistRemoveEventArgs : EventArgs {
    public readonly UInt16 result;
    public WhitelistRemoveEventArgs(UInt16 result) {
        this.result = result;
    }
}
#endregion
#region Whitelist_clear
public class WhitelistClearEventArgs : EventArgs {
    public WhitelistClearEventArgs() {
    }
}
#endregion
#region Endpoint_rx
/// <summary>
/// Keeps both the result code and the received bytes; the array reference is stored as passed, so a
/// handler sees the same array the caller supplied.
/// </summary>
public class EndpointRXEventArgs : EventArgs {
    public readonly UInt16 result;
    public readonly Byte[] data;
    public EndpointRXEventArgs(UInt16 result, Byte[] data) {
        this.result = result;
        this.data = data;
    }
}
#endregion
#region Endpoint_set_watermarks
public class EndpointSetWatermarksEventArgs : EventArgs {
    public readonly UInt16 result;
    public EndpointSetWatermarksEventArgs(UInt16 result) {
        this.result = result;
    }
}
#endregion
#region Aes_setkey
/// <summary>
/// Has no fields, so raising it signals only that the response arrived.
/// </summary>
public class AesSetkeyEventArgs : EventArgs {
    public AesSetkeyEventArgs() {
    }
}
#endregion
#region Aes_encrypt
public class AesEncryptEventArgs : EventArgs {
    public readonly Byte[] data;
    public AesEncryptEventArgs(Byte[] data) {
        this.data = data;
    }
}
#endregion
#region Aes_decrypt
public class AesDecryptEventArgs : EventArgs {
    public readonly Byte[] data;
    public AesDecryptEventArgs(Byte[] data) {
        this.data = data;
    }
}
#endregion
} // End of namespace dorviVo.SoleConnector.Bluegiga.BLE.Responses.System
