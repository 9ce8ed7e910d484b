using Avalonia.Controls;

namespace Subsoilnomics.UI.Views.Sections;

/// <summary>
/// Представление налогов и платежей.
/// </summary>
public partial class TaxesView : UserControl
{
    /// <summary>
    /// Инициализирует новый экземпляр <see cref="TaxesView"/>.
    /// </summary>
    public TaxesView()
    {
        // Loads TaxesView.axaml; without it the grid, buttons and converters never get created.
        InitializeComponent();
    }
}
