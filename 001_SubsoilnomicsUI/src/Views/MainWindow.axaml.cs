/*
 * Main window that builds its view model, passes itself in as owner, binds it as DataContext, and
 * maps F1 to the help command.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Subsoilnomics.UI.ViewModels;

namespace Subsoilnomics.UI.Views;

public partial class MainWindow : Window
{
    public MainWindow()
    {
        InitializeComponent();
        var vm = new MainWindowViewModel();
        vm.SetOwner(this);
        DataContext = vm;
        // Обновляем состояние кнопок
        vm.RefreshCommands();
    }

    protected override void OnKeyDown(KeyEventArgs e)
    {
        if (e.Key == Key.F1 && DataContext is MainWindowViewModel vm)
        {
            vm.ShowHelpCommand.Execute(null);
            // Marking the event handled keeps routed handlers further up from reacting to this F1
            // press by default.
            e.Handled = true;
        }
        base.OnKeyDown(e);
    }
}
