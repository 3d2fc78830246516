/*
 * Result states of an operation, from success through timeout and errors.
 */
namespace MagnuM
{
    public enum ENOpResultState
    {
        Succes,
        Authorized,
        Already,
        OpTimeout,
        ConnectionError,
        Error
    }
}
