using System;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Media;

namespace BimModelChecker.UI;

/// <summary>
/// Shared brushes, styles and element factories that give the windows one common look.
/// </summary>
public static class JalleFenTheme
{
    /// <summary>
    /// Each brush is frozen once in ColorBrush, so one instance can be shared by every window and
    /// element.
    /// </summary>
    public static readonly Brush Background = ColorBrush("#F5F5FC");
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

    /// <summary>
    /// Styles are stored under their type key in this window's Resources, so they apply implicitly
    /// to every Button, CheckBox and ComboBox in it.
    /// </summary>
    public static void Apply(Window window)
    {
        if (window == null) throw new ArgumentNullException(nameof(window));

        window.FontFamily = new FontFamily("Segoe UI");
        window.FontSize = 13;
        window.Foreground = Text;
        window.Background = Background;
        window.UseLayoutRounding = true;
        window.SnapsToDevicePixels = true;
        // A new style is built for each call, so windows never share a template instance.
        window.Resources[typeof(Button)] = CreateButtonStyle();

        var checkBoxStyle = new Style(typeof(CheckBox));
        checkBoxStyle.Setters.Add(new Setter(Control.ForegroundProperty, Text));
        checkBoxStyle.Setters.Add(new Setter(Control.PaddingProperty, new Thickness(5, 0, 0, 0)));
        checkBoxStyle.Setters.Add(new Setter(Control.VerticalContentAlignmentProperty, VerticalAlignment.Center));
        window.Resources[typeof(CheckBox)] = checkBoxStyle;

        var comboStyle = new Style(typeof(ComboBox));
        comboStyle.Setters.Add(new Setter(Control.BackgroundProperty, Surface));
        comboStyle.Setters.Add(new Setter(Control.ForegroundProperty, Text));
        comboStyle.Setters.Add(new Setter(Control.BorderBrushProperty, Line));
        comboStyle.Setters.Add(new Setter(Control.BorderThicknessProperty, new Thickness(1)));
        comboStyle.Setters.Add(new Setter(Control.PaddingProperty, new Thickness(8, 5, 8, 5)));
        comboStyle.Setters.Add(new Setter(FrameworkElement.MinHeightProperty, 32d));
        comboStyle.Setters.Add(new Setter(Control.VerticalContentAlignmentProperty, VerticalAlignment.Center));
        window.Resources[typeof(ComboBox)] = comboStyle;
    }

    /// <summary>
    /// primary takes precedence over subtle when both are true. Borderless variants get thickness 0
    /// so their size matches the 1 px bordered default only through padding.
    /// </summary>
    public static Button Button(string text, System.Windows.RoutedEventHandler handler, bool primary = false, bool subtle = false)
    {
        var button = new Button
        {
            Content = text,
            Background = primary ? Accent : subtle ? AccentSoft : Surface,
            Foreground = primary ? OnAccent : subtle ? Accent : Text,
            BorderBrush = primary ? Accent : subtle ? AccentSoft : Line,
            BorderThickness = new Thickness(primary || subtle ? 0 : 1),
            FontWeight = primary ? FontWeights.SemiBold : FontWeights.Normal
        };
        // Gives screen readers the button text as its accessible name, because Content is a plain
        // string.
        AutomationProperties.SetName(button, text);
        // handler may be null; the button is then returned without a Click subscription.
        if (handler != null)
            button.Click += handler;
        return button;
    }

    /// <summary>
    /// Null foreground and weight fall back to the theme Text brush and Normal weight.
    /// </summary>
    public static TextBlock Label(string text, double size = 13, Brush foreground = null, FontWeight? weight = null)
    {
        var label = new TextBlock { Text = text, FontSize = size };
        label.Foreground = foreground ?? Text;
        label.FontWeight = weight ?? FontWeights.Normal;
        label.TextWrapping = TextWrapping.Wrap;
        label.VerticalAlignment = VerticalAlignment.Center;
        return label;
    }

    public static Border Card(UIElement child, double padding = 16, double radius = 12)
    {
        return new Border
        {
            Child = child,
            Background = Surface,
            BorderBrush = Line,
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(radius),
            Padding = new Thickness(padding)
        };
    }

