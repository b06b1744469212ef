/*
 * Defines the MAUI application class, whose constructor loads its XAML-declared markup through
 * InitializeComponent.
 */
using Microsoft.Maui.Controls;

namespace DorleVan.Shared;

public partial class App : Application
{
    public App()
    {
        InitializeComponent();
    }
}
