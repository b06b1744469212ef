// Stand-in for ReactiveUI.Maui's ReactiveContentView<TViewModel> (package not served): a ContentView that is
// IViewFor<TViewModel>, with ViewModel kept in step with BindingContext.
using Microsoft.Maui.Controls;

namespace ReactiveUI.Maui
{
    public class ReactiveContentView<TViewModel> : ContentView, IViewFor<TViewModel>
        where TViewModel : class
    {
        public static readonly BindableProperty ViewModelProperty = BindableProperty.Create(
            nameof(ViewModel),
            typeof(TViewModel),
            typeof(ReactiveContentView<TViewModel>),
            propertyChanged: (bindable, _, newValue) => bindable.BindingContext = newValue);

        public TViewModel ViewModel
        {
            get => (TViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            set => ViewModel = (TViewModel)value;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            ViewModel = BindingContext as TViewModel;
        }
    }
}
