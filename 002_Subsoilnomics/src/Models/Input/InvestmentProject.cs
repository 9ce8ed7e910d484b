using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.Collections.Generic;

namespace Subsoilnomics.Models.Input
{
    /// <summary>
    /// Описывает регулярный инвестиционный проект купли-продажи лицензии
    /// на право пользования недрами Республики Казахстан.
    /// </summary>
    public partial class InvestmentProject : ObservableObject
    {
        /// <summary>
        /// Уникальный идентификатор проекта (для сериализации и ссылочной целостности).
        /// </summary>
        public Guid Id { get; set; } = Guid.NewGuid();

        /// <summary>
        /// Имя проекта.
        /// </summary>
        [ObservableProperty] public partial string Name { get; set; }

        /// <summary>
        /// Вид работ.
        /// </summary>
        [ObservableProperty] public partial string Description { get; set; }

        /// <summary>
        /// Активы, амортизируемые по ставке (пропорционально добыче), по именам из общего списка.
        /// </summary>
        [ObservableProperty] public partial List<string> ProductionAssets { get; set; }

        /// <summary>
        /// Активы с линейной амортизацией, по именам из общего списка.
        /// </summary>
        [ObservableProperty] public partial List<string> LinearAssets { get; set; }

        /// <summary>
        /// Прочие активы, не отнесённые к основным производственным (для имущественного налога).
        /// </summary>
        [ObservableProperty] public partial List<string> NonProductionAssets { get; set; }

        /// <summary>
        /// График добычи полезного ископаемого по годам.
        /// </summary>
        [ObservableProperty] public partial decimal[] ExtractionCalendar { get; set; }

        /// <summary>
        /// Календарный план выпуска продукции по видам (тонны, кг).
        /// </summary>
        [ObservableProperty] public partial decimal[,] ProductCalendar { get; set; }

        /// <summary>
        /// Прочие капитальные затраты (ОПР), не вошедшие в основные производственные активы и линейные объекты.
        /// KapEx_поврем + KapEx_ликв
        /// </summary>
        [ObservableProperty] public partial decimal OtherCapitalCosts { get; set; }

        /// <summary>
        /// Прямые затраты на производство и реализацию продукции (добыча, обработка, переработка).
        /// </summary>
        [ObservableProperty] public partial decimal DirectCosts { get; set; }

        /// <summary>
        /// Фонд оплаты труда за горизонт расчёта; по годам распределяется пропорционально добыче.
        /// </summary>
        [ObservableProperty] public partial decimal FixedPayroll { get; set; }

        /// <summary>
        /// Инвестиционная программа. Первая размерность — линейные активы проекта (в порядке LinearAssets),
        /// вторая — годы горизонта. Ячейка [a, y - 1] — наименование линейного актива из общего списка,
        /// которым актив a обновляется в году y; пустая строка — обновление по исходной стоимости.
        /// </summary>
        [ObservableProperty] public partial string[,] InvestmentProgram { get; set; }

        /// <summary>
        /// Значения оборотного капитала. Строка [0] — прирост, строка [1] — возврат; вторая размерность — годы горизонта.
        /// </summary>
        [ObservableProperty] public partial decimal[,] WorkingCapital { get; set; }

        /// <summary>
        /// Leaves Description, OtherCapitalCosts, DirectCosts, FixedPayroll, InvestmentProgram and
        /// WorkingCapital at their defaults, so the two string members may be null and the two 2D
        /// tables start as null rather than empty.
        /// </summary>
        public InvestmentProject()
        {
            // Name starts empty so bindings and serialization never see null for a new project.
            Name = string.Empty;
            // Empty lists and arrays let consumers iterate a fresh project without null checks; a
            // project with no assets or schedule simply yields zero-length loops.
            ProductionAssets = [];
            LinearAssets = [];
            NonProductionAssets = [];
            ExtractionCalendar = [];
            // An explicit 0 by 0 array keeps GetLength(0) and GetLength(1) valid on a new project,
            // where a null ProductCalendar would throw.
            ProductCalendar = new decimal [0,0];
        }
    }
}
