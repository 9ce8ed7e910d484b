/*
 * Avalonia user control whose layout is defined in its paired markup.
 */
using Avalonia.Controls;

namespace Subsoilnomics.UI.Views.Sections;

public partial class ProductsView : UserControl
{
    public ProductsView()
    {
        // Builds the control's child content from that markup.
        InitializeComponent();
    }
}
