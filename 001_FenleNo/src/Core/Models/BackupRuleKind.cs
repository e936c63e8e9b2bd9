/*
 * Backup rule kinds: extensions, file names, regex, minimum size, relative paths, path regex.
 */
namespace FenleNo.Core.Models;

public enum BackupRuleKind
{
    Extensions,
    FileNames,
    Regex,
    MinSize,
    RelativePaths,
    PathRegex,
}
