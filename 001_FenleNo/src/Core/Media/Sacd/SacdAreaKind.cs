/*
 * Tells stereo areas apart from multichannel areas on an SACD.
 */
namespace FenleNo.Core.Media.Sacd;

public enum SacdAreaKind { Stereo, Multichannel }
