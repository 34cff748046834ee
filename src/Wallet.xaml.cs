/*
 * Page that loads its XAML layout and pops itself off the navigation stack when back is tapped.
 */
using System;
using Microsoft.Maui.Controls;

namespace LORNEZA;

public partial class Wallet : ContentPage
{
    public Wallet()
    {
        InitializeComponent();
    }

    private async void OnBackTapped(object sender, EventArgs e)
    {
        // Every exception from popping is swallowed, so this async void handler never rethrows.
        try { await Navigation.PopAsync(); }
        catch { /* no-op */ }
    }
}
