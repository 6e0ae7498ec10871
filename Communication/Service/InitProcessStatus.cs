/*
 * Delegate type for progress setup, taking a range, a start and a step.
 */
namespace Communication.Service
{
    public delegate void InitProcessStatus(int min, int max, int start = 0, int step = 1);
}
