/*
 * Declares a timer contract with start, pause, resume, invalidate, expiry and elapsed-time
 * members.
 */
namespace Fenrivia.SmartDownloader.Network
{
    internal interface IExpirable
    {
        bool IsExpired { get; }
        float ElapsedTime { get; }
        void Start();
        void Pause();
        void Resume();
        bool Invalidate();
    }
}
