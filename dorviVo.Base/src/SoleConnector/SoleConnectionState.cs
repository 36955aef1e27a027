/*
 * Six connection states, Connecting = 0 through ConnectionError = 5, carried by
 * ConnectionStateChangedEvent.
 */
namespace dorviVo.Base.SoleConnector
{
    public enum SoleConnectionState
    {
        Connecting, Connected, Reconnecting, Disconnected, NotAvailable, ConnectionError
    }
}
