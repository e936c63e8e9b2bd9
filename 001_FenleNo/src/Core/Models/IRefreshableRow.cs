namespace FenleNo.Core.Models;

/// <summary>
/// A list row that a poll refreshes in place: the fresh copy's values are taken over, so the
/// bound row (and its selection) stays the same object.
/// </summary>
public interface IRefreshableRow<in T>
{
    void ApplyFrom(T fresh);
}
