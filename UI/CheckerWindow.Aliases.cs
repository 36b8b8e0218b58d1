using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Autodesk.Revit.DB;
using WpfAction = global::System.Action;
using WpfApplication = global::System.Windows.Application;
using WpfBrush = global::System.Windows.Media.Brush;
using WpfCheckBox = global::System.Windows.Controls.CheckBox;
using WpfColor = global::System.Windows.Media.Color;
using WpfColorConverter = global::System.Windows.Media.ColorConverter;
using WpfDragEventArgs = global::System.Windows.DragEventArgs;
using WpfDragDrop = global::System.Windows.DragDrop;
using WpfDataFormats = global::System.Windows.DataFormats;
using WpfDragDropEffects = global::System.Windows.DragDropEffects;
using WpfGrid = global::System.Windows.Controls.Grid;
using WpfListBox = global::System.Windows.Controls.ListBox;
using WpfListBoxItem = global::System.Windows.Controls.ListBoxItem;
using WpfMessageBox = global::System.Windows.MessageBox;
using WpfMessageBoxButton = global::System.Windows.MessageBoxButton;
using WpfMessageBoxImage = global::System.Windows.MessageBoxImage;
using WpfRoutedEventHandler = global::System.Windows.RoutedEventHandler;
using WpfSaveFileDialog = global::Microsoft.Win32.SaveFileDialog;
using WpfOpenFileDialog = global::Microsoft.Win32.OpenFileDialog;
using WpfTextBox = global::System.Windows.Controls.TextBox;
using System.Windows;
using System.Windows.Controls;
using Autodesk.Revit.UI;

namespace BimModelChecker.UI
{
    public partial class CheckerWindow : Window
    {
    }
}
