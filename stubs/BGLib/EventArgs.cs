/*
 * Part of the stand-in for the BGLib library (Bluegiga BGAPI codec), which is not available: the event
 * argument classes its delegates name. Written from the callers; the classes whose fields the program reads
 * carry them as readonly fields set by the constructor (the convention of Responses/System/System.cs), the
 * others are empty. Plain type names with "using System;" because of the ...BLE.*.System namespaces.
 */
using System;

namespace dorviVo.SoleConnector.Bluegiga.BLE.Events.ATTClient
{
    /// <summary>
    /// Empty in this stub, unlike BGLib, whose event argument classes hold each parameter of the
    /// BGAPI event as a readonly field set by the constructor. Code that reads a field of any empty
    /// class in this file will not compile against the stub.
    /// </summary>
    public class AttributeFoundEventArgs : EventArgs { }
    public class AttributeValueEventArgs : EventArgs
    {
        public readonly Byte connection;
        public readonly UInt16 atthandle;
        public readonly Byte type;
        public readonly Byte[] value;
        public AttributeValueEventArgs(Byte connection, UInt16 atthandle, Byte type, Byte[] value)
        {
            this.connection = connection;
            this.atthandle = atthandle;
            this.type = type;
            this.value = value;
        }
    }
    public class FindInformationFoundEventArgs : EventArgs
    {
        public readonly Byte connection;
        public readonly UInt16 chrhandle;
        public readonly Byte[] uuid;
        public FindInformationFoundEventArgs(Byte connection, UInt16 chrhandle, Byte[] uuid)
        {
            this.connection = connection;
            this.chrhandle = chrhandle;
            this.uuid = uuid;
        }
    }
    public class GroupFoundEventArgs : EventArgs
    {
        public readonly Byte connection;
        public readonly UInt16 start;
        public readonly UInt16 end;
        public readonly Byte[] uuid;
        public GroupFoundEventArgs(Byte connection, UInt16 start, UInt16 end, Byte[] uuid)
        {
            this.connection = connection;
            this.start = start;
            this.end = end;
            this.uuid = uuid;
        }
    }
    /// <summary>
    /// Empty here, while BGLib's indication event arguments carry the connection and the attribute
    /// handle that was indicated.
    /// </summary>
    public class IndicatedEventArgs : EventArgs { }
    public class ProcedureCompletedEventArgs : EventArgs
    {
        public readonly Byte connection;
        public readonly UInt16 result;
        public readonly UInt16 chrhandle;
        public ProcedureCompletedEventArgs(Byte connection, UInt16 result, UInt16 chrhandle)
        {
            this.connection = connection;
            this.result = result;
            this.chrhandle = chrhandle;
        }
    }
    public class ReadMultipleResponseEventArgs : EventArgs { }
}

namespace dorviVo.SoleConnector.Bluegiga.BLE.Events.Attributes
{
    /// <summary>
    /// Every class in this namespace is empty in the stub; in BGLib each holds the parameters of
    /// its local attribute event.
    /// </summary>
    public class StatusEventArgs : EventArgs { }
    public class UserReadRequestEventArgs : EventArgs { }
    public class ValueEventArgs : EventArgs { }
}

namespace dorviVo.SoleConnector.Bluegiga.BLE.Events.Connection
{
    public class DisconnectedEventArgs : EventArgs
    {
        public readonly Byte connection;
        public readonly UInt16 reason;
        public DisconnectedEventArgs(Byte connection, UInt16 reason)
        {
            this.connection = connection;
            this.reason = reason;
        }
    }
    /// <summary>
    /// Empty here, unlike BGLib, which gives these connection events their parameters as fields.
    /// </summary>
    public class FeatureIndEventArgs : EventArgs { }
    public class RawRXEventArgs : EventArgs { }
    public class StatusEventArgs : EventArgs
    {
        public readonly Byte connection;
        public readonly Byte flags;
        public readonly Byte[] address;
        public readonly Byte address_type;
        public readonly UInt16 conn_interval;
        public readonly UInt16 timeout;
        public readonly UInt16 latency;
        public readonly Byte bonding;
        public StatusEventArgs(Byte connection, Byte flags, Byte[] address, Byte address_type, UInt16 conn_interval, UInt16 timeout, UInt16 latency, Byte bonding)
        {
            this.connection = connection;
            this.flags = flags;
            this.address = address;
            this.address_type = address_type;
            this.conn_interval = conn_interval;
            this.timeout = timeout;
            this.latency = latency;
            this.bonding = bonding;
        }
    }
    public class VersionIndEventArgs : EventArgs { }
}

