using System.Globalization;
using Avalonia.Data.Converters;
using Subsoilnomics.UI.ViewModels.Navigation;

namespace Subsoilnomics.UI.Converters;

/// <summary>
/// True for the «Инвестиционные проекты» folder node (shows «Добавить» in the tree's menu).
/// </summary>
public class IsProjectsFolderConverter : IValueConverter
{
    public static readonly IsProjectsFolderConverter Instance = new();

    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is ProjectsFolderNode;

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}

/// <summary>
/// True for a project node (shows «Удалить» in the tree's menu).
/// </summary>
public class IsProjectNodeConverter : IValueConverter
{
    public static readonly IsProjectNodeConverter Instance = new();

    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is InvestmentProjectNode;

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}
