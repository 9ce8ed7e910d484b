using CommunityToolkit.Mvvm.ComponentModel;

namespace Subsoilnomics.Models.Input
{
    /// <summary>
    /// Интервал для налогов с региональными ставками (Транспортный, Экология, ЗВ в ОС).
    /// </summary>
    public partial class TaxInterval : ObservableObject
    {
        /// <summary>
        /// Минимальный объём для интервала (включительно)
        /// </summary>
        [ObservableProperty]
        private decimal minValue;

        /// <summary>
        /// Максимальный объём для интервала (не включительно)
        /// </summary>
        [ObservableProperty]
        private decimal maxValue;

        /// <summary>
        /// Ставка для этого интервала (₽ за единицу объекта)
        /// </summary>
        [ObservableProperty]
        private decimal rate;

        /// <summary>
        /// Тип объекта налогообложения (для ТранспНалог: "Легковой автомобиль" и т.д.).
        /// Пустое значение — ставка применяется ко всем объектам (например, NDPI, LAND).
        /// </summary>
        [ObservableProperty]
        private string taxObjectType = string.Empty;
    }
}
