/*
 * Defines the catalogue of known tax and payment types and their default transport-tax bands. Each
 * TaxTypeDescriptor is immutable and identified by its Id. When one is chosen in a Tax,
 * Tax.OnSelectedTaxTypeChanged copies its Id, name and three budget shares into that Tax. Lookups
 * by Id go through GetById, which scans All, or IsKnownType, which checks the separate KnownIds
 * set, so a new type needs its constant, an entry in All and an entry in KnownIds. Interval bands
 * are shared read-only templates, and GetDefaultTransportIntervals hands each Tax its own editable
 * copies.
 */
using System.Collections.ObjectModel;

namespace Subsoilnomics.Models.Input
{
    /// <summary>
    /// Описание известного вида налога / платежа для UI и методики расчёта.
    /// </summary>
    public sealed class TaxTypeDescriptor
    {
        /// <summary>
        /// Key for equality, hashing and registry lookup, and the value written into Tax.TypeId; it
        /// must not be null, or GetHashCode throws.
        /// </summary>
        public string Id { get; }
        public string DisplayName { get; }

        /// <summary>
        /// Доли бюджетов при IsFixedValue = true (федеральный, региональный, местный).
        /// </summary>
        public decimal FederalPercent { get; }
        public decimal RegionalPercent { get; }
        public decimal LocalPercent { get; }

        /// <summary>
        /// Значение при добавлении строки в форме (пустое = 0).
        /// </summary>
        public decimal DefaultValue { get; }

        /// <summary>
        /// В блоке «Налоги» при первом входе вид предзаполнен (0 с возможностью ввода до 100 или интервальная схема).
        /// </summary>
        public bool IsIncludedByDefault { get; }

        /// <summary>
        /// The three budget shares are stored as given, with no check on their sum; in All they add
        /// up to 100 for every entry except OPO_INSURANCE, which is 0/0/0.
        /// </summary>
        public TaxTypeDescriptor(
            string id,
            string displayName,
            decimal defaultValue,
            decimal federalPercent,
            decimal regionalPercent,
            decimal localPercent,
            bool isIncludedByDefault = false)
        {
            Id = id;
            DisplayName = displayName;
            DefaultValue = defaultValue;
            FederalPercent = federalPercent;
            RegionalPercent = regionalPercent;
            LocalPercent = localPercent;
            // A positive default also marks the type as preset: VAT with 22 gives true, TRANSPORT
            // with 0 is true only through its flag, and ECOLOGY with 0 and no flag stays false.
            IsIncludedByDefault = isIncludedByDefault || defaultValue > 0;
        }

        /// <summary>
        /// Controls that show an item through ToString display the readable name rather than the
        /// type name.
        /// </summary>
        public override string ToString() => DisplayName;
        /// <summary>
        /// Equality compares Id alone and is case-sensitive, so two separate instances with the
        /// same Id are equal, while GetById also accepts other casings.
        /// </summary>
        public override bool Equals(object? obj) => obj is TaxTypeDescriptor d && Id == d.Id;
        /// <summary>
        /// Hashing on Id alone keeps it consistent with Equals, so descriptors work as dictionary
        /// and set keys.
        /// </summary>
        public override int GetHashCode() => Id.GetHashCode();
    }

    /// <summary>
    /// Список известных типов. Id совпадают с <see cref="Tax.TypeId"/>.
    /// </summary>
    public static class TaxTypeRegistry
    {
        /// <summary>
        /// These strings are the values held in Tax.TypeId; GetById and IsKnownType match them
        /// without regard to case.
        /// </summary>
        public const string VAT = "VAT";
        public const string PROFIT = "PROFIT";
        public const string NDPI = "NDPI";
        public const string TRANSPORT = "TRANSPORT";
        public const string PROPERTY = "PROPERTY";
        public const string ECOLOGY = "ECOLOGY";
        public const string PIT = "PIT";
        public const string INSURANCE = "INSURANCE";
        public const string INSURANCE_ADD = "INSURANCE_ADD";
        public const string LAND = "LAND";
        /// <summary>Арендная часть земельного платежа (₽/год) по договору аренды и типу землепользователя. Методика разд. 7.3.3.4.2.</summary>
        public const string LAND_RENT = "LAND_RENT";
        public const string WATER = "WATER";
        public const string OPO_INSURANCE = "OPO_INSURANCE";

