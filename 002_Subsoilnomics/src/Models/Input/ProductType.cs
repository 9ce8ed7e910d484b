using CommunityToolkit.Mvvm.ComponentModel;

using System.Collections.ObjectModel;
using System.Linq;

namespace Subsoilnomics.Models.Input
{
    /// <summary>
    /// Вид углеводородов (нефть, попутный газ и т. д.).
    /// Идентифицируется по ГОСТ, ТУ или типу газа — а не по полному перечислению значений.
    /// </summary>
    public partial class ProductType : ObservableObject
    {
        /// <summary>
        /// Наименование вида углеводородов.
        /// </summary>
        [ObservableProperty]
        public partial string Name { get; set; } = "";

        /// <summary>
        /// Идентификатор ГОСТ, ТУ или спецификации (напр. «ГОСТ 32511-2013»).
        /// Нефти одной плотности, но разных месторождений имеют свой ГОСТ/ТУ — и это разные рыночные позиции.
        /// </summary>
        [ObservableProperty]
        public partial string GostOrTuName { get; set; } = "";

        /// <summary>
        /// Плановая цена из внутренних источников предприятия.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(EffectivePrice))]
        [NotifyPropertyChangedFor(nameof(PriceSource))]
        public partial decimal? PlanPrice { get; set; }

        /// <summary>
        /// Итоговая цена: рыночная (если есть рыночные показатели), иначе плановая.
        /// </summary>
        public decimal EffectivePrice => MarketPrices is { Count: > 0 }
            ? MarketPrices.Average(p => p.Price)
            : PlanPrice ?? 0;

        /// <summary>
        /// Источник цены: «Рыночная» или «Плановая» — для интерфейса и логов.
        /// </summary>
        public string PriceSource => MarketPrices is { Count: > 0 }
            ? "Рыночная"
            : "Плановая";

        /// <summary>
        /// Рыночные показатели цен из внешних открытых источников.
        /// Каждый спарсен из Markdown-ноутбука очередной тема-информации.
        /// Потоком цен является средняя по ним без доп. взвешиваний.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(EffectivePrice))]
        [NotifyPropertyChangedFor(nameof(PriceSource))]
        public partial ObservableCollection<MarketPrice> MarketPrices { get; set; } = [];
    }
}
