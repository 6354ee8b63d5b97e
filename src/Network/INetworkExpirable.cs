/*
 * Timeout tracker whose TimeoutType is CONNECT (0) or READ (1). Start, Pause, Resume and OnConnect
 * drive it, ElapsedTime is a float, and Invalidate returns a bool.
 */
namespace Fenrivia.SmartDownloader.Network {
    enum TimeoutType {
        CONNECT = 0,
        READ,
    }

    interface INetworkExpirable {
        TimeoutType TimeoutType { get; }
        bool IsExpired { get; }
        float ElapsedTime { get; }
        
        void OnConnect();
        void Start();
        void Pause();
        void Resume();
        bool Invalidate();
    }   
}
