/*
 * Declares an awaitable operation that shows an error message in a dialog over an owner window.
 */
using Avalonia.Controls;
using System.Threading.Tasks;

namespace Subsoilnomics.UI.Services;

public interface IDialogService
{
    Task ShowErrorAsync(Window owner, string message, string title = "Ошибка ввода");
}
