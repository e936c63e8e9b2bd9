using System;
using FenleNo.Core.Models;
using FenleNo.Core.Services;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;

namespace FenleNo.Components;

/// <summary>
/// One enrolled cloud as a card. Every field is read from <see cref="CloudApi"/>.
/// </summary>
public sealed partial class CloudStorageCard : UserControl
{
	/// <summary>
	/// A change to either property reruns Apply in full, so Apply must rebuild everything it
	/// touches.
	/// </summary>
	public static readonly DependencyProperty CloudProperty =
		DependencyProperty.Register(nameof(Cloud), typeof(CloudApi), typeof(CloudStorageCard),
			new PropertyMetadata(null, (d, _) => ((CloudStorageCard)d).Apply()));

	public static readonly DependencyProperty MembershipProperty =
		DependencyProperty.Register(nameof(Membership), typeof(CloudMembership), typeof(CloudStorageCard),
			new PropertyMetadata(null, (d, _) => ((CloudStorageCard)d).Apply()));

	public CloudStorageCard()
	{
		InitializeComponent();
	}

	public CloudApi? Cloud
	{
		get => (CloudApi?)GetValue(CloudProperty);
		set => SetValue(CloudProperty, value);
	}

	public CloudMembership? Membership
	{
		get => (CloudMembership?)GetValue(MembershipProperty);
		set => SetValue(MembershipProperty, value);
	}

	/// <summary>
	/// The header (logo + title) was clicked.
	/// </summary>
	public event EventHandler<CloudApi>? DetailRequested;

	public event EventHandler<CloudApi>? OpenRequested;

	public event EventHandler<CloudApi>? ConfigureRequested;

	public event EventHandler<CloudApi>? RemoveRequested;

	private void Apply()
	{
		CloudApi? cloud = Cloud;
		// A null Cloud leaves the previous content on screen.
		if (cloud is null)
		{
			return;
		}

		Logo.Provider = cloud.ProviderKey;
		TitleText.Text = cloud.DisplayTitle;
		UserText.Text = cloud.UserName;

		BuildBadges(cloud);

		// Particularity: membership renders as its own badge in the blue accent —
		// deliberately NOT the warning palette, so a plan never reads as an alert.
		if (Membership is { } membership)
		{
			MembershipRow.Visibility = Visibility.Visible;
			MembershipBadge.Text = membership.Label;
			MembershipBadge.BackgroundColor = Wash("CDAccentBlueBrush", 0.15);
			MembershipBadge.ForegroundColor = (Brush)Application.Current.Resources["CDAccentBlueBrush"];
		}
		else
		{
			MembershipRow.Visibility = Visibility.Collapsed;
		}

		QuotaSection.Visibility = cloud.HasSpaceInfo ? Visibility.Visible : Visibility.Collapsed;
		// Quota values are only written when space info exists, so a hidden section may keep old
		// values.
		if (cloud.HasSpaceInfo)
		{
			QuotaBar.Fraction = cloud.UsagePercentage;
			QuotaText.Text = cloud.QuotaText;
		}

		// Particularity: the separator only gets its own top spacing when neither
		// membership nor quota headed the card.
		bool headed = Membership is not null || cloud.HasSpaceInfo;
		Separator.Margin = new Thickness(0, headed ? 0 : 12, 0, 0);

		CardRoot.BorderBrush = (Brush)Application.Current.Resources[
			cloud.IsLocked ? "CDAccentAmberBrush" : "CDOutlineVariantBrush"];
		CardRoot.Opacity = cloud.IsLocked ? 0.85 : 1;

		// With no local path there is nothing to open.
		OpenButton.IsEnabled = !string.IsNullOrEmpty(cloud.Path);

		// Particularity: the card is several controls sharing one slot, so name the
		// whole.
		string who = string.IsNullOrEmpty(cloud.ShortName) ? cloud.CloudName : cloud.ShortName;
		// ShortName is used, or CloudName when ShortName is null or empty. The spoken state
		// follows IsConnected only, so an over-quota cloud is still announced as online or
		// offline.
		Microsoft.UI.Xaml.Automation.AutomationProperties.SetName(HeaderButton, string.Format(
			Loc.T("Cloud_CardAutomationName"), who, cloud.UserName,
			Loc.T(cloud.IsConnected ? "Cloud_Online" : "Cloud_Offline")));
		Microsoft.UI.Xaml.Automation.AutomationProperties.SetName(
			OpenButton, string.Format(Loc.T("Cloud_OpenNamed"), who));
	}

	/// <summary>
	/// Particularity: the same badge component with different semantic colours, not new
	/// types — the semantics ride in the resource key, not the control.
	/// </summary>
	private void BuildBadges(CloudApi cloud)
	{
		// Apply can run repeatedly, so clearing first stops badges from piling up.
		Badges.Children.Clear();

		// Exactly one connectivity statement.
		if (cloud.IsOverQuota)
		{
			// Over-quota takes precedence, so the card never shows it together with online or
			// offline.
			AddBadge("Cloud_OverQuota", "CDAccentRedBrush");
		}
		else if (cloud.IsConnected)
		{
			AddBadge("Cloud_Online", "CDAccentGreenBrush");
		}
		else
		{
			AddBadge("Cloud_Offline", "CDAccentAmberBrush");
		}

		// Read-only and locked are two different ideas, not two spellings of one.
		if (cloud.IsReadOnly)
		{
			AddBadge("Cloud_ReadOnly", "CDAccentAmberBrush");
		}
		// This is not an else branch, so a cloud can show both read-only and locked.
		if (cloud.IsLocked)
		{
			AddBadge("Cloud_Locked", "CDAccentAmberBrush");
		}
	}

	private void AddBadge(string key, string brushKey)
	{
		// Status badges use the full accent with white text, unlike the membership wash.
		Badges.Children.Add(new CDBadge
		{
			Text = Loc.T(key),
			BackgroundColor = (Brush)Application.Current.Resources[brushKey],
			ForegroundColor = new SolidColorBrush(Colors.White)
		});
	}

	/// <summary>
	/// Particularity: badge washes are the accent at low opacity — the shared resource
	/// brush is left untouched, hence the explicit copy.
	/// </summary>
	private static Brush Wash(string brushKey, double opacity)
	{
		Brush source = (Brush)Application.Current.Resources[brushKey];
		// A non-solid brush is returned as the shared resource at full opacity, with no wash.
		if (source is not SolidColorBrush solid)
		{
			return source;
		}
		return new SolidColorBrush(solid.Color) { Opacity = opacity };
	}

	private void Header_Click(object sender, RoutedEventArgs e) => RaiseIfCloud(DetailRequested);
	private void Open_Click(object sender, RoutedEventArgs e) => RaiseIfCloud(OpenRequested);
	private void Configure_Click(object sender, RoutedEventArgs e) => RaiseIfCloud(ConfigureRequested);
	private void Remove_Click(object sender, RoutedEventArgs e) => RaiseIfCloud(RemoveRequested);

	private void RaiseIfCloud(EventHandler<CloudApi>? handler)
	{
		if (Cloud is { } cloud)
		{
			// Clicks with no Cloud set raise nothing. Handlers receive the Cloud current at click
			// time.
			handler?.Invoke(this, cloud);
		}
	}
}
