/*
 * Delegate type for a method that takes a ConnectionStatus and returns nothing.
 */
namespace Communication.Service
{
    public delegate void PerformStep(ConnectionStatus status);
}
