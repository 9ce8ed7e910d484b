/*
 * Backs the main window: it holds the current document as one GeneralData object, shows it as a
 * navigation tree, and runs the menu commands for license import, opening and saving JSON
 * documents, calculation, Excel export and the editing dialogs. Replacing GeneralData rebuilds the
 * tree through OnGeneralDataChanged, and commands that change the project list call BuildTree
 * themselves. SetOwner must be called first, because commands that open a window, and the
 * ShowError and ShowInfo helpers, return silently while no owner window is set. The latest
 * calculation result is kept for export, and the Export command is enabled only when a result
 * exists and the demo mode is off.
 */
using System.Collections.ObjectModel;
using System.Text.Json;
using System.Text.Json.Serialization;
using Subsoilnomics.Export;
using Subsoilnomics.Models.Input;
using Subsoilnomics.Models.Output;
using Subsoilnomics.Providers;
using Subsoilnomics.UI.Views;
using Subsoilnomics.Services;
using Subsoilnomics.Converters;
using Subsoilnomics.UI.ViewModels.Navigation;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Platform.Storage;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace Subsoilnomics.UI.ViewModels;

public partial class MainWindowViewModel : ViewModelBase
{
    /// <summary>
    /// Parent for every dialog and file picker; stays null until SetOwner runs.
    /// </summary>
    private Window? _ownerWindow;
    /// <summary>
    /// True only while BuildTree runs, so that a GeneralData replacement during a rebuild does not
    /// start a nested rebuild from OnGeneralDataChanged.
    /// </summary>
    private bool _isBuildingTree;

    private static readonly FilePickerFileType JsonFileType = new("Документ Недраномика")
    {
        Patterns = ["*.json"]
    };

    private static readonly FilePickerFileType XlsxFileType = new("Отчёт Excel")
    {
        Patterns = ["*.xlsx"]
    };

    /// <summary>
    /// OpenDocument and SaveDocument share these options, so a saved file reads back with the same
    /// rules: enums as names, null properties left out on write, property names matched without
    /// regard to case on read. The two array converters are needed because System.Text.Json cannot
    /// serialize multidimensional arrays such as the decimal[,] product calendars by itself.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new()
    {
        WriteIndented = true,
        PropertyNameCaseInsensitive = true,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
        Converters =
        {
            new JsonStringEnumConverter(),
            new MultidimensionalArrayConverter<decimal>(),
            new MultidimensionalArrayConverter<string>()
        }
    };

    private static readonly FilePickerFileType LicFileType = new("Лицензия Subsoilnomics")
    {
        Patterns = ["*.lic"]
    };

    /// <summary>true — демо-версия.</summary>
    public bool IsDemoMode => AppConfig.IsDemoMode;

    /// <summary>Баннер демо-версии виден только в демо-режиме.</summary>
    public bool ShowDemoBanner => AppConfig.IsDemoMode;

    /// <summary>Кнопка «Экспорт в Excel» доступна только в полной версии.</summary>
    public bool IsExportVisible => !AppConfig.IsDemoMode;
    /// <summary>
    /// Null until a calculation succeeds and reset to null when a document is opened; each change
    /// makes the Export command query CanExport again.
    /// </summary>
    [ObservableProperty] [NotifyCanExecuteChangedFor(nameof(ExportCommand))]
    private CalculationResult? _lastCalculationResult;

    /// <summary>Корневые данные всей программы. При смене автоматически перестраивает дерево.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(TreeNodes))]
    private GeneralData _generalData = new();

    /// <summary>Все узлы навигационного дерева (список в левой панели).</summary>
    public ObservableCollection<NavigationNode> TreeNodes { get; } = new();

    /// <summary>Узел, выбранный в дереве (его Editor отображается в центральной области).</summary>
    [ObservableProperty]
    private NavigationNode? _selectedNode;

