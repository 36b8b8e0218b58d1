/*
 * Builds the look of the checker window in code. Apply puts implicit Button, CheckBox and ComboBox
 * styles into one window's resources. Button and Card build individual controls from the shared
 * frozen brushes. The custom button template lives in Apply's Button style, so a button from
 * Button() only gets the rounded chrome and opacity feedback when it sits inside a window that
 * Apply has styled.
 */
using System;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Media;

namespace BimModelChecker.UI;

/// <summary>
/// Shared WPF styling for the Revit checker window. Matches the app's
/// indigo brand without affecting other Revit dialogs.
/// </summary>
public static partial class JalleFenTheme
{
    /// <summary>
    /// Each brush is created once, frozen and shared by every window and control that uses it.
    /// </summary>
    public static readonly Brush Surface = ColorBrush("#FFFFFF");
    public static readonly Brush Text = ColorBrush("#24243C");
    public static readonly Brush Muted = ColorBrush("#727189");
    public static readonly Brush Line = ColorBrush("#E6E4F1");
    public static readonly Brush Accent = ColorBrush("#6141EE");
    public static readonly Brush AccentSoft = ColorBrush("#F1EDFF");
    public static readonly Brush OnAccent = ColorBrush("#FFFFFF");
    public static readonly Brush Navy = ColorBrush("#201B43");
    public static readonly Brush Mint = ColorBrush("#B2F6D2");
    public static readonly Brush Success = ColorBrush("#18775C");
    public static readonly Brush SuccessSoft = ColorBrush("#E9F7F0");
    public static readonly Brush Error = ColorBrush("#BE315A");
    public static readonly Brush ErrorSoft = ColorBrush("#FFF0F4");
    public static readonly Brush Warning = ColorBrush("#926012");
    public static readonly Brush WarningSoft = ColorBrush("#FFF5DF");
    public static readonly Brush HeroGradient = CreateHeroGradient();

    public static void Apply(Window window)
    {
        // A null window fails immediately, before any property is changed.
        if (window == null) throw new ArgumentNullException(nameof(window));
        window.FontFamily = new FontFamily("Segoe UI");
        window.FontSize = 13;
        window.Foreground = Text;
        window.Background = Background;
        window.UseLayoutRounding = true;
        window.SnapsToDevicePixels = true;
        // Because the resource is keyed by the Type, the style applies implicitly to every
        // descendant of this window. Each call builds a new Style, so windows do not share style
        // instances.
        window.Resources[typeof(Button)] = CreateButtonStyle();
        var checkStyle = new Style(typeof(CheckBox));
        checkStyle.Setters.Add(new Setter(Control.ForegroundProperty, Text));
        checkStyle.Setters.Add(new Setter(Control.PaddingProperty, new Thickness(5, 0, 0, 0)));
        checkStyle.Setters.Add(new Setter(Control.VerticalContentAlignmentProperty, VerticalAlignment.Center));
        window.Resources[typeof(CheckBox)] = checkStyle;
        var selectStyle = new Style(typeof(ComboBox));
        selectStyle.Setters.Add(new Setter(Control.BackgroundProperty, Surface));
        selectStyle.Setters.Add(new Setter(Control.ForegroundProperty, Text));
        selectStyle.Setters.Add(new Setter(Control.BorderBrushProperty, Line));
        selectStyle.Setters.Add(new Setter(Control.BorderThicknessProperty, new Thickness(1)));
        selectStyle.Setters.Add(new Setter(Control.PaddingProperty, new Thickness(8, 5, 8, 5)));
        // The value is written as 32.0 because MinHeight is a double property; an int value here
        // would fail when the style is applied.
        selectStyle.Setters.Add(new Setter(FrameworkElement.MinHeightProperty, 32.0));
        selectStyle.Setters.Add(new Setter(Control.VerticalContentAlignmentProperty, VerticalAlignment.Center));
        window.Resources[typeof(ComboBox)] = selectStyle;
    }

    /// <summary>
    /// The variant is chosen with primary winding over subtle. For example, primary=true and
    /// subtle=true gives Accent background, OnAccent text and no border, while neither flag gives
    /// Surface with a 1-pixel Line border. These locally set brushes override the style's setters,
    /// but the template still comes from the window's implicit style.
    /// </summary>
    public static Button Button(string text, System.Windows.RoutedEventHandler? handler, bool primary = false, bool subtle = false)
    {
        var b = new Button
        {
            Content = text,
            Background = primary ? Accent : subtle ? AccentSoft : Surface,
            Foreground = primary ? OnAccent : subtle ? Accent : Text,
            BorderBrush = primary ? Accent : subtle ? AccentSoft : Line,
            BorderThickness = new Thickness(primary || subtle ? 0 : 1),
            FontWeight = primary ? FontWeights.SemiBold : FontWeights.Normal,
        };
        // Screen readers get the button text as the accessible name. With a null handler, no Click
        // handler is attached.
        AutomationProperties.SetName(b, text);
        if (handler != null) b.Click += handler;
        return b;
    }

    /// <summary>
    /// Card wraps a single child in a bordered, rounded box, with 16 padding and a 12 radius by
    /// default.
    /// </summary>
    public static Border Card(UIElement child, double padding = 16, double radius = 12)
    {
        return new Border
        {
            Child = child,
            Background = Surface,
            BorderBrush = Line,
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(radius),
            Padding = new Thickness(padding),
        };
    }

