using System;

namespace GrapeCity.Documents.Pdf
{
    /// <summary>The progress of a long operation (saving a document), and a way to cancel it when that is offered.</summary>
    public class LongOperationEventArgs : EventArgs
    {
        public LongOperationEventArgs(float progress, bool canCancel)
        {
            Progress = progress;
            CanCancel = canCancel;
        }

        /// <summary>The part done, from 0 to 1.</summary>
        public float Progress { get; }

        /// <summary>Whether the operation can be cancelled at this point.</summary>
        public bool CanCancel { get; }

        /// <summary>Set by a handler to cancel the operation; ignored when CanCancel is false.</summary>
        public bool Cancel { get; set; }
    }

    /// <summary>Handles the progress of a long operation.</summary>
    public delegate void LongOperationEventHandler(object sender, LongOperationEventArgs e);
}