    /// <summary>
    /// Assigning GeneralData below already fires OnGeneralDataChanged and builds a tree with no
    /// projects, so BuildTree is called again at the end to show the project added afterwards.
    /// </summary>
    public MainWindowViewModel()
    {
        // Each scale pairs a unit with its raw unit, for example thousands of cubic metres against
        // cubic metres with a scale of 1000, and million rubles against rubles with a scale of
        // 1000000.
        GeneralData = new GeneralData
        {
            ExtractionUnscaledUnit = "м³",
            ExtractionUnit = "тыс. м³",
            ProductUnscaledUnit = "м³",
            ProductUnit = "тыс. м³",
            CostUnscaledUnit = "руб.",
            CostUnit = "млн руб.",
            DecimalPlaces = 2,
            ExtractionScale = 1_000m,
            ProductScale = 1_000m,
            CostScale = 1_000_000m,
            TableStyle = new TableStyle()
        };
        
        // Создаём первый ИП со стандартным горизонтом (демо-версия ограничена 1 проектом)
        int horizon = GeneralData.CalculationHorizon > 0 ? GeneralData.CalculationHorizon : 20;
        // The product calendar has one row per product type and one column per year; with no
        // product types yet it is a 0 by horizon array.
        int productCount = GeneralData.ProductTypes.Count;
        // The new project's calendars are sized from the current horizon, which falls back to 20
        // years when CalculationHorizon is zero or negative.
        GeneralData.Projects.Add(new InvestmentProject
        {
            Name = "Инвестиционный проект 1",
            ExtractionCalendar = new decimal[horizon],
            ProductCalendar = new decimal[productCount, horizon]
        });
        
        BuildTree();
    }

    /// <summary>Окно хоста — вызывается MainWindow.xaml.cs сразу после создания VM.</summary>
    public void SetOwner(Window owner) => _ownerWindow = owner;

    /// <summary>Вызывается извне (из UserControl'ов), когда их данные изменились.</summary>
    public void RefreshCommands() => ExportCommand.NotifyCanExecuteChanged();

    /// <summary>
    /// Перестраивает дерево: корень → «Общие данные», «Продукция», «Налоги»,
    /// «Основные виды активов» → «Инвестиционные проекты» → ИП1, ИП2, ….
    /// Сохраняет выбранный узел, если он сохранился после перестройки.
    /// </summary>
    private void BuildTree()
    {
        // The flag is set before any work and cleared in finally, so an exception while building
        // nodes cannot leave rebuilds blocked for good.
        _isBuildingTree = true;
        try
        {
            // Запоминаем выбранный узел по его стабильному идентификатору,
            // чтобы после перестройки дерева выбор не сбрасывался на корень.
            string? prevSelectedId = SelectedNode?.NodeId;

            // Dispose is called on each top-level node before the collection is emptied.
            foreach (var node in TreeNodes)
                node.Dispose();
            TreeNodes.Clear();

            // All section nodes get parts of the same GeneralData instance, so the tree always
            // reflects the document held at the moment of the rebuild.
            var rootNode = new ProjectRootNode(GeneralData);
            
            // 1. Общие данные
            rootNode.Children.Add(new GeneralDataNode(GeneralData));
            
            // 2. Продукция
            rootNode.Children.Add(new ProductsNode(GeneralData.ProductTypes));
            
            // 3. Налоги
            rootNode.Children.Add(new TaxesNode(GeneralData.Taxes));
            
            // 4. Основные виды активов
            rootNode.Children.Add(new AssetsNode(GeneralData.AllAssets));
            
            // 5. Инвестиционные проекты (папка) с дочерними проектами
            var projectsFolder = new ProjectsFolderNode
            {
                AddProjectAction = () => AddProject()
            };
            
            // One node per project, in list order; each node's remove action goes to
            // RemoveProject, which changes the list and rebuilds the whole tree again.
            foreach (var project in GeneralData.Projects)
            {
                var projectNode = new InvestmentProjectNode(project, GeneralData)
                {
                    RemoveProjectAction = p => RemoveProject(p)
                };
                projectsFolder.Children.Add(projectNode);
            }
            
            rootNode.Children.Add(projectsFolder);

            // The tree always has exactly one top-level node; every section hangs below it.
            TreeNodes.Add(rootNode);

            // Восстанавливаем выбранный узел: ищем сохранённый по NodeId дерева и выбираем его.
            // Если такого узла уже нет (например, проект был удалён) — выбираем корневой.
            if (!string.IsNullOrEmpty(prevSelectedId))
            {
                // The search runs over the new nodes. If a deleted project's node was selected,
                // its id is not found and the root is selected instead.
                SelectedNode = FindNodeById(TreeNodes, prevSelectedId) ?? rootNode;
            }
            else
            {
                SelectedNode = rootNode;
            }
        }
        finally
        {
            _isBuildingTree = false;
        }
    }
    
