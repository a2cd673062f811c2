/*
 * Brackets a region of work on a FeatureBuilder: construction enters its concurrent state and,
 * when asked, also takes its lock, while disposal undoes both in reverse order, once per instance.
 */
using System.Threading;

namespace GrapeCity.Documents.Excel
{
    internal sealed class MonitorScope : System.IDisposable
    {
        private readonly FeatureBuilder _controller;
        private bool _isDisposed;
        /// <summary>
        /// Set only by Monitor.Enter, so it is false when isNotReentrant was false, and Exit is
        /// then skipped.
        /// </summary>
        private readonly bool _lockTaken;

        public MonitorScope(FeatureBuilder controller, bool isNotReentrant, bool isExclusive)
        {
            _controller = controller;
            _controller.EnterConcurrent(isExclusive);
            if (isNotReentrant)
            {
                System.Threading.Monitor.Enter(_controller.ControllerLocker, ref _lockTaken);
            }
        }

        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            // Keeps a second Dispose call from exiting the lock or concurrent state twice.
            if (!_isDisposed)
            {
                if (_lockTaken)
                {
                    System.Threading.Monitor.Exit(_controller.ControllerLocker);
                }

                _controller.ExitConcurrent();
                _isDisposed = true;
            }
        }

        ~MonitorScope()
        {
            Dispose(false);
        }
    }
}
