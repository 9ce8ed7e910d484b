using Subsoilnomics.Interfaces;
using Subsoilnomics.Models.Input;

namespace Subsoilnomics.Providers;

// Провайдер для прямой передачи данных из UI в расчетный движок
public class UiInputDataProvider : IInputDataProvider
{
    private readonly GeneralData _data;

    public UiInputDataProvider(GeneralData data)
    {
        // Null is rejected up front, so GetGeneralData never returns null.
        _data = data ?? throw new ArgumentNullException(nameof(data));
    }

    public GeneralData GetGeneralData()
    {
        // Returns the same instance passed in, so changes made by the caller show up here.
        return _data;
    }
}
