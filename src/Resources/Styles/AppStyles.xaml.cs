/*
 * Backs a MAUI resource dictionary whose markup-declared entries load when it is constructed.
 */
using Microsoft.Maui.Controls;

namespace FacebookLivePrinter.Resources.Styles;

public partial class AppStyles : ResourceDictionary
{
    public AppStyles()
    {
        // Without this call the dictionary stays empty.
        InitializeComponent();
    }
}