    private static Style CreateButtonStyle()
    {
        // The element is named "ButtonChrome" so that the opacity triggers below can target it by
        // that name.
        var chrome = new FrameworkElementFactory(typeof(Border), "ButtonChrome");
        chrome.SetValue(Border.CornerRadiusProperty, new CornerRadius(7));
        // Template bindings let a button's own Background, BorderBrush, thickness and padding,
        // including those set in Button(), reach the Border.
        chrome.SetValue(Border.BackgroundProperty, new TemplateBindingExtension(Control.BackgroundProperty));
        chrome.SetValue(Border.BorderBrushProperty, new TemplateBindingExtension(Control.BorderBrushProperty));
        chrome.SetValue(Border.BorderThicknessProperty, new TemplateBindingExtension(Control.BorderThicknessProperty));
        chrome.SetValue(Border.PaddingProperty, new TemplateBindingExtension(Control.PaddingProperty));
        chrome.SetValue(UIElement.SnapsToDevicePixelsProperty, true);

        var presenter = new FrameworkElementFactory(typeof(ContentPresenter));
        presenter.SetValue(ContentPresenter.ContentProperty, new TemplateBindingExtension(ContentControl.ContentProperty));
        presenter.SetValue(ContentPresenter.ContentTemplateProperty,
            new TemplateBindingExtension(ContentControl.ContentTemplateProperty));
        presenter.SetValue(ContentPresenter.ContentTemplateSelectorProperty,
            new TemplateBindingExtension(ContentControl.ContentTemplateSelectorProperty));
        presenter.SetValue(ContentPresenter.ContentStringFormatProperty,
            new TemplateBindingExtension(ContentControl.ContentStringFormatProperty));
        presenter.SetValue(FrameworkElement.HorizontalAlignmentProperty,
            new TemplateBindingExtension(Control.HorizontalContentAlignmentProperty));
        presenter.SetValue(FrameworkElement.VerticalAlignmentProperty,
            new TemplateBindingExtension(Control.VerticalContentAlignmentProperty));
        // This keeps underscore access keys in string content working.
        presenter.SetValue(ContentPresenter.RecognizesAccessKeyProperty, true);
        chrome.AppendChild(presenter);

        var template = new ControlTemplate(typeof(Button))
        {
            VisualTree = chrome
        };
        // When several triggers are true, the one added later takes effect. A pressed button under
        // the mouse therefore shows 0.72, not 0.88. A disabled button shows 0.45 even while the
        // mouse is over it.
        AddOpacityTrigger(template, UIElement.IsMouseOverProperty, true, 0.88);
        AddOpacityTrigger(template, System.Windows.Controls.Primitives.ButtonBase.IsPressedProperty, true, 0.72);
        AddOpacityTrigger(template, UIElement.IsEnabledProperty, false, 0.45);
        var style = new Style(typeof(Button));
        style.Setters.Add(new Setter(Control.TemplateProperty, template));
        style.Setters.Add(new Setter(Control.BackgroundProperty, Surface));
        style.Setters.Add(new Setter(Control.ForegroundProperty, Text));
        style.Setters.Add(new Setter(Control.BorderBrushProperty, Line));
        style.Setters.Add(new Setter(Control.BorderThicknessProperty, new Thickness(1)));
        style.Setters.Add(new Setter(Control.PaddingProperty, new Thickness(12, 7, 12, 7)));
        style.Setters.Add(new Setter(FrameworkElement.MinHeightProperty, 34.0));
        style.Setters.Add(new Setter(Control.HorizontalContentAlignmentProperty, HorizontalAlignment.Center));
        style.Setters.Add(new Setter(Control.VerticalContentAlignmentProperty, VerticalAlignment.Center));
        style.Setters.Add(new Setter(FrameworkElement.FocusVisualStyleProperty, CreateFocusStyle()));
        return style;
    }

    private static Style CreateFocusStyle()
    {
        var visual = new FrameworkElementFactory(typeof(Border));
        visual.SetValue(Border.CornerRadiusProperty, new CornerRadius(9));
        visual.SetValue(Border.BorderBrushProperty, Accent);
        visual.SetValue(Border.BorderThicknessProperty, new Thickness(2));
        // The negative margin draws the focus ring 3 pixels outside the button edge.
        visual.SetValue(FrameworkElement.MarginProperty, new Thickness(-3));
        // The ring ignores hit testing, so clicks near the edge still reach the button.
        visual.SetValue(UIElement.IsHitTestVisibleProperty, false);

        var style = new Style(typeof(Control));
        style.Setters.Add(new Setter(
            Control.TemplateProperty,
            new ControlTemplate(typeof(Control)) { VisualTree = visual }));
        return style;
    }

    private static void AddOpacityTrigger(
        ControlTemplate template,
        DependencyProperty property,
        object value,
        double opacity)
    {
        var trigger = new Trigger { Property = property, Value = value };
        // Only the named chrome Border fades, which also fades its content; the control's own
        // Opacity is left alone.
        trigger.Setters.Add(new Setter(UIElement.OpacityProperty, opacity, "ButtonChrome"));
        template.Triggers.Add(trigger);
    }

    private static Brush ColorBrush(string hex)
    {
        var brush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));
        // Freezing makes the brush immutable and usable from any thread, which lets these static
        // brushes be shared. An invalid hex string here would make the class's static
        // initialization fail.
        brush.Freeze();
        return brush;
    }

    private static Brush CreateHeroGradient()
    {
        // The points are relative to the filled element's bounds, so the gradient runs from the
        // top-left corner toward the middle of the right edge, giving a slight diagonal.
        var brush = new LinearGradientBrush(
            (Color)ColorConverter.ConvertFromString("#4936D1"),
            (Color)ColorConverter.ConvertFromString("#8150E8"),
            new System.Windows.Point(0, 0),
            new System.Windows.Point(1, 0.5));
        brush.Freeze();
        return brush;
    }
}
