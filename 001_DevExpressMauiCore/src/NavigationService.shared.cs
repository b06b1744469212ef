/*
 * Forwards view-model navigation to Shell.Current, so every call needs a running Shell app;
 * popping navigates to the relative route "..".
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Maui.Controls;
using DevExpress.Maui.Mvvm;

namespace DevExpress.Maui.Core {
    public class NavigationService : INavigationService {
        string? INavigationService.CurrentLocation => Shell.Current.CurrentState?.Location.ToString();
        Task INavigationService.GoToAsync(string route, IDictionary<string, object>? parameters, bool animate) {
            // Parameters travel as ShellNavigationQueryParameters only when given; null selects
            // the plain overload.
            return parameters == null ? Shell.Current.GoToAsync(route, animate) : Shell.Current.GoToAsync(route, animate, new ShellNavigationQueryParameters(parameters));
        }
        Task INavigationService.PopAsync() => Shell.Current.GoToAsync("..");
    }
}
