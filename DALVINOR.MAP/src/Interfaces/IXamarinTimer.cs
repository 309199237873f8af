/*
 * Internal timer contract: start, stop and restart, plus running and recurring flags.
 */
namespace DALVINOR.MAP.Interfaces
{
    interface IXamarinTimer
    {
        bool IsRecurring { get; }
        bool IsRunning { get; }
        void Restart();
        void Start();
        void Stop();
    }
}
