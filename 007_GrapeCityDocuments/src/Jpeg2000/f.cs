/*
 * Declares shared building blocks for the imaging code: small value structs, constant holders,
 * enums, a message delegate and a set of interfaces, none of which carry method bodies. The
 * interfaces set contracts for encoder options, for writing pixels either synchronously or with
 * cancellation, and for sources that expose content, bytes or samples. A metrics hierarchy layers
 * IExtendedMetrics on IBaseMetrics, and both layout interfaces extend that pair. An implementer of
 * either layout contract must therefore supply every base metric member as well.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using GrapeCity.Documents.Imaging.SixLabors.Formats.Jpeg;
using GrapeCity.Documents.Imaging.SixLabors.Formats.Png;

namespace GrapeCity.Documents.Jpeg2000
{
    internal struct Point16
    {
        /// <summary>
        /// X is signed and Y unsigned, so X spans -32768 to 32767 while Y spans 0 to 65535; a
        /// negative value cannot be stored in Y.
        /// </summary>
        public short X;
        public ushort Y;
    }

    internal static class SizeOptions
    {
        /// <summary>
        /// Five consecutive int constants from 0 to 4; being const, their values are copied into
        /// calling code at compile time, so changing one means callers must be rebuilt to see it.
        /// </summary>
        public const int Size0 = 0;
        public const int Size1 = 1;
        public const int Size2 = 2;
        public const int Size3 = 3;
        public const int Size4 = 4;
    }

    internal struct Rgb
    {
        /// <summary>
        /// Each channel is one byte, 0 to 255, and a default Rgb has all three channels at zero.
        /// </summary>
        public byte Red;
        public byte Green;
        public byte Blue;
    }

    /// <summary>
    /// Provides PNG specific configuration options.
    /// </summary>
    internal interface IPngOptions
    {
        /// <summary>
        /// Nullable members can report no value at all, while CompressionLevel,
        /// CompressionThreshold, Gray, HasTransparency and TransparentColorMode always return one.
        /// </summary>
        PngBitDepth? BitDepth { get; }
        PngColorType? ColorType { get; }
        PngFilterMethod? FilterMethod { get; }
        PngCompressionLevel CompressionLevel { get; }
        int CompressionThreshold { get; }
        float? Gamma { get; }
        IChannelSource Channels { get; }
        byte Gray { get; }
        PngInterlaceMode? InterlaceMode { get; }
        bool HasTransparency { get; }
        PngChunkFilter? ChunkFilter { get; }
        PngTransparentColorMode TransparentColorMode { get; }
    }

    internal interface IFlaggedAlt
    {
        /// <summary>
        /// Same shape as IFlagged but a distinct type, so a class must list both to be usable as
        /// either, though one public property satisfies the two.
        /// </summary>
        bool IsFlagged { get; }
    }

    internal interface IJpegOptions
    {
        /// <summary>
        /// Quality is the only settable member here and may be null; ColorType is read-only.
        /// </summary>
        int? Quality { get; set; }
        JpegColorType? ColorType { get; }
    }
    internal enum Sampling
    {
        Sampling0 = 0,
        Sampling1 = 1,
    }

    /// <summary>
    /// Takes a single string and returns nothing, so a handler can only observe the message, not
    /// answer it.
    /// </summary>
    internal delegate void MessageHandler(string message);

    internal static class ColorMath
    {
        /// <summary>
        /// Both values are const floats, folded into every caller at compile time.
        /// </summary>
        public const float Epsilon = 0.008856452f;
        public const float LabScale = 903.2963f;
    }
    internal interface IContentSource
    {
        aog Content { get; }
    }

    internal interface IPixelWriter
    {
        /// <summary>
        /// T is limited to unmanaged types implementing IUnmanagedValue&lt;T&gt; over themselves;
        /// the async counterpart takes the same image plus a CancellationToken and returns a Task.
        /// </summary>
        void WritePixels<T>(aoz<T> image) where T : unmanaged, IUnmanagedValue<T>;
    }
    internal interface IAsyncPixelWriter
    {
        Task WritePixelsAsync<T>(aoz<T> image, CancellationToken cancellationToken) where T : unmanaged, IUnmanagedValue<T>;
    }

    internal interface IByteSource
    {
        /// <summary>
        /// Exposes bytes through atz&lt;byte&gt;; ISampleSource below does the same for any T
        /// meeting the unmanaged value constraint.
        /// </summary>
        atz<byte> Bytes { get; }
    }
    internal interface ISampleSource<T> where T : unmanaged, IUnmanagedValue<T>
    {
        atz<T> Samples { get; }
    }
    internal interface IUnmanagedReader<T> where T : unmanaged
    {
        /// <summary>
        /// The source is passed by read-only reference, so the reader cannot reassign it, and
        /// results go into a caller-owned span whose length bounds what can be written.
        /// </summary>
        void ReadInto(in auk source, Span<T> destination);
    }
    internal interface IIndexed
    {
        void SelectIndex(int index);
    }
    internal interface IUnmanagedFiller<T> where T : unmanaged
    {
        /// <summary>
        /// Receives an index alongside the caller's span; whatever is filled must fit within that
        /// span's length.
        /// </summary>
        void FillAt(int index, Span<T> destination);
    }
    internal enum Mode
    {
        /// <summary>
        /// Thirty-two members numbered 0 to 31 with no gaps, so every value fits in five bits.
        /// </summary>
        Mode0 = 0,
        Mode1 = 1,
        Mode2 = 2,
        Mode3 = 3,
        Mode4 = 4,
        Mode5 = 5,
        Mode6 = 6,
        Mode7 = 7,
        Mode8 = 8,
        Mode9 = 9,
        Mode10 = 10,
        Mode11 = 11,
        Mode12 = 12,
        Mode13 = 13,
        Mode14 = 14,
        Mode15 = 15,
        Mode16 = 16,
        Mode17 = 17,
        Mode18 = 18,
        Mode19 = 19,
        Mode20 = 20,
        Mode21 = 21,
        Mode22 = 22,
        Mode23 = 23,
        Mode24 = 24,
        Mode25 = 25,
        Mode26 = 26,
        Mode27 = 27,
        Mode28 = 28,
        Mode29 = 29,
        Mode30 = 30,
        Mode31 = 31,
    }
    internal enum SingleMode
    {
        /// <summary>
        /// The only member is 1, so default(SingleMode), which is 0, matches no named member.
        /// </summary>
        Only = 1,
    }
    internal struct Markers
    {
        /// <summary>
        /// Const ints declared in a struct are read through the type name; no instance of the
        /// struct is ever needed.
        /// </summary>
        public const int Zero = 0;
        public const int One = 1;
        public const int MinusOne = -1;
    }

    internal interface IMetrics
    {
        int Width { get; }
        int Height { get; }
        int Ascent { get; }
        int Descent { get; }
        int LeftBearing { get; }
        int RightBearing { get; }
        int Top { get; }
        int Bottom { get; }
        int Leading { get; }
        int Trailing { get; }
        bool IsVertical { get; }
        bool Measure(int start, int length, int limit);
    }
    internal struct Defaults
    {
        /// <summary>
        /// Static readonly with no initializer and no static constructor in this struct, so it
        /// stays 0; Offset is a compile-time 2.
        /// </summary>
        public static readonly int DefaultValue;
        public const int Offset = 2;
    }
    internal interface IRangeMapper : IWaveletSource
    {
        bool IsInRange(int start, int end);
        int MapValue(int value);
    }
    internal interface ICombinedLayout : IExtendedMetrics, IBaseMetrics
    {
        int ComputeStart(int index);
        int ComputeEnd(int index);
        Signal Layout(int start, int length, int limit, Band band, Signal signal);
        Signal LayoutAlt(int start, int length, int limit, Band band, Signal signal);
    }
    internal interface IRangeSetter : IRangeMapper, IWaveletSource
    {
        /// <summary>
        /// Write-only property: implementers accept a limit, but this contract offers no way to
        /// read it back.
        /// </summary>
        int Limit { set; }
    }
    internal interface IExtendedMetrics : IBaseMetrics
    {
        int Ascender { get; }
        int Descender { get; }
        /// <summary>
        /// Same signature as IBaseMetrics.GetGlyph, so it hides the base member; one public method
        /// in an implementing class satisfies both.
        /// </summary>
        Band GetGlyph(int index, int variant);
    }
    internal interface IBaseMetrics
    {
        int GlyphCount { get; }
        int UnitsPerEm { get; }
        int CapHeight { get; }
        int XHeight { get; }
        int StrikeoutSize { get; }
        int StrikeoutPosition { get; }
        int GetAdvance(int index);
        int GetLeftSideBearing(int index);
        int GetKerning(int index);
        int GetClassIndex(int index);
        int GetCoverage(int index);
        int GetFeature(int index);
        int GetLookup(int index, int first, int second);
        int GetSubstitute(int index, int first, int second);
        int GetPosition(int index, int value);
        int GetAnchor(int index, int value);
        void SetPair(int first, int second);
        void Reset();
        Region2 Transform(Region2 region);
        int GetOffset(int index, int value);
        int GetSpacing(int index, int value);
        int GetScript(int index);
        int GetLanguage(int index);
        /// <summary>
        /// Normalize is overloaded: this one maps a Region2 to a Region2, and the next takes
        /// nothing and returns an int.
        /// </summary>
        Region2 Normalize(Region2 region);
        int Normalize();
        Band GetGlyph(int index, int variant);
    }
    internal interface IFontTables
    {
        int TableCount { get; }
        byte ReadByte();
        byte ReadSByte();
        short ReadInt16();
        /// <summary>
        /// Unsigned reads return wider signed types: int holds every 16-bit unsigned value up to
        /// 65535, and long holds every 32-bit one up to 4294967295, so no result turns negative.
        /// </summary>
        int ReadUInt16();
        int ReadInt32();
        long ReadUInt32();
        long ReadInt64();
        float ReadSingle();
        double ReadDouble();
        int ReadAt(int offset);
    }
    internal interface IKerningSource : IWaveletSource
    {
        int GetKernClass(int index);
        Signal ApplyKern(Signal signal, int value);
        Signal ApplyKernAlt(Signal signal, int value);
        void ResetKern();
        bool HasKern(int index);
    }
    internal struct TableTags
    {
        /// <summary>
        /// Raw int constants; TagAH and TagAJ are both 1, and TagAI, TagAK and TagAL are all 0, so
        /// a value alone cannot tell those members apart.
        /// </summary>
        public const int TagA = 1920099697;
        public const int TagB = 1783636000;
        public const int TagC = 1718909296;
        public const int TagD = 1785737832;
        public const int TagE = 1785737827;
        public const int TagF = 1785737833;
        public const int TagG = 2020437024;
        public const int TagH = 1970628964;
        public const int TagI = 1969843814;
        public const int TagJ = 1785754144;
        public const int TagK = 1818389536;
        public const int TagL = 1634955107;
        public const int TagM = 1852601204;
        public const int TagN = 1685348972;
        public const int TagO = 1718903404;
        public const int TagP = 1718383476;
        public const int TagQ = 1668441446;
        public const int TagR = 1785750376;
        public const int TagS = 1785752680;
        public const int TagT = 1785755680;
        public const int TagU = 1768449138;
        public const int TagV = 1651532643;
        public const int TagW = 1668246642;
        public const int TagX = 1885564018;
        public const int TagY = 1668112752;
        public const int TagZ = 1667523942;
        public const int TagAA = 1919251232;
        public const int TagAB = 1919251299;
        public const int TagAC = 1919251300;
        public const int TagAD = 1969451892;
        public const int TagAE = 1970433056;
        public const int TagAF = 256;
        public const int TagAG = 7;
        public const int TagAH = 1;
        public const int TagAI = 0;
        public const int TagAJ = 1;
        public const int TagAK = 0;
        public const int TagAL = 0;
        public const int TagAM = 16;
        public const int TagAN = 17;
        public const int TagAO = 1785737760;
    }
    internal enum Compression : ushort
    {
        /// <summary>
        /// Backed by ushort, so Max, at 65535, is the largest value the underlying type can hold.
        /// </summary>
        None = 0,
        Fast = 1,
        Best = 2,
        Max = 65535,
    }
    internal interface IExtendedLayout : IExtendedMetrics, IBaseMetrics
    {
        /// <summary>
        /// Takes the previous blf together with position, limit, band, offset and count, and
        /// returns a blf of the same type.
        /// </summary>
        blf Layout(int start, int length, int limit, Band band, int offset, int count, blf previous);
    }
    internal enum Alignment
    {
        /// <summary>
        /// Numbered from 0, like the two enums after it, so a default Alignment, Anchor or
        /// Orientation is its first member.
        /// </summary>
        Align0 = 0,
        Align1 = 1,
        Align2 = 2,
        Align3 = 3,
    }
    internal enum Anchor
    {
        Anchor0 = 0,
        Anchor1 = 1,
        Anchor2 = 2,
    }
    internal enum Orientation
    {
        Orient0 = 0,
        Orient1 = 1,
        Orient2 = 2,
    }
}
