/*
 * IProtocol states, from Default through connecting and connected, to a wrong code or no client.
 */
namespace MagnuM
{
    public enum EProtocolState
    {
        Default,
        Connecting,
        Connected,
        WrongCode,
        NoClient
    }
}
