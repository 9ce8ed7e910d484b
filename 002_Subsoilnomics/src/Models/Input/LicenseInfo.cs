/*
 * Holds license and machine details as process-wide mutable static properties that other code
 * fills in. DaysRemaining and Status store nothing: they are recomputed on every read from
 * IsActive, ExpiresAt and the current date, so their values change as days pass. Reset puts the
 * stored properties back to their starting values.
 */
using System;

namespace Subsoilnomics.Models.Input
{
    /// <summary>
    /// Статический класс лицензирования.
    /// Хранит информацию о лицензии и состоянии проверки.
    /// </summary>
    public static class LicenseInfo
    {
        // ——— Состояние активации на ПК ———
        public static bool IsActive { get; set; } = false;

        // ——— Поля лицензии ———
        public static string LicenseType { get; set; } = "Не лицензировано";
        public static string Licensee { get; set; } = "—";
        public static string Email { get; set; } = "—";
        public static DateTime? IssuedAt { get; set; }
        public static DateTime? ExpiresAt { get; set; }
        public static string LicenseId { get; set; } = "—";
        public static string? LicenseFilePath { get; set; }

        /// <summary>
        /// Counts whole days from today to the expiry date using date parts only, so the time of
        /// day is ignored. For example, expiry tomorrow gives 1, expiry yesterday gives -1, and no
        /// expiry date gives null.
        /// </summary>
        public static int? DaysRemaining
        {
            get
            {
                if (!ExpiresAt.HasValue) return null;
                return (ExpiresAt.Value.Date - DateTime.Today).Days;
            }
        }

        public static LicenseStatus Status
        {
            get
            {
                // The checks run in order, so an inactive license reports NotLicensed even when
                // dates are set. An active license with no expiry date reports Perpetual.
                if (!IsActive) return LicenseStatus.NotLicensed;
                if (!ExpiresAt.HasValue) return LicenseStatus.Perpetual;
                int? days = DaysRemaining;
                if (!days.HasValue) return LicenseStatus.NotLicensed;
                if (days < 0)    return LicenseStatus.Expired;
                // Zero through 30 days count as expiring soon: a license ending today is
                // ExpiringSoon, while one ending in 31 days is Active.
                if (days <= 30)  return LicenseStatus.ExpiringSoon;
                return LicenseStatus.Active;
            }
        }

        // ——— Читаемые поля пользователя (для диалога "О программе") ———
        public static string UserName { get; set; } = "—";
        public static string UserId { get; set; } = "—";
        public static string ComputerName { get; set; } = "—";
        public static string HardwareKey { get; set; } = "—";

        // ——— Текстовый блок "Функции" ———
        public static string Features { get; set; } = "Полная версия";

        // ——— Сброс при проблемах ———
        public static void Reset()
        {
            // Restores each settable property to its initializer value, after which Status reads
            // NotLicensed and DaysRemaining reads null.
            IsActive = false;
            LicenseType = "Не лицензировано";
            Licensee = "—";
            Email = "—";
            IssuedAt = null;
            ExpiresAt = null;
            LicenseId = "—";
            LicenseFilePath = null;
            UserName = "—";
            UserId = "—";
            ComputerName = "—";
            HardwareKey = "—";
            Features = "Полная версия";
        }
    }
}
