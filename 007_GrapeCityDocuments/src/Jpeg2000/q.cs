/*
 * Declares enums, delegates, two small reference-holding structs, constant tables and a wide set
 * of interfaces for loading, processing and saving images. Most generic members limit T to
 * unmanaged types implementing IUnmanagedValue<T> over themselves, so one set of contracts serves
 * every such element type. Processing goes through stage contracts: IStageOpener begins a
 * disposable runner, IStageProvider adds sessions that can also return output, and IPipeline is
 * configured with an opener before it builds an aps. Stream contracts cover loading, synchronous
 * and asynchronous saving, header parsing into IMetadata, and output providers that themselves
 * carry IMetadata.
 */
using GrapeCity.Documents.Common;
using GrapeCity.Documents.Imaging.SixLabors.Formats.Webp;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Numerics;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace GrapeCity.Documents.Jpeg2000
{
    internal enum PixelOption
    {
        /// <summary>
        /// Forty-two implicitly numbered members, so Option0 is 0 and Option41 is 41; inserting a
        /// member mid-list renumbers every member after it.
        /// </summary>
        Option0,
        Option1,
        Option2,
        Option3,
        Option4,
        Option5,
        Option6,
        Option7,
        Option8,
        Option9,
        Option10,
        Option11,
        Option12,
        Option13,
        Option14,
        Option15,
        Option16,
        Option17,
        Option18,
        Option19,
        Option20,
        Option21,
        Option22,
        Option23,
        Option24,
        Option25,
        Option26,
        Option27,
        Option28,
        Option29,
        Option30,
        Option31,
        Option32,
        Option33,
        Option34,
        Option35,
        Option36,
        Option37,
        Option38,
        Option39,
        Option40,
        Option41,
    }

    /// <summary>
    /// Because of params, callers may pass any number of extra arguments; passing none gives the
    /// callback an empty array.
    /// </summary>
    internal delegate TResult CallbackWithArgs<TArg, TResult>(TArg arg, params object[] args);
    internal delegate T ValueProvider<T>();

    internal interface INamedResource
    {
        /// <summary>
        /// Path is the only settable member; Name, Description and Tag are read-only, and Changed
        /// lets subscribers be notified.
        /// </summary>
        event EventHandler Changed;

        string Name { get; }
        string Description { get; }
        string Path { get; set; }
        object Tag { get; }
    }

    internal enum Direction
    {
        /// <summary>
        /// The values match the three results of Math.Sign, so casting a Math.Sign result always
        /// gives a named member.
        /// </summary>
        Descending = -1,
        None = 0,
        Ascending = 1,
    }

    internal struct BufferPair
    {
        /// <summary>
        /// Both fields are references that are null in a default BufferPair; copying the struct
        /// copies the references, not the bytes they point to.
        /// </summary>
        public byte[] Pixels;
        public byte[] Palette;
    }

    internal interface IEncodableImage : GrapeCity.Documents.Drawing.IImage, IDisposable
    {
        /// <summary>
        /// Returns a MemoryStream for the given frame index; being IDisposable, the image also
        /// carries a disposal duty for its owner.
        /// </summary>
        MemoryStream GetFrameStream(int frameIndex);
    }

    internal enum StreamMode
    {
        Read = 0,
        Write = 1,
    }

    internal struct LineSet
    {
        /// <summary>
        /// In a default LineSet, Segments is null rather than an empty list.
        /// </summary>
        public Line Primary;
        public List<Line> Segments;
    }

    internal enum Stage
    {
        /// <summary>
        /// Fourteen members, Stage0 to Stage13, numbered implicitly from 0.
        /// </summary>
        Stage0,
        Stage1,
        Stage2,
        Stage3,
        Stage4,
        Stage5,
        Stage6,
        Stage7,
        Stage8,
        Stage9,
        Stage10,
        Stage11,
        Stage12,
        Stage13,
    }
    internal enum Level
    {
        /// <summary>
        /// Values 0 to 4 are contiguous, but LevelMax jumps to 65535, so range checks over the
        /// small values must treat it separately.
        /// </summary>
        Level0 = 0,
        Level1 = 1,
        Level2 = 2,
        Level3 = 3,
        Level4 = 4,
        LevelMax = 65535,
    }
    internal enum Tag
    {
        /// <summary>
        /// Explicit, non-contiguous values; an int cast to Tag that isn't listed still yields a
        /// Tag, just an unnamed one, and Enum.IsDefined reports false for it.
        /// </summary>
        Tag0 = 0,
        Tag254 = 254,
        Tag255 = 255,
        Tag256 = 256,
        Tag257 = 257,
        Tag258 = 258,
        Tag259 = 259,
        Tag262 = 262,
        Tag263 = 263,
        Tag264 = 264,
        Tag265 = 265,
        Tag266 = 266,
        Tag269 = 269,
        Tag270 = 270,
        Tag271 = 271,
        Tag272 = 272,
        Tag273 = 273,
        Tag274 = 274,
        Tag277 = 277,
        Tag278 = 278,
        Tag279 = 279,
        Tag280 = 280,
        Tag281 = 281,
        Tag282 = 282,
        Tag283 = 283,
        Tag284 = 284,
        Tag285 = 285,
        Tag286 = 286,
        Tag287 = 287,
        Tag288 = 288,
        Tag289 = 289,
        Tag290 = 290,
        Tag291 = 291,
        Tag292 = 292,
        Tag293 = 293,
        Tag296 = 296,
        Tag297 = 297,
        Tag301 = 301,
        Tag305 = 305,
        Tag306 = 306,
        Tag315 = 315,
        Tag316 = 316,
        Tag317 = 317,
        Tag318 = 318,
        Tag319 = 319,
        Tag320 = 320,
        Tag321 = 321,
        Tag322 = 322,
        Tag323 = 323,
        Tag324 = 324,
        Tag325 = 325,
        Tag326 = 326,
        Tag327 = 327,
        Tag328 = 328,
        Tag330 = 330,
        Tag332 = 332,
        Tag333 = 333,
        Tag334 = 334,
        Tag336 = 336,
        Tag337 = 337,
        Tag338 = 338,
        Tag339 = 339,
        Tag340 = 340,
        Tag341 = 341,
        Tag342 = 342,
        Tag343 = 343,
        Tag344 = 344,
        Tag345 = 345,
        Tag346 = 346,
        Tag347 = 347,
        Tag351 = 351,
        Tag400 = 400,
        Tag401 = 401,
        Tag402 = 402,
        Tag403 = 403,
        Tag404 = 404,
        Tag405 = 405,
        Tag433 = 433,
        Tag434 = 434,
        Tag435 = 435,
        Tag512 = 512,
        Tag513 = 513,
        Tag514 = 514,
        Tag515 = 515,
        Tag517 = 517,
        Tag518 = 518,
        Tag519 = 519,
        Tag520 = 520,
        Tag521 = 521,
        Tag529 = 529,
        Tag530 = 530,
        Tag531 = 531,
        Tag532 = 532,
        Tag559 = 559,
        Tag700 = 700,
        Tag32781 = 32781,
        Tag33432 = 33432,
        Tag34665 = 34665,
        Tag34675 = 34675,
        Tag34732 = 34732,
        Tag34853 = 34853,
    }
    internal interface IPathSource
    {
        PointF Bounds { get; }
        /// <summary>
        /// Two overloads append points to a caller-owned list; one applies a Matrix3x2 transform
        /// and the other takes none.
        /// </summary>
        void AppendPath(List<PointF> points, Matrix3x2 transform);
        void AppendPath(List<PointF> points);
    }

    internal static class RenderInlineOptions
    {
        /// <summary>
        /// Declared const so they can be used inside MethodImpl attributes, which need compile-time
        /// values; three request aggressive inlining, and NoInlineD forbids inlining.
        /// </summary>
        public const MethodImplOptions InlineA = MethodImplOptions.AggressiveInlining;
        public const MethodImplOptions InlineB = MethodImplOptions.AggressiveInlining;
        public const MethodImplOptions InlineC = MethodImplOptions.AggressiveInlining;
        public const MethodImplOptions NoInlineD = MethodImplOptions.NoInlining;
    }

    internal interface ISpanTransform
    {
        /// <summary>
        /// Span parameters keep the data on the caller's side: an implementer cannot store either
        /// span in a class field, and writes land directly in the caller's destination.
        /// </summary>
        void Transform(ReadOnlySpan<byte> source, Span<byte> destination);
    }
    internal interface IBlockWriter
    {
        void WriteBlock(aog block);
    }
    internal interface IReadableValue<out T> where T : class
    {
        /// <summary>
        /// The out modifier makes T covariant, so an IReadableValue&lt;string&gt; can be used as an
        /// IReadableValue&lt;object&gt;; variance applies only to reference types, which the class
        /// constraint ensures.
        /// </summary>
        T ReadValue();
    }

    internal interface IClonable
    {
        /// <summary>
        /// Clone returns the interface type, so callers must cast to recover the concrete type.
        /// </summary>
        IClonable Clone();
    }
    /// <summary>
    /// These three delegates take one, two or three ape buffers, each element type constrained like
    /// the other generic contracts.
    /// </summary>
    internal delegate void UnmanagedAction<T>(ape<T> buffer) where T : unmanaged, IUnmanagedValue<T>;
    internal delegate void UnmanagedPairAction<TFirst, TSecond>(ape<TFirst> first, ape<TSecond> second) where TFirst : unmanaged, IUnmanagedValue<TFirst> where TSecond : unmanaged, IUnmanagedValue<TSecond>;
    internal delegate void UnmanagedTripleAction<TFirst, TSecond, TThird>(ape<TFirst> first, ape<TSecond> second, ape<TThird> third) where TFirst : unmanaged, IUnmanagedValue<TFirst> where TSecond : unmanaged, IUnmanagedValue<TSecond> where TThird : unmanaged, IUnmanagedValue<TThird>;
    internal interface IPipeline
    {
        aog Source { get; }
        IDictionary<object, object> Properties { get; }
        /// <summary>
        /// Configure returns IPipeline so calls can be chained before Build; one overload also
        /// takes an app options value.
        /// </summary>
        aps Build();
        IPipeline Configure(IStageOpener opener, app options);
        IPipeline Configure(IStageOpener opener);
    }
    internal interface IStageFactory
    {
        IStage<T> CreateStage<T>(aog context, aoz<T> image, bool flag) where T : unmanaged, IUnmanagedValue<T>;
    }
    internal interface IStage<T> : IPipeline where T : unmanaged, IUnmanagedValue<T>
    {
        aoz<T> GetOutput();
    }
    internal interface IStageProvider : IStageOpener
    {
        /// <summary>
        /// Beyond BeginStage, OpenStage yields a session that is both a runner and disposable and
        /// can also hand back its output.
        /// </summary>
        IStageSession<T> OpenStage<T>(aog context, aoz<T> image, app options) where T : unmanaged, IUnmanagedValue<T>;
    }
    internal interface IStageSession<T> : IStageRunner<T>, IDisposable where T : unmanaged, IUnmanagedValue<T>
    {
        aoz<T> GetSessionOutput();
    }
    internal interface IStageOpener
    {
        /// <summary>
        /// The returned runner is IDisposable, so whoever begins a stage is responsible for
        /// disposing it after Run.
        /// </summary>
        IStageRunner<T> BeginStage<T>(aog context, aoz<T> image, app options) where T : unmanaged, IUnmanagedValue<T>;
    }
    internal interface IStageRunner<T> : IDisposable where T : unmanaged, IUnmanagedValue<T>
    {
        void Run();
    }
    internal interface IRowReader
    {
        IEnumerable<aty<T>> ReadRows<T>(aoz<T> image) where T : unmanaged, IUnmanagedValue<T>;
    }
    internal interface IChannelSource
    {
        ara Channel { get; }
        /// <summary>
        /// Two overloads: one opens with an aog alone, the other also names an ara channel.
        /// </summary>
        IChannelReader<T> OpenChannel<T>(aog context) where T : unmanaged, IUnmanagedValue<T>;
        IChannelReader<T> OpenChannel<T>(aog context, ara channel) where T : unmanaged, IUnmanagedValue<T>;
    }
    internal interface IChannelReader<T> : IDisposable where T : unmanaged, IUnmanagedValue<T>
    {
        aog Source { get; }
        ara Channel { get; }
        ReadOnlyMemory<T> Memory { get; }
        void Push(aty<T> row);
        apa<T> Read(aow<T> input, app options);
        /// <summary>
        /// Returns a byte and passes a match back through an out parameter, which an implementer
        /// must assign on every return path.
        /// </summary>
        byte TryMatch(T value, out T match);
    }
    internal interface IBufferProcessor
    {
        /// <summary>
        /// TReader and TSegment are constrained to structs, so calls through their interfaces don't
        /// box; passing by ref or in also avoids copying the struct.
        /// </summary>
        void Process<TReader, T>(ref TReader reader, aow<T> input, apa<T> output, app options) where TReader : struct, IChannelReader<T> where T : unmanaged, IUnmanagedValue<T>;
        void ProcessReadOnly<TSegment, T>(in TSegment segment, aow<T> input, app options) where TSegment : struct, IBufferSegment<T> where T : unmanaged, IUnmanagedValue<T>;
    }
    internal interface IBufferSegment<T> where T : unmanaged, IUnmanagedValue<T>
    {
        aog Origin { get; }
        ReadOnlyMemory<T> Data { get; }
        float Weight { get; }
        T Apply(T value);
    }
    internal interface IEquatableValue<T> : arq where T : struct, IEquatable<T>
    {
        T Value { get; set; }
    }
    internal interface IUnmanagedValue<T> : arq, IEquatable<T> where T : unmanaged, IUnmanagedValue<T>
    {
        /// <summary>
        /// The self-referential constraint means that, wherever the interface is used, T must
        /// itself implement IUnmanagedValue&lt;T&gt; and be unmanaged.
        /// </summary>
        asw<T> ToVector();
    }

    internal static class PngConstants
    {
        public static class ChunkNames
        {
            /// <summary>
            /// Every ushort in this class is at least 65280, so each one's high byte equals
            /// MarkerStart, 255.
            /// </summary>
            public const byte MarkerStart = 255;
            public const ushort MarkerSof0 = 65496;
            public const ushort MarkerSof1 = 65497;
            public const ushort MarkerSof2 = 65504;
            public const ushort MarkerDht = 65505;
            public const ushort MarkerDqt = 65506;
            public const ushort MarkerDri = 65507;
            public const ushort MarkerSos = 65508;
            public const ushort MarkerApp0 = 65509;
            public const ushort MarkerApp1 = 65510;
            public const ushort MarkerApp2 = 65511;
            public const ushort MarkerApp3 = 65512;
            public const ushort MarkerApp4 = 65513;
            public const ushort MarkerApp5 = 65514;
            public const ushort MarkerApp6 = 65515;
            public const ushort MarkerApp7 = 65516;
            public const ushort MarkerApp8 = 65517;
            public const ushort MarkerApp9 = 65518;
            public const ushort MarkerApp10 = 65519;
            public const ushort MarkerApp11 = 65534;
            public const ushort MarkerCom = 65499;
            public const ushort MarkerDac = 65472;
            public const ushort MarkerDnl = 65473;
            public const ushort MarkerDhp = 65474;
            public const ushort MarkerExp = 65476;
            public const ushort MarkerDht2 = 65501;
            public const ushort MarkerTem = 65498;
            public const ushort MarkerRst = 65488;
            public const ushort MarkerSoi = 65495;

            /// <summary>
            /// The nested byte sequences are listed in order; SignatureJ, SignatureC and SignatureD
            /// each end with 0, while SignatureB ends with 0, 1, 2.
            /// </summary>
            public static class SignatureJ
            {
                public const byte SignatureJ0 = 74;
                public const byte SignatureJ1 = 70;
                public const byte SignatureJ2 = 73;
                public const byte SignatureJ3 = 0;
            }
            public static class SignatureB
            {
                public const byte SignatureB0 = 65;
                public const byte SignatureB1 = 100;
                public const byte SignatureB2 = 111;
                public const byte SignatureB3 = 98;
                public const byte SignatureB4 = 101;
                public const byte SignatureB5 = 0;
                public const byte SignatureB6 = 1;
                public const byte SignatureB7 = 2;
            }
            public static class SignatureC
            {
                public const byte SignatureC0 = 69;
                public const byte SignatureC1 = 120;
                public const byte SignatureC2 = 105;
                public const byte SignatureC3 = 102;
                public const byte SignatureC4 = 0;
            }
            public static class SignatureD
            {
                public const byte SignatureD0 = 73;
                public const byte SignatureD1 = 67;
                public const byte SignatureD2 = 95;
                public const byte SignatureD3 = 80;
                public const byte SignatureD4 = 82;
                public const byte SignatureD5 = 79;
                public const byte SignatureD6 = 70;
                public const byte SignatureD7 = 76;
                public const byte SignatureD8 = 69;
                public const byte SignatureD9 = 0;
            }
        }
    }
    internal interface IFrameList<T> : IReadOnlyList<Memory<T>>, IEnumerable<Memory<T>>, IEnumerable, IReadOnlyCollection<Memory<T>> where T : struct
    {
        /// <summary>
        /// Count redeclares IReadOnlyCollection's Count and so hides it; one public property in an
        /// implementer satisfies both.
        /// </summary>
        int Count { get; }
        long TotalLength { get; }
        bool IsEmpty { get; }

        /// <summary>
        /// This GetEnumerator hides the inherited ones, so foreach over a value typed as
        /// IFrameList&lt;T&gt; enumerates through aud&lt;T&gt; rather than
        /// IEnumerator&lt;Memory&lt;T&gt;&gt;.
        /// </summary>
        aud<T> GetEnumerator();
    }
    internal delegate void SpanTransformAction<TSource, TDestination>(ReadOnlySpan<TSource> source, Span<TDestination> destination);
    internal delegate void SpanAction<T>(Span<T> span);
    internal interface IRefCounted
    {
        void AddRef();
        void ReleaseRef();
    }
    internal interface IStreamLoader
    {
        /// <summary>
        /// One overload is generic and returns aoz&lt;T&gt;, the other returns aor; both accept a
        /// CancellationToken.
        /// </summary>
        aoz<T> Load<T>(aog context, Stream stream, CancellationToken cancellationToken) where T : unmanaged, IUnmanagedValue<T>;
        aor Load(aog context, Stream stream, CancellationToken cancellationToken);
    }

    internal interface IStreamSource
    {
        aog Origin { get; }
        aps Pipeline { get; }
        aoz<T> Open<T>(aux request, CancellationToken cancellationToken) where T : unmanaged, IUnmanagedValue<T>;
        aoq OpenAsync(aux request, CancellationToken cancellationToken);
    }
    internal interface IStreamWriter
    {
        /// <summary>
        /// Save runs synchronously; SaveAsync returns a Task and accepts a CancellationToken.
        /// </summary>
        void Save<T>(aoz<T> image, Stream stream) where T : unmanaged, IUnmanagedValue<T>;
        Task SaveAsync<T>(aoz<T> image, Stream stream, CancellationToken cancellationToken) where T : unmanaged, IUnmanagedValue<T>;
    }
    internal interface IAsyncStreamWriter
    {
        void WriteStream<T>(aoz<T> image, Stream stream, CancellationToken cancellationToken) where T : unmanaged, IUnmanagedValue<T>;
    }
    internal interface IMetadata
    {
        string MimeType { get; }
        string Extension { get; }
        IEnumerable<string> Keywords { get; }
        IEnumerable<string> Aliases { get; }
    }
    internal interface IOutputProvider<out T> : IMetadata where T : class
    {
        /// <summary>
        /// The out modifier lets an IOutputProvider of a derived class be used where one of its
        /// base class is expected.
        /// </summary>
        T GetOutput();
    }

    internal interface IDualOutputProvider<out T, out TSecondary> : IOutputProvider<T>, IMetadata where T : class where TSecondary : class
    {
        /// <summary>
        /// Adds a second covariant output beside GetOutput, with both type parameters limited to
        /// classes.
        /// </summary>
        TSecondary GetSecondaryOutput();
    }

    /// <summary>
    /// Detects file headers.
    /// </summary>
    internal interface IHeaderParser
    {
        /// <summary>
        /// HeaderLength is a byte count, and ParseHeader takes a read-only span, so it sees the
        /// header bytes without copying them and cannot change them.
        /// </summary>
        int HeaderLength { get; }
        IMetadata ParseHeader(ReadOnlySpan<byte> header);
    }

    internal interface IStreamReader
    {
        aoq ReadAsync(aog context, Stream stream, CancellationToken cancellationToken);
    }
    internal interface IFlagged
    {
        bool IsFlagged { get; }
    }
    internal interface IWebpOptions
    {
        /// <summary>
        /// Only FileFormat is nullable; every other option always returns a value.
        /// </summary>
        WebpFileFormatType? FileFormat { get; }
        int Quality { get; }
        WebpEncodingMethod EncodingMethod { get; }
        bool Lossless { get; }
        int Effort { get; }
        int Passes { get; }
        int Threads { get; }
        WebpTransparentColorMode TransparentColorMode { get; }
        bool UseAlpha { get; }
        int AlphaQuality { get; }
    }
}
