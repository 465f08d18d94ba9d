// Replacement for ReactiveUI.WPF (not served): the registrations that ReactiveUI's start-up looks up by name,
// so that a WPF view's WhenActivated and the bindings to dependency properties work.
using System;
using System.ComponentModel;
using System.Reactive.Linq;
using System.Windows;

namespace ReactiveUI.Wpf
{
    public class Registrations : IWantsToRegisterStuff
    {
        /// <summary>
        /// Only these two are registered; ReactiveUI.WPF also registers platform operations and
        /// type converters and makes the dispatcher the main-thread scheduler, which this stub does
        /// not.
        /// </summary>
        public void Register(Action<Func<object>, Type> registerFunction)
        {
            registerFunction(() => new ActivationForViewFetcher(), typeof(IActivationForViewFetcher));
            registerFunction(() => new DependencyObjectObservableForProperty(), typeof(ICreatesObservableForProperty));
        }
    }

    /// <summary>A FrameworkElement is active while it is loaded.</summary>
    public class ActivationForViewFetcher : IActivationForViewFetcher
    {
        public int GetAffinityForView(Type view) => typeof(FrameworkElement).IsAssignableFrom(view) ? 10 : 0;

        public IObservable<bool> GetActivationForView(IActivatableView view)
        {
            var element = (FrameworkElement)view;
            var loaded = Observable.FromEventPattern<RoutedEventHandler, RoutedEventArgs>(h => element.Loaded += h, h => element.Loaded -= h);
            var unloaded = Observable.FromEventPattern<RoutedEventHandler, RoutedEventArgs>(h => element.Unloaded += h, h => element.Unloaded -= h);
            return loaded.Select(_ => true).Merge(unloaded.Select(_ => false)).StartWith(element.IsLoaded).DistinctUntilChanged();
        }
    }

    /// <summary>Changes of a dependency property.</summary>
    public class DependencyObjectObservableForProperty : ICreatesObservableForProperty
    {
        public int GetAffinityForObject(Type type, string propertyName, bool beforeChanged = false)
        {
            // Compared by name, so that hosts without WPF never load it.
            for (var baseType = type; baseType != null; baseType = baseType.BaseType)
                if (baseType.FullName == "System.Windows.DependencyObject")
                    return IsDependencyProperty(type, propertyName) ? 4 : 0;
            return 0;
        }

        public IObservable<IObservedChange<object, object?>> GetNotificationForProperty(object sender, System.Linq.Expressions.Expression expression,
            string propertyName, bool beforeChanged = false, bool suppressWarnings = false)
        {
            var descriptor = GetDescriptor(sender.GetType(), propertyName);
            return Observable.Create<IObservedChange<object, object?>>(observer =>
            {
                EventHandler handler = (_, _) => observer.OnNext(new ObservedChange<object, object?>(sender, expression, default));
                descriptor.AddValueChanged(sender, handler);
                return () => descriptor.RemoveValueChanged(sender, handler);
            });
        }

        private static bool IsDependencyProperty(Type type, string propertyName) => GetDescriptor(type, propertyName) != null;

        private static DependencyPropertyDescriptor GetDescriptor(Type type, string propertyName) =>
            DependencyPropertyDescriptor.FromName(propertyName, type, type);
    }
}