    /// <summary>
    /// Depth-first search that checks each node before its children and returns the first node
    /// whose NodeId matches, or null when nothing in the subtree matches.
    /// </summary>
    private static NavigationNode? FindNodeById(ObservableCollection<NavigationNode> nodes, string targetId)
    {
        foreach (var node in nodes)
        {
            if (node.NodeId == targetId)
                return node;
            
            var found = FindNodeById(node.Children, targetId);
            if (found != null)
                return found;
        }
        return null;
    }

    // ========== Команды меню ==========
    
    [RelayCommand]
    private async Task ImportLicense()
    {
        if (_ownerWindow is null) return;
        try
        {
            var provider = _ownerWindow.StorageProvider;
            var files = await provider.OpenFilePickerAsync(new FilePickerOpenOptions
            {
                Title = "Выберите лицензионный файл (.lic)",
                AllowMultiple = false,
                FileTypeFilter = [LicFileType]
            });
            
            // An empty list means the picker was cancelled.
            if (files.Count == 0) return;
            
            var file = files[0];
            
            // Копируем выбранный файл в папку программы
            var targetPath = System.IO.Path.Combine(AppConfig.ExeFolder, file.Name);
            // The using blocks close both streams before the copied file is validated, so the
            // check reads the finished file.
            await using (var src = await file.OpenReadAsync())
            await using (var dst = System.IO.File.Create(targetPath))
                await src.CopyToAsync(dst);
            
            // Проверяем цифровую подпись
            if (!AppConfig.ValidateLicenseFile(targetPath))
            {
                // Подпись не прошла — удаляем недействительный файл
                try { System.IO.File.Delete(targetPath); } catch { }
                
                // The rejected copy has already been removed, and an error deleting it is ignored
                // so that this message still appears.
                await ShowError("Лицензия недействительна", 
                    "Выбранный файл не прошёл проверку цифровой подписи.\n\n" +
                    "Убедитесь, что файл лицензии (.lic) получен у разработчика " +
                    "и не был изменён.");
                return;
            }
            
            // Подпись в порядке — активируем лицензию
            AppConfig.SetFullLicense();
            // AppConfig changes do not raise events, so the bound flags and the Export command are
            // refreshed by hand.
            NotifyLicenseStateChanged();
            
            await ShowInfo("Лицензия активирована", 
                "Полная версия приложения активирована.\n\n" +
                "Теперь вам доступны:\n" +
                "• Неограниченное количество инвестиционных проектов\n" +
                "• Все таблицы результатов расчёта\n" +
                "• Экспорт отчётов в Excel\n" +
                "• Графики без водяного знака");
        }
        catch (Exception ex)
        {
            // Catches failures from the picker, the copy and the validation alike, so a failed
            // import shows a message and does not end the command with an exception.
            await ShowError("Ошибка импорта лицензии", ex.Message);
        }
    }
    
    /// <summary>Пересчитывает производные свойства и обновляет доступность команд после смены лицензии.</summary>
    private void NotifyLicenseStateChanged()
    {
        // These three properties read AppConfig on each call and have no backing field, so
        // bindings only pick up the new license state when these notifications are raised.
        OnPropertyChanged(nameof(IsDemoMode));
        OnPropertyChanged(nameof(ShowDemoBanner));
        OnPropertyChanged(nameof(IsExportVisible));
        ExportCommand.NotifyCanExecuteChanged();
    }