        /// <summary>
        /// Built once when the class is first used and read-only through the interface; GetById
        /// returns the first entry whose Id matches, so Ids here must be unique.
        /// </summary>
        public static IReadOnlyList<TaxTypeDescriptor> All { get; } = new List<TaxTypeDescriptor>
        {
            new(VAT, "НДС", defaultValue: 22m, federalPercent: 100m, regionalPercent: 0m, localPercent: 0m),
            new(PROFIT, "Налог на прибыль", defaultValue: 25m, federalPercent: 10m, regionalPercent: 90m, localPercent: 0m),
            new(NDPI, "НДПИ", defaultValue: 5.5m, federalPercent: 100m, regionalPercent: 0m, localPercent: 0m),
            new(TRANSPORT, "Транспортный налог", defaultValue: 0m, federalPercent: 0m, regionalPercent: 100m, localPercent: 0m, isIncludedByDefault: true),
            new(PROPERTY, "Налог на имущество", defaultValue: 2.2m, federalPercent: 0m, regionalPercent: 100m, localPercent: 0m),
            new(ECOLOGY, "Плата за загрязнение ОС", defaultValue: 0m, federalPercent: 20m, regionalPercent: 40m, localPercent: 40m),
            new(PIT, "НДФЛ", defaultValue: 13m, federalPercent: 0m, regionalPercent: 80m, localPercent: 20m),
            new(INSURANCE, "Страховые взносы", defaultValue: 30m, federalPercent: 100m, regionalPercent: 0m, localPercent: 0m),
            new(INSURANCE_ADD, "Страховые взносы доп. тариф", defaultValue: 0m, federalPercent: 100m, regionalPercent: 0m, localPercent: 0m),
            new(LAND, "Земельный налог", defaultValue: 1.5m, federalPercent: 0m, regionalPercent: 0m, localPercent: 100m),
            new(LAND_RENT, "Арендная плата за землю", defaultValue: 0m, federalPercent: 0m, regionalPercent: 0m, localPercent: 100m),
            new(WATER, "Плата за водный источник", defaultValue: 0m, federalPercent: 20m, regionalPercent: 80m, localPercent: 0m),
            new(OPO_INSURANCE, "Страхование ОПО", defaultValue: 0m, federalPercent: 0m, regionalPercent: 0m, localPercent: 0m),
        };

        /// <summary>
        /// Значения обязательного поля «Тип объекта налогообложения» для транспортного налога (полный справочник).
        /// </summary>
        public static readonly List<string> StandardTaxObjectTypes = new()
        {
            "Земельный участок",
            "Объект капитального строительства",
            "Легковой автомобиль",
            "Грузовой автомобиль",
            "Автобус",
            "Самоходное транспортное средство",
            "Судно",
            "Снегоход, мотосани",
            "Мотоцикл, мотороллер",
            "Катера, моторные лодки и другие водные транспортные средства",
            "Несамоходные (буксируемые) суда",
        };

        /// <summary>
        /// Rebuilt from the band templates on every access. Distinct keeps first-appearance order,
        /// giving eight names, all of which also appear in StandardTaxObjectTypes.
        /// </summary>
        public static IReadOnlyList<string> TransportTaxObjectTypes =>
            DefaultTransportIntervals.Select(i => i.TaxObjectType).Distinct().ToList();

