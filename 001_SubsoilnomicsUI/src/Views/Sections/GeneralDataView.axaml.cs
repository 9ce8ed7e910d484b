/*
 * Avalonia user control whose constructor loads its markup-defined layout before use.
 */
using Avalonia.Controls;

namespace Subsoilnomics.UI.Views.Sections {
    public partial class GeneralDataView : UserControl {
        public GeneralDataView() {
            InitializeComponent();
        }
    }
}