    /// <summary>
    /// Replaces the default button chrome so the theme colours and the 7 px radius are not
    /// overridden by the system button template.
    /// </summary>
    private static Style CreateButtonStyle()
    {
        // The name ButtonChrome is the target that the opacity triggers look up.
        var chrome = new FrameworkElementFactory(typeof(Border), "ButtonChrome");
        chrome.SetValue(Border.CornerRadiusProperty, new CornerRadius(7));
        chrome.SetValue(Border.BackgroundProperty, new TemplateBindingExtension(Control.BackgroundProperty));
        chrome.SetValue(Border.BorderBrushProperty, new TemplateBindingExtension(Control.BorderBrushProperty));
        chrome.SetValue(Border.BorderThicknessProperty, new TemplateBindingExtension(Control.BorderThicknessProperty));
        chrome.SetValue(Border.PaddingProperty, new TemplateBindingExtension(Control.PaddingProperty));
        chrome.SetValue(UIElement.SnapsToDevicePixelsProperty, true);

        var content = new FrameworkElementFactory(typeof(ContentPresenter));
        content.SetValue(ContentPresenter.ContentProperty, new TemplateBindingExtension(ContentControl.ContentProperty));
        content.SetValue(ContentPresenter.ContentTemplateProperty, new TemplateBindingExtension(ContentControl.ContentTemplateProperty));
        content.SetValue(ContentPresenter.ContentTemplateSelectorProperty, new TemplateBindingExtension(ContentControl.ContentTemplateSelectorProperty));
        content.SetValue(ContentPresenter.ContentStringFormatProperty, new TemplateBindingExtension(ContentControl.ContentStringFormatProperty));
        // Content alignment is bound to the control's content-alignment properties, so the style
        // setters further down centre the content.
        content.SetValue(ContentPresenter.HorizontalAlignmentProperty, new TemplateBindingExtension(Control.HorizontalContentAlignmentProperty));
        content.SetValue(ContentPresenter.VerticalAlignmentProperty, new TemplateBindingExtension(Control.VerticalContentAlignmentProperty));
        // Lets an underscore in the text act as an access key.
        content.SetValue(ContentPresenter.RecognizesAccessKeyProperty, true);
        chrome.AppendChild(content);

        var template = new ControlTemplate(typeof(Button)) { VisualTree = chrome };
        // All three triggers set the same Opacity. When a disabled button is hovered, the 0.88
        // trigger is added earlier and the later disabled trigger wins, so 0.45 holds.
        AddOpacityTrigger(template, UIElement.IsMouseOverProperty, true, 0.88);
        AddOpacityTrigger(template, System.Windows.Controls.Primitives.ButtonBase.IsPressedProperty, true, 0.72);
        AddOpacityTrigger(template, UIElement.IsEnabledProperty, false, 0.45);

        return new Style(typeof(Button))
        {
            Setters =
            {
                new Setter(Control.TemplateProperty, template),
                new Setter(Control.BackgroundProperty, Surface),
                new Setter(Control.ForegroundProperty, Text),
                new Setter(Control.BorderBrushProperty, Line),
                new Setter(Control.BorderThicknessProperty, new Thickness(1)),
                new Setter(Control.PaddingProperty, new Thickness(12, 7, 12, 7)),
                new Setter(FrameworkElement.MinHeightProperty, 34d),
                new Setter(Control.HorizontalContentAlignmentProperty, HorizontalAlignment.Center),
                new Setter(Control.VerticalContentAlignmentProperty, VerticalAlignment.Center),
                new Setter(FrameworkElement.FocusVisualStyleProperty, CreateFocusStyle())
            }
        };
    }

    private static Style CreateFocusStyle()
    {
        var focus = new FrameworkElementFactory(typeof(Border));
        // Margin -3 pushes the ring 3 px outside the button, so its radius is 9 to follow the
        // button's 7 px corners plus that offset.
        focus.SetValue(Border.CornerRadiusProperty, new CornerRadius(9));
        focus.SetValue(Border.BorderBrushProperty, Accent);
        focus.SetValue(Border.BorderThicknessProperty, new Thickness(2));
        focus.SetValue(FrameworkElement.MarginProperty, new Thickness(-3));
        // The ring draws over the button and must not take mouse clicks.
        focus.SetValue(UIElement.IsHitTestVisibleProperty, false);

        return new Style(typeof(Control))
        {
            Setters =
            {
                new Setter(Control.TemplateProperty, new ControlTemplate(typeof(Control)) { VisualTree = focus })
            }
        };
    }

    private static void AddOpacityTrigger(ControlTemplate template, DependencyProperty property, object value, double opacity)
    {
        var trigger = new Trigger { Property = property, Value = value };
        // Fades only the named chrome element, which also carries the content presenter, so text
        // and background fade together.
        trigger.Setters.Add(new Setter(UIElement.OpacityProperty, opacity, "ButtonChrome"));
        template.Triggers.Add(trigger);
    }

    private static Brush ColorBrush(string hex)
    {
        // The cast unboxes the converted value. A malformed hex string throws during static
        // initialisation.
        var brush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));
        brush.Freeze();
        return brush;
    }

    private static Brush CreateHeroGradient()
    {
        // The gradient runs from the top left to the right edge at half height in relative units,
        // so it slants down slightly as it goes right.
        var brush = new LinearGradientBrush(
            (Color)ColorConverter.ConvertFromString("#4936D1"),
            (Color)ColorConverter.ConvertFromString("#8150E8"),
            new Point(0, 0),
            new Point(1, 0.5));
        brush.Freeze();
        return brush;
    }
}
