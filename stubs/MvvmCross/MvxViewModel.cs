// Stand-in for MvvmCross (not served by the package registry here): only what the view models call. A view model
// raises PropertyChanged for the views bound to it; the window calls ViewAppeared once it is shown.
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace MvvmCross.ViewModels;

/// <summary>
/// Base of the view models: property change notification and the view's appearance.
/// </summary>
public abstract class MvxViewModel : INotifyPropertyChanged
{
    /// <summary>
    /// Fires synchronously; MvvmCross dispatches to the UI thread.
    /// </summary>
    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>Tells the bound views that <paramref name="propertyName"/> changed.</summary>
    protected void RaisePropertyChanged([CallerMemberName] string propertyName = "") =>
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

    /// <summary>Called once the view of this view model is shown.</summary>
    public virtual void ViewAppeared()
    {
    }
}
