/*
 * Styles the window's DataGrid headers and cells from fixed RGB brushes, and handles the save-as
 * action. SaveAs shows a save dialog whose suggested name and folder come from the current mapping
 * path. The suggested name is built by BuildDefaultFileName. Only a confirmed dialog passes the
 * chosen file to SaveTo.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using BimModelChecker.Models;
using BimModelChecker.Services;

namespace BimModelChecker.UI
{
    public partial class EirMappingWindow : Window
    {
        /// <summary>
        /// Read-only view of the backing field. There is no setter, so callers can only observe the
        /// path.
        /// </summary>
        public string MappingPath { get { return _mappingPath; } }

        private static Style BuildColumnHeaderStyle()
        {
            // Control.XxxProperty fields are the dependency properties the column header inherits
            // from Control, so these setters apply to it.
            return new Style(typeof(System.Windows.Controls.Primitives.DataGridColumnHeader))
            {
                Setters =
                {
                    new Setter(Control.BackgroundProperty, BrushFromRgb(247, 248, 250)),
                    new Setter(Control.ForegroundProperty, BrushFromRgb(31, 35, 40)),
                    new Setter(Control.FontWeightProperty, FontWeights.SemiBold),
                    new Setter(Control.PaddingProperty, new Thickness(6, 4, 6, 4)),
                    new Setter(Control.BorderBrushProperty, BrushFromRgb(180, 184, 191)),
                    new Setter(Control.BorderThicknessProperty, new Thickness(0, 0, 1, 1))
                }
            };
        }

        /// <summary>
        /// Horizontal padding only, plus right and bottom borders, so each cell contributes one
        /// vertical and one horizontal grid line.
        /// </summary>
        private static Style BuildCellStyle()
        {
            return new Style(typeof(DataGridCell))
            {
                Setters =
                {
                    new Setter(Control.PaddingProperty, new Thickness(4, 0, 4, 0)),
                    new Setter(Control.BorderBrushProperty, BrushFromRgb(200, 204, 210)),
                    new Setter(Control.BorderThicknessProperty, new Thickness(0, 0, 1, 1)),
                    new Setter(Control.VerticalContentAlignmentProperty, System.Windows.VerticalAlignment.Center)
                }
            };
        }

        private void SaveAs(object sender, RoutedEventArgs e)
        {
            var dialog = new Microsoft.Win32.SaveFileDialog
            {
                Title = "Сохранить пользовательский маппинг EIR",
                Filter = "JSON files (*.json)|*.json|All files (*.*)|*.*",
                FileName = BuildDefaultFileName(_mappingPath),
                InitialDirectory = GetInitialDirectory(_mappingPath)
            };

            // ShowDialog returns a nullable bool. Comparing with true treats both cancel (false)
            // and null as "do not save".
            if (dialog.ShowDialog(this) == true)
            {
                SaveTo(dialog.FileName);
            }
        }

        private static string BuildDefaultFileName(string path)
        {
            // A null or whitespace path falls back to the fixed name. Otherwise the extension is
            // forced to .json: "C:\maps\project.eir.json" gives "project.eir" and then
            // "project.eir.json".
            var baseName = string.IsNullOrWhiteSpace(path)
                ? "eir-custom-mapping.json"
                : System.IO.Path.GetFileNameWithoutExtension(path) + ".json";
            // Every character the platform rejects in file names becomes '_', so the dialog is
            // never seeded with an unusable name.
            foreach (var invalid in System.IO.Path.GetInvalidFileNameChars())
            {
                baseName = baseName.Replace(invalid, '_');
            }
            return baseName;
        }
    }
}
