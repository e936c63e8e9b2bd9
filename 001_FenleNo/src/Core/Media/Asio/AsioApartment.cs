using System.Collections.Concurrent;

namespace FenleNo.Core.Media.Asio;

/// <summary>
/// One single-threaded apartment thread on which every ASIO driver's COM object is created,
/// used and released. Work is queued and the caller waits for its result.
/// </summary>
public sealed class AsioApartment
{
    private readonly BlockingCollection<Action> _work = new();
    private readonly Thread _thread;

    public static AsioApartment Shared { get; } = new();

    private AsioApartment()
    {
        _thread = new Thread(() =>
        {
            foreach (var item in _work.GetConsumingEnumerable()) item();
        })
        { IsBackground = true, Name = "asio-sta" };
        // STA exists only on Windows; elsewhere the thread stays an ordinary one.
        _thread.TrySetApartmentState(ApartmentState.STA);
        _thread.Start();
    }

    /// <summary>Runs <paramref name="work"/> on the apartment thread and returns its result; its exception is rethrown here.</summary>
    public T Run<T>(Func<T> work)
    {
        // Work queued from the apartment itself runs in place rather than waiting on itself.
        if (Thread.CurrentThread == _thread) return work();
        var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
        _work.Add(() =>
        {
            try { done.SetResult(work()); }
            catch (Exception ex) { done.SetException(ex); }
        });
        return done.Task.GetAwaiter().GetResult();
    }

    public void Run(Action work) => Run(() => { work(); return true; });
}
