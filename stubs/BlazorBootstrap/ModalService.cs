// Stand-in for Blazor.Bootstrap (the NuGet package, not served here).
namespace BlazorBootstrap;

/// <summary>
/// Shows simple message modals. The modals are drawn by a <see cref="ModalServiceHost"/>
/// that the layout places once.
/// </summary>
public class ModalService
{
    private readonly object gate = new();
    private readonly List<ModalEntry> modals = new();
    private readonly List<Func<Task>> subscribers = new();

    /// <summary>Shows a modal; returns once it is shown (does not wait for the user to close it).</summary>
    public Task ShowAsync(ModalOption modalOption) => ShowCoreAsync(modalOption, null);

    /// <summary>Shows a modal; <paramref name="onClose"/> runs when the user closes this modal.</summary>
    public Task ShowAsync(ModalOption modalOption, Action onClose) => ShowCoreAsync(modalOption, onClose);

    private Task ShowCoreAsync(ModalOption modalOption, Action? onClose)
    {
        ArgumentNullException.ThrowIfNull(modalOption);

        Func<Task>[] toNotify;
        lock (gate)
        {
            modals.Add(new ModalEntry(modalOption, onClose));
            toNotify = subscribers.ToArray();
        }

        // No host attached yet: the modal is kept and shown when a host attaches.
        if (toNotify.Length == 0)
        {
            return Task.CompletedTask;
        }

        return toNotify.Length == 1 ? toNotify[0]() : Task.WhenAll(toNotify.Select(n => n()));
    }

    /// <summary>The modals currently shown, oldest first.</summary>
    internal IReadOnlyList<ModalEntry> Modals
    {
        get
        {
            lock (gate)
            {
                return modals.ToArray();
            }
        }
    }

    /// <summary>Removes a modal; returns false if it was already gone.</summary>
    internal bool Remove(ModalEntry entry)
    {
        lock (gate)
        {
            return modals.Remove(entry);
        }
    }

    /// <summary>A host subscribes with a callback that re-renders it and completes after the render.</summary>
    internal void Subscribe(Func<Task> onChanged)
    {
        lock (gate)
        {
            subscribers.Add(onChanged);
        }
    }

    internal void Unsubscribe(Func<Task> onChanged)
    {
        lock (gate)
        {
            subscribers.Remove(onChanged);
        }
    }
}

/// <summary>One shown service modal.</summary>
internal sealed class ModalEntry
{
    public ModalEntry(ModalOption option, Action? onClose)
    {
        Option = option;
        OnClose = onClose;
    }

    public ModalOption Option { get; }

    public Action? OnClose { get; }
}