        /// <summary>
        /// Пример для проверки транспортного налога: легковой автомобиль и мотоцикл не менее 36 л.с., без множителей КС/ПСП.
        /// </summary>
        public static IReadOnlyList<TaxInterval> DefaultTransportIntervals { get; } = new List<TaxInterval>
        {
            new() { TaxObjectType = "Легковой автомобиль", MinValue = 0m, MaxValue = 100m, Rate = 10.06m },
            new() { TaxObjectType = "Легковой автомобиль", MinValue = 100m, MaxValue = 150m, Rate = 27m },
            new() { TaxObjectType = "Легковой автомобиль", MinValue = 150m, MaxValue = 200m, Rate = 50m },
            new() { TaxObjectType = "Легковой автомобиль", MinValue = 200m, MaxValue = 250m, Rate = 75m },
            new() { TaxObjectType = "Легковой автомобиль", MinValue = 250m, MaxValue = decimal.MaxValue, Rate = 150m },
            new() { TaxObjectType = "Грузовой автомобиль", MinValue = 0m, MaxValue = 100m, Rate = 25m },
            new() { TaxObjectType = "Грузовой автомобиль", MinValue = 100m, MaxValue = 150m, Rate = 40m },
            new() { TaxObjectType = "Грузовой автомобиль", MinValue = 150m, MaxValue = 200m, Rate = 50m },
            new() { TaxObjectType = "Грузовой автомобиль", MinValue = 200m, MaxValue = 250m, Rate = 65m },
            new() { TaxObjectType = "Грузовой автомобиль", MinValue = 250m, MaxValue = decimal.MaxValue, Rate = 85m },
            new() { TaxObjectType = "Мотоцикл, мотороллер", MinValue = 0m, MaxValue = 20m, Rate = 10m },
            new() { TaxObjectType = "Мотоцикл, мотороллер", MinValue = 20m, MaxValue = 35m, Rate = 20m },
            new() { TaxObjectType = "Мотоцикл, мотороллер", MinValue = 35m, MaxValue = 36m, Rate = 20m },
            new() { TaxObjectType = "Мотоцикл, мотороллер", MinValue = 36m, MaxValue = decimal.MaxValue, Rate = 30m },
            new() { TaxObjectType = "Автобус", MinValue = 0m, MaxValue = 200m, Rate = 50m },
            new() { TaxObjectType = "Автобус", MinValue = 200m, MaxValue = decimal.MaxValue, Rate = 100m },
            new() { TaxObjectType = "Самоходное транспортное средство", MinValue = 0m, MaxValue = decimal.MaxValue, Rate = 25m },
            new() { TaxObjectType = "Снегоход, мотосани", MinValue = 0m, MaxValue = 50m, Rate = 25m },
            new() { TaxObjectType = "Снегоход, мотосани", MinValue = 50m, MaxValue = decimal.MaxValue, Rate = 50m },
            new() { TaxObjectType = "Катера, моторные лодки и другие водные транспортные средства", MinValue = 0m, MaxValue = 30m, Rate = 7.7m },
            new() { TaxObjectType = "Катера, моторные лодки и другие водные транспортные средства", MinValue = 30m, MaxValue = 100m, Rate = 50m },
            new() { TaxObjectType = "Катера, моторные лодки и другие водные транспортные средства", MinValue = 100m, MaxValue = decimal.MaxValue, Rate = 100m },
            new() { TaxObjectType = "Несамоходные (буксируемые) суда", MinValue = 0m, MaxValue = decimal.MaxValue, Rate = 100m },
        };

        /// <summary>
        /// Creates a new collection of copies, so editing a band in one tax leaves the shared
        /// defaults and every other tax's bands as they are.
        /// </summary>
        public static ObservableCollection<TaxInterval> GetDefaultTransportIntervals()
            => new(DefaultTransportIntervals.Select(i => new TaxInterval { TaxObjectType = i.TaxObjectType, MinValue = i.MinValue, MaxValue = i.MaxValue, Rate = i.Rate }));

        /// <summary>Известный тип по полю <see cref="Models.Input.Tax.TypeId"/>.</summary>
        public static bool IsKnownType(string? typeId)
            => !string.IsNullOrEmpty(typeId) && KnownIds.Contains(typeId);

        /// <summary>
        /// Holds the same thirteen Ids as All, compared case-insensitively, so IsKnownType("vat")
        /// is true. It is a separate list, so it must be kept in step with All by hand.
        /// </summary>
        public static readonly HashSet<string> KnownIds = new(StringComparer.OrdinalIgnoreCase)
        {
            VAT, PROFIT, NDPI, TRANSPORT, PROPERTY, ECOLOGY, PIT, INSURANCE, INSURANCE_ADD, LAND, LAND_RENT, WATER, OPO_INSURANCE,
        };

        /// <summary>
        /// Returns the shared registry instance itself rather than a copy, so Tax.SelectedTaxType
        /// points to the same object held in All.
        /// </summary>
        public static TaxTypeDescriptor? GetById(string? id)
        {
            // Null, empty or whitespace-only input returns null before any scan.
            if (string.IsNullOrWhiteSpace(id)) return null;
            foreach (var d in All)
            {
                // A linear scan over the thirteen entries; for example "Ndpi" matches the NDPI
                // descriptor.
                if (d.Id.Equals(id, StringComparison.OrdinalIgnoreCase)) return d;
            }

            // An unknown Id gives null, so callers must handle a Tax whose TypeId is not in the
            // registry.
            return null;
        }
    }
}
