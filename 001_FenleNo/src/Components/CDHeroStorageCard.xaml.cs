/*
 * Displays a storage-usage card with a title, used and quota labels, an optional subtitle, a
 * membership badge, a proportional usage bar, a busy indicator and a strip of provider logos. Each
 * dependency property callback pushes its new value straight into a named XAML part. Label and
 * subtitle changes also rebuild the root button's automation name from four of the properties.
 * Slices arrive through SetSlices, which stores them and redraws the logo strip. Clicks on the
 * root and membership buttons are re-raised as Tapped and MembershipTapped, with the card as
 * sender.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using System.Collections.Generic;
using System.Linq;

namespace FenleNo.Components;

public sealed partial class CDHeroStorageCard : Microsoft.UI.Xaml.Controls.UserControl
{
	/// <summary>
	/// Starts as an empty list so the strip can be drawn before SetSlices is ever called; SetSlices
	/// stores the caller's list reference.
	/// </summary>
	private IReadOnlyList<CDStorageSlice> _slices = [];

	public CDHeroStorageCard()
	{
		// Creates the named parts (TitlePart, UsedPart, MembershipBadge and the rest) that every
		// property callback writes to.
		InitializeComponent();
	}

	public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(
		nameof(Title), typeof(string), typeof(CDHeroStorageCard),
		new PropertyMetadata(string.Empty, (d, e) => ((CDHeroStorageCard)d).TitlePart.Text = (string)e.NewValue));

	public static readonly DependencyProperty UsedLabelProperty = DependencyProperty.Register(
		nameof(UsedLabel), typeof(string), typeof(CDHeroStorageCard),
		new PropertyMetadata(string.Empty, OnLabelsChanged));

	public static readonly DependencyProperty QuotaLabelProperty = DependencyProperty.Register(
		nameof(QuotaLabel), typeof(string), typeof(CDHeroStorageCard),
		new PropertyMetadata(string.Empty, OnLabelsChanged));

	public static readonly DependencyProperty ExtraSubtitleProperty = DependencyProperty.Register(
		nameof(ExtraSubtitle), typeof(string), typeof(CDHeroStorageCard),
		new PropertyMetadata(string.Empty, OnSubtitleChanged));

	public static readonly DependencyProperty BadgeTextProperty = DependencyProperty.Register(
		nameof(BadgeText), typeof(string), typeof(CDHeroStorageCard),
		new PropertyMetadata(string.Empty, OnBadgeChanged));

	public static readonly DependencyProperty BadgeIsLifetimeProperty = DependencyProperty.Register(
		nameof(BadgeIsLifetime), typeof(bool), typeof(CDHeroStorageCard),
		new PropertyMetadata(false, OnBadgeGlyphChanged));

	public static readonly DependencyProperty FractionProperty = DependencyProperty.Register(
		nameof(Fraction), typeof(double), typeof(CDHeroStorageCard),
		new PropertyMetadata(0.0, (d, e) => ((CDHeroStorageCard)d).RebuildBar()));

	public static readonly DependencyProperty IsLoadingProperty = DependencyProperty.Register(
		nameof(IsLoading), typeof(bool), typeof(CDHeroStorageCard),
		new PropertyMetadata(false, OnLoadingChanged));

	public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
	public string UsedLabel { get => (string)GetValue(UsedLabelProperty); set => SetValue(UsedLabelProperty, value); }
	public string QuotaLabel { get => (string)GetValue(QuotaLabelProperty); set => SetValue(QuotaLabelProperty, value); }
	public string ExtraSubtitle { get => (string)GetValue(ExtraSubtitleProperty); set => SetValue(ExtraSubtitleProperty, value); }
	public string BadgeText { get => (string)GetValue(BadgeTextProperty); set => SetValue(BadgeTextProperty, value); }
	public bool BadgeIsLifetime { get => (bool)GetValue(BadgeIsLifetimeProperty); set => SetValue(BadgeIsLifetimeProperty, value); }
	public double Fraction { get => (double)GetValue(FractionProperty); set => SetValue(FractionProperty, value); }
	public bool IsLoading { get => (bool)GetValue(IsLoadingProperty); set => SetValue(IsLoadingProperty, value); }

	public event System.EventHandler<RoutedEventArgs>? Tapped;
	public event System.EventHandler<RoutedEventArgs>? MembershipTapped;

	private void Membership_Click(object sender, RoutedEventArgs e) => MembershipTapped?.Invoke(this, e);

	/// <summary>
	/// Nothing watches the list after this call, so later changes to it only appear once SetSlices
	/// is called again.
	/// </summary>
	public void SetSlices(IReadOnlyList<CDStorageSlice> slices)
	{
		_slices = slices;
		RebuildLogoStrip();
	}

	private static void OnLabelsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
	{
		var c = (CDHeroStorageCard)d;
		c.UsedPart.Text = c.UsedLabel;
		c.QuotaPart.Text = c.QuotaLabel;
		c.UpdateAutomationName();
	}

	private static void OnSubtitleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
	{
		var c = (CDHeroStorageCard)d;
		var text = (string)e.NewValue;
		c.SubtitlePart.Text = text;
		// A null or empty subtitle collapses the part so it takes no layout space.
		c.SubtitlePart.Visibility = string.IsNullOrEmpty(text) ? Visibility.Collapsed : Visibility.Visible;
		c.UpdateAutomationName();
	}

	private static void OnBadgeGlyphChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
	{
		((CDHeroStorageCard)d).MembershipBadge.Glyph = (bool)e.NewValue ? "\uE7EF" : "\uE735";
	}

	private static void OnBadgeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
	{
		var c = (CDHeroStorageCard)d;
		var text = (string)e.NewValue;
		c.MembershipBadge.Text = text;
		c.MembershipBadge.BackgroundColor = (Microsoft.UI.Xaml.Media.Brush)Application.Current.Resources["CDOnHeroBadgeBrush"];
		c.MembershipBadge.ForegroundColor = new SolidColorBrush(Microsoft.UI.Colors.White);
		// Empty text hides the whole button, and the name and tooltip below are only written for
		// non-empty text, so clearing the text leaves the previous tooltip on the hidden button.
		c.MembershipButton.Visibility = string.IsNullOrEmpty(text) ? Visibility.Collapsed : Visibility.Visible;
		if (!string.IsNullOrEmpty(text))
		{
			// The localized string is used as a format pattern, with the badge text filling
			// placeholder {0}.
			var tip = string.Format(Core.Services.Loc.T("Dashboard_MembershipBadgeAutomationName"), text);
			Microsoft.UI.Xaml.Automation.AutomationProperties.SetName(c.MembershipButton, tip);
			ToolTipService.SetToolTip(c.MembershipButton, tip);
		}
	}

	private static void OnLoadingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
	{
		var c = (CDHeroStorageCard)d;
		var loading = (bool)e.NewValue;
		c.BusyPart.IsActive = loading;
		c.BusyPart.Visibility = loading ? Visibility.Visible : Visibility.Collapsed;
		// The busy indicator's automation name is set on every change, whether loading turns on or
		// off.
		Microsoft.UI.Xaml.Automation.AutomationProperties.SetName(c.BusyPart, Core.Services.Loc.T("Dashboard_StorageLoading"));
	}

	private void UpdateAutomationName()
	{
		// For example, Title "Storage", UsedLabel "12 GB", QuotaLabel "of 100 GB" and
		// ExtraSubtitle "3 accounts" produce "Storage: 12 GB of 100 GB. 3 accounts".
		var automation = $"{Title}: {UsedLabel} {QuotaLabel}";
		if (!string.IsNullOrEmpty(ExtraSubtitle))
			automation += ". " + ExtraSubtitle;
		Microsoft.UI.Xaml.Automation.AutomationProperties.SetName(RootButton, automation);
	}

	private void OnClick(object sender, RoutedEventArgs e) => Tapped?.Invoke(this, e);

	private void RebuildBar()
	{
		// Clamping keeps both star widths non-negative: Fraction 0.3 gives columns of 0.3* and
		// 0.7*, so the fill takes 30% of the width, while 1.4 becomes 1* and 0*, a full bar.
		var v = System.Math.Clamp(Fraction, 0.0, 1.0);
		FillColumn.Width = new GridLength(v, GridUnitType.Star);
		RestColumn.Width = new GridLength(1.0 - v, GridUnitType.Star);
	}

	private void RebuildLogoStrip()
	{
		// Clearing first keeps repeated SetSlices calls from stacking logos.
		LogoStrip.Children.Clear();
		// At most five logos are drawn, each 28 pixels in size.
		foreach (var slice in _slices.Take(5))
		{
			LogoStrip.Children.Add(new CDProviderLogo
			{
				Provider = slice.ProviderKey,
				LogoSize = 28
			});
		}
		// Extra slices are summarized in one tile of the same size; with 8 slices, five logos are
		// followed by a "+3" tile.
		if (_slices.Count > 5)
		{
			var plus = new TextBlock
			{
				Text = $"+{_slices.Count - 5}",
				FontSize = 11,
				FontWeight = Microsoft.UI.Text.FontWeights.Bold,
				Foreground = new SolidColorBrush(Microsoft.UI.Colors.White),
				HorizontalAlignment = HorizontalAlignment.Center,
				VerticalAlignment = VerticalAlignment.Center
			};
			LogoStrip.Children.Add(new Border
			{
				Width = 28,
				Height = 28,
				CornerRadius = new CornerRadius(7),
				Background = (Microsoft.UI.Xaml.Media.Brush)Application.Current.Resources["CDOnHeroBadgeBrush"],
				Child = plus
			});
		}
	}
}
