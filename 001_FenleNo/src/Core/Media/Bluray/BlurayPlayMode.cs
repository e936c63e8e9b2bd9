/*
 * Whether a Blu-ray plays its disc menu or the movie, or asks first.
 */
namespace FenleNo.Core.Media.Bluray;

public enum BlurayPlayMode
{
    Ask,
    DiscMenu,
    Movie,
}
