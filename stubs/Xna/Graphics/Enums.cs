// Stand-in for the XNA 3.1 graphics enumerations (the names of XNA 3.1; the numbers matter to nobody here).
using System;

namespace Microsoft.Xna.Framework.Graphics
{
    public enum SurfaceFormat
    {
        Unknown = -1, Color = 1, Bgr32 = 2, Bgra1010102 = 3, Rgba32 = 4, Rgb32 = 5, Rgba1010102 = 6, Rg32 = 7,
        Rgba64 = 8, Bgr565 = 9, Bgra5551 = 10, Bgr555 = 11, Bgra4444 = 12, Bgr444 = 13, Bgra2338 = 14, Alpha8 = 15,
        Bgr233 = 16, Bgr24 = 17, NormalizedByte2 = 18, NormalizedByte4 = 19, NormalizedShort2 = 20,
        NormalizedShort4 = 21, Single = 22, Vector2 = 23, Vector4 = 24, HalfSingle = 25, HalfVector2 = 26,
        HalfVector4 = 27, Dxt1 = 28, Dxt2 = 29, Dxt3 = 30, Dxt4 = 31, Dxt5 = 32, Luminance8 = 33,
        Luminance16 = 34, LuminanceAlpha8 = 35, LuminanceAlpha16 = 36, Palette8 = 37, PaletteAlpha16 = 38,
        NormalizedLuminance16 = 39, NormalizedLuminance32 = 40, NormalizedAlpha1010102 = 41, NormalizedByte2Computed = 42,
        VideoYuYv = 43, VideoUyVy = 44, VideoGrGb = 45, VideoRgBg = 46, Multi2Bgra32 = 47, Depth24Stencil8 = 48,
        Depth24Stencil8Single = 49, Depth24Stencil4 = 50, Depth24 = 51, Depth32 = 52, Depth16 = 54, Depth15Stencil1 = 56
    }

    public enum DepthFormat
    {
        Unknown = -1, Depth15Stencil1 = 56, Depth16 = 54, Depth24 = 51, Depth24Stencil4 = 50,
        Depth24Stencil8 = 48, Depth24Stencil8Single = 49, Depth32 = 52
    }

    [Flags]
    public enum TextureUsage { None = 0, AutoGenerateMipMap = 1024, Linear = 1073741824, Tiled = -2147483648 }

    [Flags]
    public enum BufferUsage { None = 0, Points = 64, WriteOnly = 8 }

    public enum IndexElementSize { SixteenBits = 0, ThirtyTwoBits = 1 }

    public enum PrimitiveType { PointList = 1, LineList = 2, LineStrip = 3, TriangleList = 4, TriangleStrip = 5, TriangleFan = 6 }

    public enum VertexElementFormat
    {
        Single = 0, Vector2 = 1, Vector3 = 2, Vector4 = 3, Color = 4, Byte4 = 5, Short2 = 6, Short4 = 7,
        Rgba32 = 8, NormalizedShort2 = 9, NormalizedShort4 = 10, Rg32 = 11, Rgba64 = 12, UInt101010 = 13,
        Normalized101010 = 14, HalfVector2 = 15, HalfVector4 = 16, Unused = 17
    }

    public enum VertexElementMethod { Default = 0, UV = 4, LookUp = 5, LookUpPresampled = 6 }

    public enum VertexElementUsage
    {
        Position = 0, BlendWeight = 1, BlendIndices = 2, Normal = 3, PointSize = 4, TextureCoordinate = 5,
        Tangent = 6, Binormal = 7, TessellateFactor = 8, Color = 10, Fog = 11, Depth = 12, Sample = 13
    }

    public enum Blend
    {
        Zero = 1, One = 2, SourceColor = 3, InverseSourceColor = 4, SourceAlpha = 5, InverseSourceAlpha = 6,
        DestinationAlpha = 7, InverseDestinationAlpha = 8, DestinationColor = 9, InverseDestinationColor = 10,
        SourceAlphaSaturation = 11, BothSourceAlpha = 12, BothInverseSourceAlpha = 13, BlendFactor = 14,
        InverseBlendFactor = 15
    }

    public enum CullMode { None = 1, CullClockwiseFace = 2, CullCounterClockwiseFace = 3 }

    public enum FillMode { Point = 1, WireFrame = 2, Solid = 3 }

    public enum CompareFunction { Never = 1, Less = 2, Equal = 3, LessEqual = 4, Greater = 5, NotEqual = 6, GreaterEqual = 7, Always = 8 }

    [Flags]
    public enum ClearOptions { Target = 1, DepthBuffer = 2, Stencil = 4 }

    public enum CubeMapFace { PositiveX = 0, NegativeX = 1, PositiveY = 2, NegativeY = 3, PositiveZ = 4, NegativeZ = 5 }

    public enum SpriteBlendMode { None = 0, AlphaBlend = 1, Additive = 2 }

    public enum SpriteSortMode { Deferred = 0, Immediate = 1, Texture = 2, BackToFront = 3, FrontToBack = 4 }

    public enum SaveStateMode { None = 0, SaveState = 1 }

    [Flags]
    public enum SpriteEffects { None = 0, FlipHorizontally = 1, FlipVertically = 256 }

    public enum MultiSampleType
    {
        None = 0, NonMaskable = 1, TwoSamples = 2, ThreeSamples = 3, FourSamples = 4, FiveSamples = 5,
        SixSamples = 6, SevenSamples = 7, EightSamples = 8, NineSamples = 9, TenSamples = 10, ElevenSamples = 11,
        TwelveSamples = 12, ThirteenSamples = 13, FourteenSamples = 14, FifteenSamples = 15, SixteenSamples = 16
    }
}