namespace dorviVo.SoleConnector.Bluegiga.BLE.Events.DFU
{
    public class BootEventArgs : EventArgs { }
}

namespace dorviVo.SoleConnector.Bluegiga.BLE.Events.Flash
{
    public class PSKeyEventArgs : EventArgs { }
}

namespace dorviVo.SoleConnector.Bluegiga.BLE.Events.GAP
{
    public class ModeChangedEventArgs : EventArgs { }
    public class ScanResponseEventArgs : EventArgs
    {
        public readonly SByte rssi;
        public readonly Byte packet_type;
        public readonly Byte[] sender;
        public readonly Byte address_type;
        public readonly Byte bond;
        public readonly Byte[] data;
        public ScanResponseEventArgs(SByte rssi, Byte packet_type, Byte[] sender, Byte address_type, Byte bond, Byte[] data)
        {
            this.rssi = rssi;
            this.packet_type = packet_type;
            this.sender = sender;
            this.address_type = address_type;
            this.bond = bond;
            this.data = data;
        }
    }
}

namespace dorviVo.SoleConnector.Bluegiga.BLE.Events.Hardware
{
    public class ADCResultEventArgs : EventArgs { }
    public class AnalogComparatorStatusEventArgs : EventArgs { }
    public class IOPortStatusEventArgs : EventArgs { }
    public class SoftTimerEventArgs : EventArgs { }
}

namespace dorviVo.SoleConnector.Bluegiga.BLE.Events.SM
{
    public class BondStatusEventArgs : EventArgs
    {
        public readonly Byte bond;
        public readonly Byte keysize;
        public readonly Byte mitm;
        public readonly Byte keys;
        public BondStatusEventArgs(Byte bond, Byte keysize, Byte mitm, Byte keys)
        {
            this.bond = bond;
            this.keysize = keysize;
            this.mitm = mitm;
            this.keys = keys;
        }
    }
    public class BondingFailEventArgs : EventArgs
    {
        public readonly Byte handle;
        public readonly UInt16 result;
        public BondingFailEventArgs(Byte handle, UInt16 result)
        {
            this.handle = handle;
            this.result = result;
        }
    }
    public class PasskeyDisplayEventArgs : EventArgs { }
    public class PasskeyRequestEventArgs : EventArgs { }
    public class SMPDataEventArgs : EventArgs { }
}

namespace dorviVo.SoleConnector.Bluegiga.BLE.Events.System
{
    /// <summary>
    /// All system event classes here carry no fields, unlike their BGLib counterparts, which hold
    /// the parameters of each event.
    /// </summary>
    public class BootEventArgs : EventArgs { }
    public class DebugEventArgs : EventArgs { }
    public class EndpointWatermarkRXEventArgs : EventArgs { }
    public class EndpointWatermarkTXEventArgs : EventArgs { }
    public class NoLicenseKeyEventArgs : EventArgs { }
    public class ProtocolErrorEventArgs : EventArgs { }
    public class ScriptFailureEventArgs : EventArgs { }
}

