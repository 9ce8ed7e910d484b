/*
 * Backs an Avalonia user control whose constructor loads its XAML-defined layout.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace Subsoilnomics.UI.Views.Sections;

public partial class AssetsView : UserControl
{
    public AssetsView()
    {
        InitializeComponent();
    }
}
