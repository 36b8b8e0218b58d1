/*
 * Declares the private helper types behind the checker window and its report, plus a set of
 * retired check codes. CheckGroupSpec groups CheckSpec entries under a window title and a report
 * title. ReportGroup and ReportCheck pair those specs with their CheckResultRow results.
 * VisualStatus parses colour strings into WPF colours. ReportMessageItem wraps one result row for
 * display and rebuilds its label, brush and text on every read.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Media;
using BimModelChecker.Models;
using BimModelChecker.Services;
using Newtonsoft.Json;

namespace BimModelChecker.UI
{
    public partial class CheckerWindow : Window
    {
        /// <summary>
        /// Codes are matched ignoring case, so "ar-geo-002" also counts as retired.
        /// </summary>
        private static readonly HashSet<string> RetiredDuplicateChecks = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "AR-GEO-002", "KR-CAT-002",
            "VK-SAN-002", "VK-WAT-002", "VK-EQP-002", "OV-EQP-002", "TX-EQP-002"
        };

        private sealed class CheckGroupSpec
        {
            public string Title { get; set; }
            public string ReportTitle { get; set; }
            public List<CheckSpec> Checks { get; set; }
        }

        private class VisualStatus
        {
            public VisualStatus(string label, string background, string foreground, string border)
            {
                Label = label;
                // A string that is not a recognised colour format throws here, when the status is
                // constructed, rather than later when it is drawn.
                Background = (Color)ColorConverter.ConvertFromString(background);
                Foreground = (Color)ColorConverter.ConvertFromString(foreground);
                Border = (Color)ColorConverter.ConvertFromString(border);
            }

            public string Label { get; }
            public Color Background { get; }
            public Color Foreground { get; }
            public Color Border { get; }
        }

        private sealed class ReportGroup
        {
            public CheckGroupSpec Spec { get; set; }
            public List<ReportCheck> Checks { get; set; }
        }

        private sealed class ReportCheck
        {
            public CheckSpec Spec { get; set; }
            public List<CheckResultRow> Summaries { get; set; }
            public CheckResultRow Summary { get; set; }
        }

        private sealed class ReportMessageItem
        {
            public ReportMessageItem(CheckResultRow original) { Original = original; }
            public CheckResultRow Original { get; }
            public string StatusLabel { get { return CheckStatuses.GetLabel(Original.Status); } }
            /// <summary>
            /// A new brush is created on every read, using the foreground colour that
            /// GetVisualStatus picks for the row.
            /// </summary>
            public Brush StatusBrush { get { return new SolidColorBrush(GetVisualStatus(Original).Foreground); } }
            public string Text
            {
                get
                {
                    // For example, ParameterName "Height", Message null, CurrentValue "3" and an
                    // empty ExpectedValue give "Height: " followed by the status description and "
                    // Значение: 3.".
                    string text = string.IsNullOrWhiteSpace(Original.ParameterName) ? string.Empty : Original.ParameterName + ": ";
                    text += Original.Message ?? CheckStatuses.GetDescription(Original.Status);
                    if (!string.IsNullOrWhiteSpace(Original.CurrentValue)) text += " Значение: " + Original.CurrentValue + ".";
                    if (!string.IsNullOrWhiteSpace(Original.ExpectedValue)) text += " Ожидается: " + Original.ExpectedValue + ".";
                    return text;
                }
            }
        }
    }
}