namespace dorviVo.SoleConnector.Bluegiga.BLE.Responses.ATTClient
{
    /// <summary>
    /// The response argument classes of this namespace are empty in the stub. In BGLib they hold
    /// the response's parameters, in most cases including its result code.
    /// </summary>
    public class AttributeWriteEventArgs : EventArgs { }
    public class ExecuteWriteEventArgs : EventArgs { }
    public class FindByTypeValueEventArgs : EventArgs { }
    public class FindInformationEventArgs : EventArgs { }
    public class IndicateConfirmEventArgs : EventArgs { }
    public class PrepareWriteEventArgs : EventArgs { }
    public class ReadByGroupTypeEventArgs : EventArgs { }
    public class ReadByHandleEventArgs : EventArgs { }
    public class ReadByTypeEventArgs : EventArgs { }
    public class ReadLongEventArgs : EventArgs { }
    public class ReadMultipleEventArgs : EventArgs { }
    public class WriteCommandEventArgs : EventArgs
    {
        public readonly Byte connection;
        public readonly UInt16 result;
        public WriteCommandEventArgs(Byte connection, UInt16 result)
        {
            this.connection = connection;
            this.result = result;
        }
    }
}

namespace dorviVo.SoleConnector.Bluegiga.BLE.Responses.Attributes
{
    public class ReadEventArgs : EventArgs { }
    public class ReadTypeEventArgs : EventArgs { }
    public class SendEventArgs : EventArgs { }
    public class UserReadResponseEventArgs : EventArgs { }
    public class UserWriteResponseEventArgs : EventArgs { }
    public class WriteEventArgs : EventArgs { }
}

namespace dorviVo.SoleConnector.Bluegiga.BLE.Responses.Connection
{
    public class ChannelMapGetEventArgs : EventArgs { }
    public class ChannelMapSetEventArgs : EventArgs { }
    public class DisconnectEventArgs : EventArgs
    {
        public readonly Byte connection;
        public readonly UInt16 result;
        public DisconnectEventArgs(Byte connection, UInt16 result)
        {
            this.connection = connection;
            this.result = result;
        }
    }
    public class FeaturesGetEventArgs : EventArgs { }
    public class GetRssiEventArgs : EventArgs { }
    public class GetStatusEventArgs : EventArgs { }
    public class RawTXEventArgs : EventArgs { }
    public class UpdateEventArgs : EventArgs { }
    public class VersionUpdateEventArgs : EventArgs { }
}

namespace dorviVo.SoleConnector.Bluegiga.BLE.Responses.DFU
{
    public class FlashSetAddressEventArgs : EventArgs { }
    public class FlashUploadEventArgs : EventArgs { }
    public class FlashUploadFinishEventArgs : EventArgs { }
    public class ResetEventArgs : EventArgs { }
}

namespace dorviVo.SoleConnector.Bluegiga.BLE.Responses.Flash
{
    public class ErasePageEventArgs : EventArgs { }
    public class PSDefragEventArgs : EventArgs { }
    public class PSDumpEventArgs : EventArgs { }
    public class PSEraseEventArgs : EventArgs { }
    public class PSEraseAllEventArgs : EventArgs { }
    public class PSLoadEventArgs : EventArgs { }
    public class PSSaveEventArgs : EventArgs { }
    public class ReadDataEventArgs : EventArgs { }
    public class WriteDataEventArgs : EventArgs { }
}

namespace dorviVo.SoleConnector.Bluegiga.BLE.Responses.GAP
{
    /// <summary>
    /// Empty here, unlike BGLib, whose direct-connect response carries its result and the
    /// connection handle.
    /// </summary>
    public class ConnectDirectEventArgs : EventArgs { }
    public class ConnectSelectiveEventArgs : EventArgs { }
    public class DiscoverEventArgs : EventArgs
    {
        public readonly UInt16 result;
        public DiscoverEventArgs(UInt16 result)
        {
            this.result = result;
        }
    }
    public class EndProcedureEventArgs : EventArgs
    {
        public readonly UInt16 result;
        public EndProcedureEventArgs(UInt16 result)
        {
            this.result = result;
        }
    }
    public class SetAdvDataEventArgs : EventArgs { }
    public class SetAdvParametersEventArgs : EventArgs { }
    public class SetDirectedConnectableModeEventArgs : EventArgs { }
    public class SetFilteringEventArgs : EventArgs { }
    public class SetModeEventArgs : EventArgs { }
    public class SetPrivacyFlagsEventArgs : EventArgs { }
    public class SetScanParametersEventArgs : EventArgs
    {
        public readonly UInt16 result;
        public SetScanParametersEventArgs(UInt16 result)
        {
            this.result = result;
        }
    }
}

