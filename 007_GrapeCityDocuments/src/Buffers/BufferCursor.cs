/*
 * Groups integer positions and counts, three byte spans and a flag into one mutable value, which
 * callers read and write through pass-through properties.
 */
using System;

namespace GrapeCity.Documents.Buffers
{
    /// <summary>
    /// Span fields require a ref struct, so this value lives only on the stack and cannot be boxed,
    /// kept in a class field or captured by a lambda or async method. Passing it by value copies
    /// every field, so a callee's changes reach the caller only through ref.
    /// </summary>
    internal ref struct BufferCursor
    {
        private int readOffset;
        private int byteCount;
        private int writeOffset;
        private int segmentStart;
        private int segmentEnd;
        private Span<byte> inputBuffer;
        private Span<byte> outputBuffer;
        private Span<byte> scratchBuffer;
        private int itemCount;
        private int capacity;
        private bool isFinal;
        private int nestingDepth;
        private int markPosition;

        /// <summary>
        /// Each property reads or writes its field directly with no range check, so negative or
        /// out-of-range values are stored as given.
        /// </summary>
        public int ReadOffset { get => readOffset; set => readOffset = value; }
        public int ByteCount { get => byteCount; set => byteCount = value; }
        public int WriteOffset { get => writeOffset; set => writeOffset = value; }
        public int SegmentStart { get => segmentStart; set => segmentStart = value; }
        public int SegmentEnd { get => segmentEnd; set => segmentEnd = value; }
        public Span<byte> InputBuffer { get => inputBuffer; set => inputBuffer = value; }
        public Span<byte> OutputBuffer { get => outputBuffer; set => outputBuffer = value; }
        public Span<byte> ScratchBuffer { get => scratchBuffer; set => scratchBuffer = value; }
        public int ItemCount { get => itemCount; set => itemCount = value; }
        public int Capacity { get => capacity; set => capacity = value; }
        public bool IsFinal { get => isFinal; set => isFinal = value; }
        public int NestingDepth { get => nestingDepth; set => nestingDepth = value; }
        public int MarkPosition { get => markPosition; set => markPosition = value; }
    }
}
