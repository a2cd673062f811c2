/*
 * Base for hash algorithms that consume input in fixed-size blocks, where the block size is the
 * length of buffer, which a subclass must allocate. HashCore hashes each complete block with
 * ProcessBlock and keeps leftover bytes in buffer for the next call, while totalLength counts
 * every byte either hashed or buffered. OnHashStart runs at the start of every HashCore call.
 */
namespace GrapeCity.Documents.Excel {
    using System;
    using System.Security.Cryptography;
    internal abstract class BlockHashAlgorithm : HashAlgorithm {
        protected byte[] buffer;
        protected int bufferCount;
        protected UInt32 totalLength;
        private void FlushBuffer() {
            this.bufferCount = 0;
            this.ProcessBlock(this.buffer, 0);
        }
        private bool FillBuffer(byte[] data, ref int offset, ref int count, ref UInt32 total) {
            if (data.Length == 0) {
                return false;
            }
            if (count == 0) {
                return false;
            }
            int copyCount = this.buffer.Length - this.bufferCount;
            if (copyCount > count) {
                copyCount = count;
            }
            Array.Copy(data, offset, this.buffer, this.bufferCount, copyCount);
            this.bufferCount += copyCount;
            offset += copyCount;
            count -= copyCount;
            total += (UInt32)copyCount;
            return this.bufferCount == this.buffer.Length;
        }
        protected sealed override void HashCore(byte[] data, int offset, int count) {
            this.OnHashStart();
            // Buffered leftovers are completed first so blocks stay in input order; e.g. with
            // 64-byte blocks, 10 buffered bytes plus 150 new ones give one flush, one block read
            // straight from data, and 32 bytes left in buffer.
            if (this.bufferCount != 0 && this.FillBuffer(data, ref offset, ref count, ref this.totalLength)) {
                this.FlushBuffer();
            }
            while (count >= this.buffer.Length) {
                this.totalLength += (UInt32) this.buffer.Length;
                this.ProcessBlock(data, offset);
                offset += this.buffer.Length;
                count -= this.buffer.Length;            
            }
            if (count > 0) {
                this.FillBuffer(data, ref offset, ref count, ref this.totalLength);
            }
        }
        protected abstract void OnHashStart();
        protected abstract void ProcessBlock(byte[] data, int offset);
    }
}