namespace dorviVo.SoleConnector.Bluegiga.BLE.Responses.Hardware
{
    /// <summary>
    /// Every hardware response class is empty in the stub, unlike BGLib, which gives each the
    /// parameters of its response.
    /// </summary>
    public class ADCReadEventArgs : EventArgs { }
    public class AnalogComparatorConfigIrqEventArgs : EventArgs { }
    public class AnalogComparatorEnableEventArgs : EventArgs { }
    public class AnalogComparatorReadEventArgs : EventArgs { }
    public class I2CReadEventArgs : EventArgs { }
    public class I2CWriteEventArgs : EventArgs { }
    public class IOPortConfigDirectionEventArgs : EventArgs { }
    public class IOPortConfigFunctionEventArgs : EventArgs { }
    public class IOPortConfigIrqEventArgs : EventArgs { }
    public class IOPortConfigPullEventArgs : EventArgs { }
    public class IOPortIrqDirectionEventArgs : EventArgs { }
    public class IOPortIrqEnableEventArgs : EventArgs { }
    public class IOPortReadEventArgs : EventArgs { }
    public class IOPortWriteEventArgs : EventArgs { }
    public class SPIConfigEventArgs : EventArgs { }
    public class SPITransferEventArgs : EventArgs { }
    public class SetRxgainEventArgs : EventArgs { }
    public class SetSoftTimerEventArgs : EventArgs { }
    public class SetTxpowerEventArgs : EventArgs { }
    public class TimerComparatorEventArgs : EventArgs { }
    public class UsbEnableEventArgs : EventArgs { }
}

namespace dorviVo.SoleConnector.Bluegiga.BLE.Responses.SM
{
    public class DeleteBondingEventArgs : EventArgs
    {
        public readonly UInt16 result;
        public DeleteBondingEventArgs(UInt16 result)
        {
            this.result = result;
        }
    }
    public class EncryptStartEventArgs : EventArgs
    {
        public readonly Byte handle;
        public readonly UInt16 result;
        public EncryptStartEventArgs(Byte handle, UInt16 result)
        {
            this.handle = handle;
            this.result = result;
        }
    }
    public class GetBondsEventArgs : EventArgs
    {
        public readonly Byte bonds;
        public GetBondsEventArgs(Byte bonds)
        {
            this.bonds = bonds;
        }
    }
    public class PasskeyEntryEventArgs : EventArgs { }
    public class SetBondableModeEventArgs : EventArgs
    {
        public SetBondableModeEventArgs()
        {
        }
    }
    public class SetOobDataEventArgs : EventArgs { }
    public class SetParametersEventArgs : EventArgs { }
    public class WhitelistBondsEventArgs : EventArgs { }
}

namespace dorviVo.SoleConnector.Bluegiga.BLE.Responses.System
{
    /// <summary>
    /// Empty here, unlike BGLib, whose system responses such as the address query carry their
    /// parameters as fields.
    /// </summary>
    public class AddressGetEventArgs : EventArgs { }
    public class EndpointTXEventArgs : EventArgs { }
    public class GetConnectionsEventArgs : EventArgs { }
    public class GetCountersEventArgs : EventArgs { }
    public class GetInfoEventArgs : EventArgs { }
    public class HelloEventArgs : EventArgs { }
    public class ReadMemoryEventArgs : EventArgs { }
    public class RegReadEventArgs : EventArgs { }
    public class RegWriteEventArgs : EventArgs { }
    public class ResetEventArgs : EventArgs { }
    public class WhitelistAppendEventArgs : EventArgs { }
}

namespace dorviVo.SoleConnector.Bluegiga.BLE.Responses.Test
{
    public class ChannelModeEventArgs : EventArgs { }
    public class DebugEventArgs : EventArgs { }
    public class GetChannelMapEventArgs : EventArgs { }
    public class PHYEndEventArgs : EventArgs { }
    public class PHYRXEventArgs : EventArgs { }
    public class PHYResetEventArgs : EventArgs { }
    public class PHYTXEventArgs : EventArgs { }
}