    [RelayCommand]
    private async Task OpenDocument()
    {
        if (_ownerWindow is null) return;
        try
        {
            var result = await _ownerWindow.StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
            {
                Title = "Открыть программный документ",
                AllowMultiple = false,
                FileTypeFilter = [JsonFileType]
            });
            // A cancelled picker returns an empty list and leaves the current document untouched.
            if (result.Count == 0) return;

            var file = result[0];
            await using var stream = await file.OpenReadAsync();
            // Deserialization yields null when the file contains the JSON literal null, and throws
            // on malformed JSON, which the catch below reports.
            var loaded = await JsonSerializer.DeserializeAsync<GeneralData>(stream, JsonOptions);
            if (loaded is null)
            {
                await ShowError("Ошибка", "Файл не содержит валидных данных.");
                return;
            }
            
            // Автоподстановка наименования, если оно пустое
            if (string.IsNullOrWhiteSpace(loaded.ProjectName))
            {
                // For example, a file named Field.json with no project name gets the name Field.
                loaded.ProjectName = System.IO.Path.GetFileNameWithoutExtension(file.Name);
            }
            
            // The loaded object replaces the current data as a whole, which triggers a tree
            // rebuild; the previous document's result no longer applies and cannot be exported.
            GeneralData = loaded;
            LastCalculationResult = null;
        }
        catch (Exception ex)
        {
            await ShowError("Ошибка загрузки", ex.Message);
        }
    }

    [RelayCommand]
    private async Task SaveDocument()
    {
        if (_ownerWindow is null) return;
        try
        {
            // The suggested file name comes from the project name, for example Field.json, or
            // document.json when the name is blank.
            var result = await _ownerWindow.StorageProvider.SaveFilePickerAsync(new FilePickerSaveOptions
            {
                Title = "Сохранить программный документ",
                SuggestedFileName = string.IsNullOrWhiteSpace(GeneralData.ProjectName) ? "document.json" : $"{GeneralData.ProjectName}.json",
                DefaultExtension = "json",
                FileTypeChoices = [JsonFileType]
            });
            // Null means the save dialog was cancelled.
            if (result is null) return;

            await using var stream = await result.OpenWriteAsync();
            // The whole GeneralData tree is written, including every project and its calendars.
            await JsonSerializer.SerializeAsync(stream, GeneralData, JsonOptions);
        }
        catch (Exception ex)
        {
            await ShowError("Ошибка сохранения", ex.Message);
        }
    }

    [RelayCommand]
    private async Task Calculate()
    {
        if (_ownerWindow is null) return;
        try
        {
            // The calculation runs synchronously on the UI thread with the current in-memory data;
            // nothing is read from disk.
            var provider = new UiInputDataProvider(GeneralData);
            var service = new CalculationService(provider);
            var result = service.Calculate();

            // The result is stored before the results dialog opens, so Export is enabled as soon
            // as the calculation succeeds.
            LastCalculationResult = result;
            await new ResultsDialog(result).ShowDialog(_ownerWindow);
        }
        catch (Validation.ValidationException vex)
        {
            // Validation errors are shown one per line; any other exception from the calculation
            // is reported by the next handler.
            await ShowError("Ошибка валидации данных", string.Join("\n", vex.ValidationResult.Errors));
        }
        catch (Exception ex)
        {
            await ShowError("Ошибка расчёта", $"Ядро расчёта выбросило исключение:\n\n{ex.Message}");
        }
    }

    [RelayCommand(CanExecute = nameof(CanExport))]
    private async Task Export()
    {
        if (_ownerWindow is null) return;
        // Besides CanExecute, the method itself checks the demo mode and the stored result, so a
        // direct call with no result or in demo mode still does nothing harmful.
        if (AppConfig.IsDemoMode) return; // Демо-версия не имеет доступа к экспорту
        if (LastCalculationResult is null)
        {
            await ShowError("Экспорт", "Сначала выполните расчёт эффективности.");
            return;
        }
        try
        {
            var result = await _ownerWindow.StorageProvider.SaveFilePickerAsync(new FilePickerSaveOptions
            {
                Title = "Экспорт результатов в Excel",
                SuggestedFileName = string.IsNullOrWhiteSpace(GeneralData.ProjectName) ? "results.xlsx" : $"{GeneralData.ProjectName}_results.xlsx",
                DefaultExtension = "xlsx",
                FileTypeChoices = [XlsxFileType]
            });
            if (result is null) return;

            var exporter = new XlsxExporter();
            // LocalPath turns the picked storage item into a file-system path for the exporter.
            exporter.Export(LastCalculationResult, result.Path.LocalPath, AppConfig.IsDemoMode);
        }
        catch (Exception ex)
        {
            await ShowError("Ошибка экспорта", ex.Message);
        }
    }

    /// <summary>
    /// Re-evaluated when LastCalculationResult changes or when NotifyCanExecuteChanged is called
    /// through RefreshCommands or after a license change.
    /// </summary>
    private bool CanExport() => !AppConfig.IsDemoMode && LastCalculationResult is not null;

    [RelayCommand]
    private async Task EditGeneralData()
    {
        if (_ownerWindow is null) return;
        
        // Создаём диалог из отдельного файла
        var dlg = new GeneralDataDialog(GeneralData);
        
        // Открываем модальное окно
        var confirmed = await dlg.ShowDialog<bool>(_ownerWindow);
        
        // Если юзер нажал "Сохранить" - берём изменения из ViewModel
        if (confirmed)
        {
            // Assigning EditableData goes through the generated setter, so OnGeneralDataChanged
            // rebuilds the tree.
            if (dlg.DataContext is GeneralDataViewModel vm)
            {
                // Заменяем корневые данные (это вызовет перестройку дерева)
                GeneralData = vm.EditableData;
            }
        }
    }

    [RelayCommand]
    private async Task EditProducts()
    {
        if (_ownerWindow is null) return;
        // The products, taxes and assets dialogs receive the existing collections; the tree is not
        // rebuilt after they close.
        var dlg = new ProductsDialog(GeneralData.ProductTypes, _ownerWindow);
        await dlg.ShowDialog(_ownerWindow);
    }
    
    [RelayCommand]
    private async Task EditTaxes()
    {
        if (_ownerWindow is null) return;
        var dlg = new TaxesDialog(GeneralData.Taxes, _ownerWindow);
        await dlg.ShowDialog(_ownerWindow);
    }
    
    [RelayCommand]
    private async Task EditAssets()
    {
        if (_ownerWindow is null) return;
        var dlg = new AssetsDialog(GeneralData, GeneralData.AllAssets, _ownerWindow);
        await dlg.ShowDialog(_ownerWindow);
    }

    [RelayCommand]
    private async Task EditProject(InvestmentProject? project)
    {
        // A null project, as a command parameter, is ignored.
        if (_ownerWindow is null || project is null) return;
        var dlg = new InvestmentProjectDialog(project, GeneralData);
        // Save refills the project's plain asset lists in place, so the section is redrawn here.
        if (await dlg.ShowDialog<bool>(_ownerWindow)) BuildTree();
    }
    /// <summary>
    /// Добавление нового ИП. В демо-версии проверяет лимит — максимум 1 проект.
    /// </summary>
    [RelayCommand]
    private async Task AddProject()
    {
        // === ПРОВЕРКА ЛИМИТА ДЕМО-ВЕРСИИ ===
        if (AppConfig.IsDemoMode && GeneralData.Projects.Count >= AppConfig.MaxProjectsInDemo)
        {
            // The limit compares the current project count with AppConfig.MaxProjectsInDemo; once
            // the limit is reached the list is left unchanged and only a message is shown.
            await ShowInfo(
                "Ограничение демо-версии",
                $"В демо-версии доступно создание только {AppConfig.MaxProjectsInDemo} инвестиционного проекта.\n\n" +
                $"Нажмите «Импорт лицензии» в баннере сверху, чтобы активировать полную версию.");
            return;
        }

        int horizon = GeneralData.CalculationHorizon > 0 ? GeneralData.CalculationHorizon : 20;
        int productCount = GeneralData.ProductTypes.Count;
        // The number in the name is the count plus one, for example a third project becomes Новый
        // ИП 3, and its calendars follow the same sizing rules as in the constructor.
        var newProject = new InvestmentProject
        {
            Name = $"Новый ИП {GeneralData.Projects.Count + 1}",
            ExtractionCalendar = new decimal[horizon],
            ProductCalendar = new decimal[productCount, horizon]
        };
        // The list is changed before the rebuild, so the new node appears while the previous
        // selection is restored by its NodeId.
        GeneralData.Projects.Add(newProject);
        BuildTree();
    }

    [RelayCommand]
    private void RemoveProject(InvestmentProject? project)
    {
        if (project is null) return;
        // If the project is not in the list, Remove changes nothing, but the tree is still
        // rebuilt.
        GeneralData.Projects.Remove(project);
        BuildTree();
    }

    [RelayCommand]
    private async Task ShowHelp()
    {
        if (_ownerWindow is null) return;
        await new HelpWindow().ShowDialog(_ownerWindow);
    }
    
    private async Task ShowError(string title, string message)
    {
        if (_ownerWindow is null) return;
        
        // A fixed-size 600 by 350 window built in code, so a long message scrolls in a monospaced
        // block that also repeats the title.
        var errorWindow = new Window
        {
            Title = title,
            Width = 600,
            Height = 350,
            WindowStartupLocation = WindowStartupLocation.CenterOwner
        };
        
        var content = new Grid
        {
            RowDefinitions = new RowDefinitions("*,Auto"),
            Margin = new Thickness(15)
        };
        
        var textScroll = new ScrollViewer
        {
            Content = new TextBlock
            {
                Text = $"{title}:\n\n{message}",
                TextWrapping = TextWrapping.Wrap,
                FontFamily = new FontFamily("Consolas")
            }
        };
        content.Children.Add(textScroll);
        Grid.SetRow(textScroll, 0);
        
        var okBtn = new Button
        {
            Content = "Закрыть",
            HorizontalAlignment = HorizontalAlignment.Right,
            Margin = new Thickness(0, 10, 0, 0)
        };
        // The button only closes the window; ShowDialog finishes then, and the calling command
        // continues.
        okBtn.Click += (_, _) => errorWindow.Close();
        content.Children.Add(okBtn);
        Grid.SetRow(okBtn, 1);
        
        errorWindow.Content = content;
        await errorWindow.ShowDialog(_ownerWindow);
    }

    private async Task ShowInfo(string title, string message)
    {
        if (_ownerWindow is null) return;
        
        // Unlike ShowError, this window grows to fit its text and shows the title only in the
        // title bar.
        var infoWindow = new Window
        {
            Title = title,
            Width = 400,
            SizeToContent = SizeToContent.Height,
            WindowStartupLocation = WindowStartupLocation.CenterOwner
        };
        
        var content = new StackPanel { Margin = new Thickness(20), Spacing = 15 };
        content.Children.Add(new TextBlock
        {
            Text = message,
            TextWrapping = TextWrapping.Wrap
        });
        
        var okBtn = new Button
        {
            Content = "OK",
            HorizontalAlignment = HorizontalAlignment.Right,
            Width = 100
        };
        okBtn.Click += (_, _) => infoWindow.Close();
        content.Children.Add(okBtn);
        
        infoWindow.Content = content;
        await infoWindow.ShowDialog(_ownerWindow);
    }
    [RelayCommand]
    private async Task ShowAbout()
    {
        if (_ownerWindow is null) return;
        await new AboutWindow().ShowDialog(_ownerWindow);
    }

    /// <summary>
    /// Generated hook that runs after the GeneralData setter stores a new value; the flag keeps a
    /// replacement made during a rebuild from starting a second one.
    /// </summary>
    partial void OnGeneralDataChanged(GeneralData value)
    {
        if (!_isBuildingTree) BuildTree();
    }
}
