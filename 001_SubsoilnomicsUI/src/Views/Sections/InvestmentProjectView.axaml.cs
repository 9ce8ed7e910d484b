/*
 * Avalonia user control whose content comes from its paired XAML markup.
 */
using Avalonia.Controls;

namespace Subsoilnomics.UI.Views.Sections
{
    public partial class InvestmentProjectView : UserControl
    {
        public InvestmentProjectView()
        {
            InitializeComponent();
        }
    }
}
