using CommunityToolkit.Mvvm.ComponentModel;

namespace Subsoilnomics.Models.Input
{
    /// <summary>
    /// Визуальный стиль печатной таблицы HTML-отчёта.
    /// Влияет только на оформление (шрифт, вес линий), не затрагивая содержимое.
    /// </summary>
    public partial class TableStyle : ObservableObject
    {
        /// <summary>
        /// Семейство шрифта для границ и содержимого таблицы.
        /// </summary>
        [ObservableProperty]
        public partial string FontFamily { get; set; }

        /// <summary>
        /// Размер шрифта внутри таблицы.
        /// </summary>
        [ObservableProperty]
        public partial decimal FontSize { get; set; }

        /// <summary>
        /// Толщина графических линий границ (в px).
        /// </summary>
        [ObservableProperty]
        public partial decimal LineThickness { get; set; }

        public TableStyle()
        {
            // Defaults for a new style: 11 pt text and 0.5 px borders, used until the user changes
            // them.
            FontFamily = "Times New Roman";
            FontSize = 11.0m;
            LineThickness = 0.5m;
        }
    }
}
