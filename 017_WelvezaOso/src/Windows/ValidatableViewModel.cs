using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Reflection;
using CommunityToolkit.Mvvm.ComponentModel;

namespace Welveza.Windows;

/// <summary>
/// A view model that checks a property's validation attributes (e.g. [Required]) whenever that
/// property raises PropertyChanged, and reports the errors through INotifyDataErrorInfo.
/// </summary>
public abstract class ValidatableViewModel : ObservableValidator
{
    protected override void OnPropertyChanged(PropertyChangedEventArgs e)
    {
        base.OnPropertyChanged(e);

        if (string.IsNullOrEmpty(e.PropertyName))
        {
            return;
        }

        var property = GetType().GetProperty(e.PropertyName);
        if (property != null && property.GetCustomAttributes<ValidationAttribute>(true).Any())
        {
            ValidateProperty(property.GetValue(this), e.PropertyName);
        }
    }
}
