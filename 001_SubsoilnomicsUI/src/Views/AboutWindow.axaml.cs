/*
 * Fills an About window with the application version and license details when it is built, and
 * handles its close and website buttons. The constructor creates the markup-declared controls,
 * then FillData reads the static AppConfig.IsDemoMode flag and the LicenseInfo state. Demo mode or
 * an inactive license takes one branch that blanks the detail fields with a dash. Otherwise the
 * license fields are shown, each with a fallback for empty values.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using FluentIcons.Common;
using System;
using System.Diagnostics;

namespace Subsoilnomics.UI.Views
{
    public partial class AboutWindow : Window
    {
        // Ссылка на сайт
        private const string WebsiteUrl = "https://primer-systems.example";

        public AboutWindow()
        {
            // InitializeComponent must run before FillData, because the named controls FillData
            // sets are assigned by it. Each control is still null-checked, so a control that is
            // missing from the markup is skipped instead of throwing.
            InitializeComponent();
            FillData();
        }

        private void FillData()
        {
            // Версия приложения
            var version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version?.ToString(3) ?? "1.0.0";
            if (VersionText != null)
            {
                VersionText.Text = $"Версия {version}";
            }

            // Данные лицензии
            if (AppConfig.IsDemoMode || !Models.Input.LicenseInfo.IsActive)
            {
                // Демо-режим или нет лицензии
                if (LicenseStatusIcon != null)
                {
                    LicenseStatusIcon.Symbol = Symbol.ArrowClockwise;
                    LicenseStatusIcon.IconVariant = IconVariant.Filled;
                    LicenseStatusIcon.Foreground = new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.Parse("#CA8A04"));
                }
                if (LicenseStatusText != null)
                {
                    LicenseStatusText.Text = "Демо-версия";
                    LicenseStatusText.Foreground = new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.Parse("#CA8A04"));
                }
                if (LicenseCard != null)
                {
                    LicenseCard.BorderBrush = new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.Parse("#CA8A04"));
                    // The bottom edge of 3 sets the demo card apart from the even 1-unit border
                    // used in the licensed branch.
                    LicenseCard.BorderThickness = new Avalonia.Thickness(1, 1, 1, 3);
                }
                if (LicenseModeText != null)
                {
                    LicenseModeText.Text = "Демо-версия";
                    LicenseModeText.Foreground = new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.Parse("#CA8A04"));
                }
                if (LicenseIdText != null) LicenseIdText.Text = "—";
                if (UserNameText != null) UserNameText.Text = "—";
                if (UserIdText != null) UserIdText.Text = "—";
                if (ComputerText != null) ComputerText.Text = "—";
                if (HardwareKeyText != null) HardwareKeyText.Text = "—";
                if (FeaturesText != null) FeaturesText.Text = "Ограниченный функционал";
                if (ExpiresText != null) ExpiresText.Text = "—";
            }
            else
            {
                // Полная версия с лицензией
                if (LicenseStatusIcon != null)
                {
                    LicenseStatusIcon.Symbol = Symbol.Document;
                    LicenseStatusIcon.IconVariant = IconVariant.Filled;
                    LicenseStatusIcon.Foreground = new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.Parse("#16A34A"));
                }
                if (LicenseStatusText != null)
                {
                    LicenseStatusText.Text = "Активна";
                    LicenseStatusText.Foreground = new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.Parse("#16A34A"));
                }
                if (LicenseCard != null)
                {
                    LicenseCard.BorderBrush = new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.Parse("#16A34A"));
                    LicenseCard.BorderThickness = new Avalonia.Thickness(1);
                }
                if (LicenseModeText != null)
                {
                    LicenseModeText.Text = "Полная версия";
                    LicenseModeText.Foreground = new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.Parse("#16A34A"));
                }
                // Each text field falls back to a dash when its value is null, empty or whitespace
                // only.
                if (LicenseIdText != null)
                    LicenseIdText.Text = string.IsNullOrWhiteSpace(Models.Input.LicenseInfo.LicenseId) ? "—" : Models.Input.LicenseInfo.LicenseId;
                if (UserNameText != null)
                    UserNameText.Text = string.IsNullOrWhiteSpace(Models.Input.LicenseInfo.UserName) ? "—" : Models.Input.LicenseInfo.UserName;
                if (UserIdText != null)
                    UserIdText.Text = string.IsNullOrWhiteSpace(Models.Input.LicenseInfo.UserId) ? "—" : Models.Input.LicenseInfo.UserId;
                if (ComputerText != null)
                    ComputerText.Text = string.IsNullOrWhiteSpace(Models.Input.LicenseInfo.ComputerName) ? "—" : Models.Input.LicenseInfo.ComputerName;
                // An empty hardware key reads as "no binding" rather than a dash, unlike the other
                // fields.
                if (HardwareKeyText != null)
                    HardwareKeyText.Text = string.IsNullOrWhiteSpace(Models.Input.LicenseInfo.HardwareKey) ? "Нет привязки" : Models.Input.LicenseInfo.HardwareKey;
                if (FeaturesText != null)
                {
                    // Features is shown as its raw string. Both an empty value and the literal
                    // "[]" are shown as the full version instead.
                    if (string.IsNullOrWhiteSpace(Models.Input.LicenseInfo.Features) || Models.Input.LicenseInfo.Features == "[]")
                        FeaturesText.Text = "Полная версия";
                    else
                        FeaturesText.Text = Models.Input.LicenseInfo.Features;
                }
                if (ExpiresText != null)
                {
                    if (Models.Input.LicenseInfo.ExpiresAt.HasValue)
                    {
                        // The month name is taken from the current culture, and the pattern
                        // appends the Russian year abbreviation.
                        ExpiresText.Text = Models.Input.LicenseInfo.ExpiresAt.Value.ToString("d MMMM yyyy г.");
                        // DaysRemaining picks the color. Below 0 adds the expired suffix and the
                        // error color. From 0 to 30 inclusive gets the warning color, and above 30
                        // gets the active color. For example, 30 days left is a warning, while 31
                        // is normal.
                        if (Models.Input.LicenseInfo.DaysRemaining < 0)
                        {
                            ExpiresText.Text += " (истёк)";
                            ExpiresText.Foreground = new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.Parse("#DC2626"));
                        }
                        else if (Models.Input.LicenseInfo.DaysRemaining <= 30)
                        {
                            ExpiresText.Foreground = new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.Parse("#CA8A04"));
                        }
                        else
                        {
                            ExpiresText.Foreground = new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.Parse("#16A34A"));
                        }
                    }
                    else
                    {
                        // With no expiry date the license is shown as perpetual, in the same color
                        // as an active one.
                        ExpiresText.Text = "Бессрочно";
                        ExpiresText.Foreground = new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.Parse("#16A34A"));
                    }
                }
            }
        }

        private void OnCloseClick(object? sender, RoutedEventArgs e)
        {
            Close();
        }

        private void OnWebsiteClick(object? sender, RoutedEventArgs e)
        {
            try
            {
                // UseShellExecute hands the URL to the operating system's default handler rather
                // than trying to start it as an executable. Any exception, such as having no
                // handler for links, is swallowed so the window stays open.
                Process.Start(new ProcessStartInfo(WebsiteUrl) { UseShellExecute = true });
            }
            catch
            {
                // ignored
            }
        }
    }
}
