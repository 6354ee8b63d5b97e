/*
 * Complete raises OnComplete, doing nothing when no handler is subscribed.
 */
namespace Fenrivia.SmartDownloader.Tasks {
    internal abstract class TaskBase {
        public event System.Action OnComplete; 

        public void Complete() {
            OnComplete?.Invoke();
        }
    }
}
