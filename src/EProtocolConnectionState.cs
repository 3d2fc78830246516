/*
 * Outcomes of IProtocol.ConnectAsync: connected, wrong code, system not found, or timeout.
 */
namespace MagnuM
{
    public enum EProtocolConnectionState
    {
        Connected,
        WrongCode,
        SysNotFound,
        ConnectionTimeout
    }
}
