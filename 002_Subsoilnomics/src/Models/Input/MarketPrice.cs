using CommunityToolkit.Mvvm.ComponentModel;

namespace Subsoilnomics.Models.Input
{
    /// <summary>
    /// Рыночная цена на вид продукции из внешнего источника (биржа, КОМ, биллетень и т. д.).
    /// </summary>
    public partial class MarketPrice : ObservableObject
    {
        /// <summary>
        /// Цена на условную расчётную единицу продукции (КС → кг, т, м³ и т. д.).
        /// </summary>
        [ObservableProperty]
        public partial decimal Price { get; set; }

        /// <summary>
        /// Краткое наименование источника.
        /// </summary>
        [ObservableProperty]
        public partial string SourceName { get; set; }

        /// <summary>
        /// Ссылка на источник (тег [a] Markdown-ноутбука).
        /// </summary>
        [ObservableProperty]
        public partial string SourceLink { get; set; }

        public MarketPrice()
        {
            // Both strings start empty so the UI and serializers never get null; Price stays zero
            // until set.
            SourceName = string.Empty;
            SourceLink = string.Empty;
        }
    }
}
