using CommunityToolkit.Mvvm.ComponentModel;

namespace Welveza.Windows;

/// <summary>
/// A view model whose constructor calls Initialize: InitializeSync runs first, then InitializeAsync
/// starts on the same thread (its part before the first await runs before Initialize returns).
/// </summary>
public abstract class ViewModelInitializeBase : ObservableObject
{
    protected void Initialize()
    {
        InitializeSync();
        _ = InitializeAsync();
    }

    protected virtual void InitializeSync()
    {
    }

    protected virtual Task InitializeAsync() => Task.CompletedTask;
}
