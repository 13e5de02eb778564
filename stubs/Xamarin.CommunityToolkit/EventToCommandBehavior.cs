// Stand-in for EventToCommandBehavior of the Xamarin.CommunityToolkit package.
using System;
using System.Reflection;
using System.Windows.Input;
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.Behaviors;

/// <summary>Runs Command with CommandParameter when the event named EventName fires on the attached view.</summary>
public class EventToCommandBehavior : Behavior<VisualElement>
{
    public static readonly BindableProperty EventNameProperty =
        BindableProperty.Create(nameof(EventName), typeof(string), typeof(EventToCommandBehavior));

    public static readonly BindableProperty CommandProperty =
        BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(EventToCommandBehavior));

    public static readonly BindableProperty CommandParameterProperty =
        BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(EventToCommandBehavior));

    static readonly MethodInfo OnEventMethod =
        typeof(EventToCommandBehavior).GetMethod(nameof(OnEvent), BindingFlags.NonPublic | BindingFlags.Instance)!;

    EventInfo? eventInfo;
    Delegate? handler;

    public string EventName
    {
        get => (string)GetValue(EventNameProperty);
        set => SetValue(EventNameProperty, value);
    }

    public ICommand? Command
    {
        get => (ICommand?)GetValue(CommandProperty);
        set => SetValue(CommandProperty, value);
    }

    public object? CommandParameter
    {
        get => GetValue(CommandParameterProperty);
        set => SetValue(CommandParameterProperty, value);
    }

    protected override void OnAttachedTo(VisualElement bindable)
    {
        base.OnAttachedTo(bindable);
        BindingContext = bindable.BindingContext;
        bindable.BindingContextChanged += OnViewBindingContextChanged;

        // EventName is read only here, so a later change keeps the old event; the toolkit behavior
        // subscribes again when EventName changes.
        eventInfo = bindable.GetType().GetRuntimeEvent(EventName)
            ?? throw new ArgumentException($"EventToCommandBehavior: {bindable.GetType().Name} nie ma zdarzenia {EventName}");
        // (object, EventArgs) binds to every standard handler type through parameter contravariance.
        handler = Delegate.CreateDelegate(eventInfo.EventHandlerType!, this, OnEventMethod);
        eventInfo.AddEventHandler(bindable, handler);
    }

    protected override void OnDetachingFrom(VisualElement bindable)
    {
        eventInfo?.RemoveEventHandler(bindable, handler);
        eventInfo = null;
        handler = null;
        bindable.BindingContextChanged -= OnViewBindingContextChanged;
        BindingContext = null;
        base.OnDetachingFrom(bindable);
    }

    void OnViewBindingContextChanged(object? sender, EventArgs e) =>
        BindingContext = ((BindableObject)sender!).BindingContext;

    void OnEvent(object? sender, EventArgs e)
    {
        if (Command?.CanExecute(CommandParameter) == true)
            Command.Execute(CommandParameter);
    }
}
