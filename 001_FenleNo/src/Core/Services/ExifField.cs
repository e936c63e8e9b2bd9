namespace FenleNo.Core.Services;

/// <summary>
/// Which property an <see cref="ExifRow"/> shows: the file's own facts, the image's, and the
/// EXIF tags <see cref="ExifReader"/> reads. <see cref="ExifIconCatalog"/> gives each its icon.
/// </summary>
public enum ExifField
{
    Filename,
    FileSize,
    FileModified,
    FilePath,
    Dimensions,
    Resolution,
    Orientation,
    ColorModel,
    ColorProfile,
    BitDepth,
    CameraMake,
    CameraModel,
    LensMake,
    LensModel,
    FocalLength,
    FocalLength35,
    Aperture,
    ShutterSpeed,
    ExposureBias,
    Iso,
    Flash,
    WhiteBalance,
    MeteringMode,
    DateTaken,
    DateDigitized,
    Software,
    Artist,
    Copyright,
    GpsCoordinates,
    Altitude,
}
