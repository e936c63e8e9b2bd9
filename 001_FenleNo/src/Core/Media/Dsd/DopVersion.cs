/*
 * The two DoP versions, 1.0 and 1.1.
 */
namespace FenleNo.Core.Media.Dsd;

public enum DopVersion
{
    V1_0,
    V1_1,
}
