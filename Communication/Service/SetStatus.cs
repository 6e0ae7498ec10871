/*
 * Delegate type receiving a ConnectionStatus, the same shape as PerformStep.
 */
namespace Communication.Service
{
    public delegate void SetStatus(ConnectionStatus status);
}
