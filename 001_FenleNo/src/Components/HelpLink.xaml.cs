/*
 * Builds a link button showing an external-link icon beside a wrapping, localized title; clicking
 * it opens the help topic's documentation address in the default browser. Changes to TitleKey or
 * Topic, each Loaded, and each language change all go through Refresh, which rewrites the title,
 * accessible name, help text and tooltip. The language subscription lasts only from Loaded to
 * Unloaded.
 */
using System;
using FenleNo.Core.Services;
using FenleNo.Core.Utilities;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Windows.System;

namespace FenleNo.Components;

/// <summary>多行的链接按钮：标题带一个“外部”图标，点击后用默认浏览器打开对应主题的文档。</summary>
public sealed class HelpLink : HyperlinkButton {
    public static readonly DependencyProperty TitleKeyProperty =
        DependencyProperty.Register(nameof(TitleKey), typeof(string), typeof(HelpLink),
            new PropertyMetadata(string.Empty, (d, _) => ((HelpLink)d).Refresh()));

    public static readonly DependencyProperty TopicProperty =
        DependencyProperty.Register(nameof(Topic), typeof(HelpTopic), typeof(HelpLink),
            new PropertyMetadata(HelpTopic.UserGuide, (d, _) => ((HelpLink)d).Refresh()));

    private readonly TextBlock _title = new() { TextWrapping = TextWrapping.Wrap };

    public HelpLink() {
        var icon = new FontIcon {
            Glyph = "\uE897", // Open externally
            FontSize = 14,
        };
        // Keeps the decorative icon out of the accessibility tree; Refresh sets the control's
        // accessible name from the title.
        AutomationProperties.SetAccessibilityView(icon, AccessibilityView.Raw);
        Content = new StackPanel {
            Orientation = Orientation.Horizontal, Spacing = 8,
            Children = {
                icon,
                _title,
            },
        };
        HorizontalContentAlignment = HorizontalAlignment.Left;
        // The address is resolved at click time, so it always follows the current Topic.
        Click += async (_, _) => await Launcher.LaunchUriAsync(HelpLinks.UriFor(Topic));
        Loaded += (_, _) => {
            Loc.I.LanguageChanged += OnLanguageChanged;
            Refresh();
        };
        Unloaded += (_, _) => Loc.I.LanguageChanged -= OnLanguageChanged;
    }

    public string TitleKey {
        get => (string)GetValue(TitleKeyProperty);
        set => SetValue(TitleKeyProperty, value);
    }

    public HelpTopic Topic {
        get => (HelpTopic)GetValue(TopicProperty);
        set => SetValue(TopicProperty, value);
    }

    /// <summary>
    /// Refresh is queued on the control's own dispatcher rather than run inside the event handler.
    /// </summary>
    private void OnLanguageChanged(object? sender, EventArgs e) =>
        DispatcherQueue.TryEnqueue(Refresh);

    private void Refresh() {
        // Without a key, the title, tooltip and accessibility text keep their previous values.
        if (string.IsNullOrEmpty(TitleKey)) return;
        var text = Loc.T(TitleKey);
        _title.Text = text;
        AutomationProperties.SetName(this, text);
        AutomationProperties.SetHelpText(this, Loc.T("Help_OpensInBrowser"));
        ToolTipService.SetToolTip(this, HelpLinks.UriFor(Topic).ToString());
    }
}
