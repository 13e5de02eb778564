// Stand-in for NumericValidationBehavior of the Xamarin.CommunityToolkit package.
using System.Globalization;
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.Behaviors;

/// <summary>IsValid is true while the text of the attached input is a number from MinimumValue to MaximumValue.</summary>
public class NumericValidationBehavior : Behavior<InputView>
{
    /// <summary>
    /// Unlike the toolkit behavior, this stub has no decimal-place limits and no valid or invalid
    /// styles.
    /// </summary>
    public static readonly BindableProperty MinimumValueProperty =
        BindableProperty.Create(nameof(MinimumValue), typeof(double), typeof(NumericValidationBehavior), double.NegativeInfinity);

    public static readonly BindableProperty MaximumValueProperty =
        BindableProperty.Create(nameof(MaximumValue), typeof(double), typeof(NumericValidationBehavior), double.PositiveInfinity);

    public static readonly BindableProperty IsValidProperty =
        BindableProperty.Create(nameof(IsValid), typeof(bool), typeof(NumericValidationBehavior), true, BindingMode.OneWayToSource);

    InputView? view;

    public double MinimumValue
    {
        get => (double)GetValue(MinimumValueProperty);
        set => SetValue(MinimumValueProperty, value);
    }

    public double MaximumValue
    {
        get => (double)GetValue(MaximumValueProperty);
        set => SetValue(MaximumValueProperty, value);
    }

    public bool IsValid
    {
        get => (bool)GetValue(IsValidProperty);
        set => SetValue(IsValidProperty, value);
    }

    protected override void OnAttachedTo(InputView bindable)
    {
        base.OnAttachedTo(bindable);
        view = bindable;
        bindable.PropertyChanged += OnViewPropertyChanged;
        Validate();
    }

    protected override void OnDetachingFrom(InputView bindable)
    {
        bindable.PropertyChanged -= OnViewPropertyChanged;
        view = null;
        base.OnDetachingFrom(bindable);
    }

    protected override void OnPropertyChanged(string? propertyName = null)
    {
        base.OnPropertyChanged(propertyName);
        if (propertyName == nameof(MinimumValue) || propertyName == nameof(MaximumValue))
            Validate();
    }

    void OnViewPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (e.PropertyName == InputView.TextProperty.PropertyName)
            Validate();
    }

    void Validate() =>
        IsValid = double.TryParse(view?.Text, NumberStyles.Number, CultureInfo.CurrentCulture, out var value)
            && value >= MinimumValue && value <= MaximumValue;
}
