/*
 * Names four kinds of data grid: Teep, investment costs, full costs and cash flow.
 */
using System.Linq.Expressions;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Subsoilnomics.UI.Services;

namespace Subsoilnomics.UI.ViewModels;

public enum DataGridType
{
    Teep,
    InvestmentCosts,
    FullCosts,
    CashFlow
}
