/*
 * Builds the WinUI ContentDialogs for archive folders and sends the user's choices to a daemon
 * over gRPC, using the GrpcClientService resolved from App.Services. OpenAsFolderAsync probes the
 * file first and stops on a refusal. Otherwise it adds controls only for what the probe reports,
 * and turns the feature on just before the open request if settings showed it off. ManageAsync
 * loops: a folder button hides the list, runs FolderSettingsAsync, then rebuilds the list from
 * fresh daemon data. The button closures capture a dialog variable that is assigned later and set
 * flags that are read only after ShowAsync returns. Failed RPCs are mostly shown through
 * MessageAsync with ErrorText.
 */
using FenleNo.Components;
using FenleNo.Core.Media;
using FenleNo.Core.Models;
using FenleNo.Core.Services;
using FenleNoSrv.Protos;
using Grpc.Core;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace FenleNo.Dialogs;

/// <summary>The archive-folder dialogs: enabling the feature and cache cap, per-folder
/// settings (auto-load, state, remove, cover), opening/probing an archive.</summary>
public static class ArchiveFolderDialogs
{
    // The daemon's default cap. The proto leaves the field unset until the user sets a cap,
    // meaning the daemon's default; this feeds the note text.
    private const ulong DefaultCacheLimit = 2UL * 1024 * 1024 * 1024;

    /// <summary>
    /// Resolved from the service provider on each access rather than stored, and every daemon call
    /// in this class goes through it.
    /// </summary>
    private static GrpcClientService Grpc => App.Services.GetRequiredService<GrpcClientService>();

    /// <summary>
    /// Only a PermissionDenied status whose detail is exactly "invalid user plan" gets the
    /// localized plan text. Any other status shows the daemon's own detail string unchanged.
    /// </summary>
    private static string ErrorText(RpcException ex) =>
        ex.StatusCode == StatusCode.PermissionDenied && ex.Status.Detail == "invalid user plan"
            ? Loc.T("Archive_State_NoPlan")
            : ex.Status.Detail;

    /// <summary>
    /// A single-button dialog used after a failed call or a refused probe. Awaiting ShowAsync holds
    /// the caller until it closes, so no second ContentDialog is opened while this one is up.
    /// </summary>
    private static async Task MessageAsync(XamlRoot root, string title, string text)
    {
        var dialog = new ContentDialog
        {
            XamlRoot = root,
            RequestedTheme = ThemeService.Effective,
            Title = title,
            Content = new TextBlock { Text = text, TextWrapping = TextWrapping.Wrap },
            CloseButtonText = Loc.T("Common_Close"),
        };
        await dialog.ShowAsync();
    }

    /// <summary>
    /// Secondary text for hints under controls. The brush is looked up by resource key each time a
    /// note is built.
    /// </summary>
    private static TextBlock Note(string text) => new()
    {
        Text = text,
        TextWrapping = TextWrapping.Wrap,
        FontSize = 12,
        Foreground = (Brush)Application.Current.Resources["CDOnSurfaceVariantBrush"]
    };

    /// <summary>
    /// A help link that shows the localized title key and opens the given help topic.
    /// </summary>
    private static HelpLink Guide(string titleKey, HelpTopic topic) =>
        new() { TitleKey = titleKey, Topic = topic };

    /// <summary>
    /// Item order is a contract: indexes 0, 1 and 2 are cast straight to SolidArchiveMode by the
    /// callers and read by SolidNote's switch. Reordering the items changes what gets sent.
    /// </summary>
    private static RadioButtons SolidModeChoices(int selected)
    {
        var choices = new RadioButtons
        {
            Header = Loc.T("Archive_SolidTitle"),
            SelectedIndex = selected,
            Items = { Loc.T("Archive_SolidNever"), Loc.T("Archive_SolidMemory"),
                      Loc.T("Archive_SolidCache") },
        };
        AutomationProperties.SetName(choices, Loc.T("Archive_SolidTitle"));
        return choices;
    }

    /// <summary>
    /// Used when settings could not be read (null) or the cap was never set. In both cases the note
    /// names DefaultCacheLimit instead.
    /// </summary>
    private static ulong CacheLimit(SystemSettings? s) =>
        s is { HasArchiveCacheMaxBytes: true } ? s.ArchiveCacheMaxBytes : DefaultCacheLimit;

    /// <summary>
    /// Joins a size sentence and an effect sentence. For example, bytes of 3 GiB with mode 2 gives
    /// the formatted size sentence, then the cache sentence naming the cap. Any mode other than 1
    /// or 2 gets the "never" text.
    /// </summary>
    private static string SolidNote(ulong? bytes, int mode, ulong cacheLimit)
    {
        // `bytes is > 0` is false for null, so the generic description is used when there is no
        // size. FolderSettingsAsync always passes null, so it always gets the generic description.
        string size = bytes is > 0 ? string.Format(Loc.T("Archive_SolidSize"),
            ByteFormatter.Format((long)bytes.Value)) : Loc.T("Archive_SolidDesc");
        string effect = mode switch
        {
            1 => Loc.T("Archive_SolidEffectMemory"),
            2 => string.Format(Loc.T("Archive_SolidEffectCache"), ByteFormatter.Format((long)cacheLimit)),
            _ => Loc.T("Archive_SolidEffectNever"),
        };
        return size + " " + effect;
    }

    /// <summary>
    /// Returns the radio group and its note already wired together, so the callers only place them
    /// in the panel.
    /// </summary>
    private static (RadioButtons Choices, TextBlock Note) SolidModeWithNote(
        int selected, ulong? bytes, ulong cacheLimit)
    {
        var choices = SolidModeChoices(selected);
        // The note starts from the initially selected mode, so it matches the preselected choice
        // before any change.
        var note = Note(SolidNote(bytes, selected, cacheLimit));
        // The choices change what the note says, but silently — and this note is the
        // one place a choice's cost is spelled out. A polite announcement costs nothing to make.
        AutomationProperties.SetLiveSetting(note, AutomationLiveSetting.Polite);
        // SelectedIndex is -1 when nothing is selected. Clamping it to 0 makes the note show the
        // "never" text in that case.
        choices.SelectionChanged += (_, _) =>
            note.Text = SolidNote(bytes, Math.Max(0, choices.SelectedIndex), cacheLimit);
        return (choices, note);
    }

    // An unknown `problem` value falls back to Message.
    private static string NotSupportedText(ArchiveProbe p) => p.Problem switch
    {
        ArchiveProbe.Types.Problem.NotArchive =>
            Loc.T("Archive_ProblemNotArchive"),
        ArchiveProbe.Types.Problem.NotFirstVolume =>
            Loc.T("Archive_ProblemNotFirstVolume"),
        ArchiveProbe.Types.Problem.InsideArchiveFolder =>
            Loc.T("Archive_ProblemInsideArchiveFolder"),
        ArchiveProbe.Types.Problem.Encrypted =>
            Loc.T("Archive_ProblemEncrypted"),
        ArchiveProbe.Types.Problem.Damaged =>
            Loc.T("Archive_ProblemDamaged"),
        _ => string.Format(Loc.T("Archive_NotSupported"), p.Message)
    };

    // What the archive holds that can't be read, by reason, shown before it is opened.
    private static StackPanel? UnreadableNotice(ArchiveProbe p)
    {
        // Sums the group counts as ulong. For example, 3 encrypted plus 2 damaged gives a title
        // with 5 and two bullets. An empty list or all-zero counts gives 0, and then no notice at
        // all.
        ulong skipped = p.Unreadable.Aggregate(0UL, (sum, g) => sum + g.Count);
        if (skipped == 0) return null;
        var stack = new StackPanel { Spacing = 4 };
        stack.Children.Add(new TextBlock
        {
            Text = string.Format(Loc.T("Archive_UnreadableTitle"), skipped),
            TextWrapping = TextWrapping.Wrap,
            FontWeight = FontWeights.SemiBold,
            Foreground = (Brush)Application.Current.Resources["SystemFillColorCautionBrush"],
        });
        foreach (var g in p.Unreadable)
        {
            // Maps each reason to its text key; any reason value not listed is shown with the
            // damaged text.
            string key = g.Reason switch
            {
                ArchiveUnreadable.Types.Reason.Encrypted => "Archive_UnreadableEncrypted",
                ArchiveUnreadable.Types.Reason.NeedsPassword => "Archive_UnreadableNeedsPassword",
                ArchiveUnreadable.Types.Reason.Method => "Archive_UnreadableMethod",
                ArchiveUnreadable.Types.Reason.MissingVolume => "Archive_UnreadableMissingVolume",
                _ => "Archive_UnreadableDamaged",
            };
            // Each bullet's format string gets the group's count and one example entry as its
            // arguments.
            stack.Children.Add(Note("• " + string.Format(Loc.T(key), g.Count, g.Example)));
        }
        return stack;
    }

    /// <summary>
    /// The accessible name is set to the same text as the visible label.
    /// </summary>
    private static CheckBox Check(string text, bool isChecked)
    {
        var box = new CheckBox
        {
            Content = text,
            IsChecked = isChecked,
        };
        AutomationProperties.SetName(box, text);
        return box;
    }

    /// <summary>Opens an archive as a folder. Returns the new archive folder's path if the
    /// user chose to go to it afterwards, null otherwise.</summary>
    public static async Task<string?> OpenAsFolderAsync(XamlRoot root, FileItem file,
        IEnumerable<FileItem> siblings)
    {
        // Ask the daemon first: one read of the file's header, so the dialog can say what the
        // click would run into instead of finding out after it.
        bool turnOn = true;
        // If the daemon can't be reached for settings, settings stays null, and the dialog carries
        // on without them.
        SystemSettings? settings = null;
        try { settings = await Grpc.GetSystemSettingsAsync(); } catch (RpcException) { }
        // With null settings, `?? true` makes turnOn false. The dialog then offers a plain Open
        // and never tries to enable the feature. Only an explicit false from the daemon leads to
        // turning it on.
        turnOn = !(settings?.ArchiveFoldersEnabled ?? true);

        ArchiveProbe probe;
        // A failed probe ends the flow with a message, before any dialog is built.
        try { probe = await Grpc.ProbeArchiveAsync(file.Path); }
        catch (RpcException ex)
        {
            await MessageAsync(root, Loc.T("Archive_OpenAsFolder"), ErrorText(ex));
            return null;
        }
        // Refused: says why and does nothing.
        if (!probe.Supported)
        {
            await MessageAsync(root, Loc.T("Archive_OpenAsFolder"), NotSupportedText(probe));
            return null;
        }

        var panel = new StackPanel { Spacing = 12, Width = 420 };
        panel.Children.Add(new TextBlock { Text = file.Name, FontWeight = FontWeights.SemiBold, TextWrapping = TextWrapping.Wrap });
        // The probe's format string is upper-cased for display only.
        panel.Children.Add(new TextBlock { Text = string.Format(Loc.T("Archive_Format"), probe.Format.ToUpperInvariant()) });
        if (probe.IsSacd)
        {
            // Both areas give the "both" text, and multichannel alone gives the multichannel text.
            // Anything else, stereo only or neither, falls to the stereo text.
            string areas = probe.HasStereo && probe.HasMultichannel ? Loc.T("Archive_SacdBoth")
                : probe.HasMultichannel ? Loc.T("Archive_SacdMultichannel")
                : Loc.T("Archive_SacdStereo");
            panel.Children.Add(new TextBlock { Text = string.Format(Loc.T("Archive_SacdAreas"), areas) });
        }
        // Builds the notice once and adds it only when it isn't null, which is only when some
        // entries are unreadable.
        if (UnreadableNotice(probe) is { } unreadable) panel.Children.Add(unreadable);
        // Auto-load starts unticked for a folder that doesn't exist yet.
        var autoLoad = Check(Loc.T("Archive_AutoLoad"), false);
        panel.Children.Add(autoLoad);
        RadioButtons? solidMode = null;
        if (probe.HasSolidMembers)
        {
            // A new folder starts at index 0 ("never"). It passes the probe's solid byte count so
            // the note can state the size.
            var (depth, comment) = SolidModeWithNote(0, probe.SolidBytes, CacheLimit(settings));
            solidMode = depth;
            panel.Children.Add(depth);
            panel.Children.Add(comment);
            panel.Children.Add(Guide("Help_ArchiveSolid", HelpTopic.ArchiveSolid));
        }
        PasswordBox? password = null;
        // The password box appears only when the probe asks for one. A blank entry is not sent.
        if (probe.NeedsPassword)
        {
            password = new PasswordBox { Header = Loc.T("Archive_Password") };
            AutomationProperties.SetName(password, Loc.T("Archive_Password"));
            panel.Children.Add(password);
        }
        // The folder's library artwork, from an image beside the archive; whether it gets
        // embedded is the user's choice.
        CheckBox? embedCover = null;
        string? coverPath = null;
        if (probe.IsSacd)
        {
            // Only non-directory siblings are candidates. SiblingArtwork.Best picks by name, given
            // the archive's name, or returns null.
            var images = siblings.Where(f => !f.IsDirectory).ToList();
            var best = SiblingArtwork.Best(images.Select(f => f.Name), file.Name);
            if (best is not null)
            {
                // The cover is shown, and can be unticked.
                coverPath = images.First(f => f.Name == best).Path;
                embedCover = Check(string.Format(Loc.T("Archive_EmbedCover"), best), true);
                panel.Children.Add(embedCover);
            }
        }
        // What opening doesn't do to the file: it stays unmodified.
        panel.Children.Add(Note(Loc.T("Archive_ReadOnlyNote")));
        // Warns that the feature is off. The primary button text also changes to turn it on and
        // open.
        if (turnOn)
            panel.Children.Add(Note(Loc.T("Archive_TurnedOffNote")));
        // At most one help link is shown: the solid-mode link, when present, replaces the general
        // one.
        if (solidMode is null)
            panel.Children.Add(Guide("Help_ArchiveFolders", HelpTopic.ArchiveFolders));

        var dialog = new ContentDialog
        {
            XamlRoot = root,
            RequestedTheme = ThemeService.Effective,
            Title = Loc.T("Archive_OpenAsFolder"), Content = new ScrollViewer { Content = panel, },
            PrimaryButtonText = Loc.T(turnOn ? "Archive_TurnOnAndOpen" : "Archive_Open"),
            CloseButtonText = Loc.T("Common_Cancel"), DefaultButton = ContentDialogButton.Primary,
        };
        // Any result other than the primary button, such as Cancel or Escape, returns null without
        // sending anything.
        if (await dialog.ShowAsync() != ContentDialogResult.Primary) return null;

        // IsChecked is a nullable bool, and `== true` turns null into false.
        var req = new OpenArchiveFolderRequest { ArchivePath = file.Path, AutoLoad = autoLoad.IsChecked == true };
        if (password is not null && password.Password.Length > 0) req.Password = password.Password;
        // The cover path is sent only if a cover was found and the box is still ticked. Unticking
        // it leaves the field unset.
        if (embedCover?.IsChecked == true && coverPath is not null) req.CoverImagePath = coverPath;
        // Set only on an archive that has solid members.
        if (solidMode is not null)
            req.SolidMode = (SolidArchiveMode)Math.Max(0, solidMode.SelectedIndex);

        string folderPath;
        // Enabling and opening share one catch. If enabling succeeds but opening fails, the
        // feature stays on, and the message shows the failing call's error.
        try
        {
            // Turning the feature on comes right before the open it was asked for.
            if (turnOn) _ = await Grpc.SetSystemSettingsAsync(
                new SystemSettings { ArchiveFoldersEnabled = true });
            var folder = await Grpc.OpenArchiveFolderAsync(req);
            folderPath = folder.FolderPath;
        }
        catch (RpcException ex)
        {
            await MessageAsync(root, Loc.T("Archive_OpenAsFolder"), ErrorText(ex));
            return null;
        }

        // A second dialog names the new folder and offers to go to it. Closing it still counts as
        // a successful open.
        var opened = new ContentDialog
        {
            XamlRoot = root,
            RequestedTheme = ThemeService.Effective,
            Title = Loc.T("Archive_OpenAsFolder"),
            Content = new TextBlock
            {
                Text = string.Format(Loc.T("Archive_OpenedIn"), ArchiveFolderHelper.FolderName(folderPath)),
                TextWrapping = TextWrapping.Wrap
            },
            PrimaryButtonText = Loc.T("Archive_GoToFolder"),
            CloseButtonText = Loc.T("Common_Close"),
            DefaultButton = ContentDialogButton.Primary
        };
        // The caller gets the folder path only when the user picks "go to folder".
        return await opened.ShowAsync() == ContentDialogResult.Primary ? folderPath : null;
    }

    /// <summary>Whether any archive folder is currently loaded; if the daemon can't be
    /// asked, one is assumed to be.</summary>
    public static async Task<bool> AnyShownAsync()
    {
        // Only loaded folders count, so an empty list or all-unloaded folders gives false.
        try { return (await Grpc.GetArchiveFoldersAsync()).Any(f => f.Loaded); }
        catch (RpcException) { return true; }   // unknown: treat it as shown
    }

    /// <summary>Asks (ContentDialog, like the neighbours) whether to remove an archive
    /// folder: what it does, and that the archive file itself is untouched. Returns true if
    /// it went.</summary>
    public static async Task<bool> RemoveAsync(XamlRoot root, string folderPath)
    {
        // The default button is Close, so pressing Enter cancels instead of removing.
        var dialog = new ContentDialog
        {
            XamlRoot = root,
            RequestedTheme = ThemeService.Effective,
            Title = Loc.T("Archive_RemoveFolder"),
            Content = new TextBlock
            {
                Text = ArchiveFolderHelper.FolderName(folderPath) + "\n\n"
                     + Loc.T("Archive_RemoveConfirm"),
                TextWrapping = TextWrapping.Wrap
            },
            PrimaryButtonText = Loc.T("Archive_Remove"),
            CloseButtonText = Loc.T("Common_Cancel"),
            DefaultButton = ContentDialogButton.Close
        };
        if (await dialog.ShowAsync() != ContentDialogResult.Primary) return false;
        // Returns true only when the remove call succeeds. A failure shows the error and falls
        // through to false.
        try { await Grpc.RemoveArchiveFolderAsync(folderPath); return true; }
        catch (RpcException ex) { await MessageAsync(root, Loc.T("Archive_RemoveFolder"), ErrorText(ex)); }
        return false;
    }

    /// <summary>Settings for one existing archive folder: auto-load, load/hide, remove, cover.
    /// Returns true if something changed.</summary>
    public static async Task<bool> FolderSettingsAsync(XamlRoot root, string folderPath)
    {
        List<ArchiveFolder> folders;
        // A failed listing shows the error and returns false, since there is nothing to edit.
        try { folders = await Grpc.GetArchiveFoldersAsync(); }
        catch (RpcException ex) { await MessageAsync(root, Loc.T("Archive_FolderSettings"), ErrorText(ex)); return false; }
        // Matches on the exact path string. If the folder is no longer listed, the method returns
        // false without a message.
        var folder = folders.FirstOrDefault(f => f.FolderPath == folderPath);
        if (folder is null) return false;
        // The cache cap is a global setting; it feeds the solid-mode note.
        SystemSettings? settings = null;
        // A failed settings read leaves settings null, so CacheLimit falls back to the default cap
        // in the note.
        try { settings = await Grpc.GetSystemSettingsAsync(); } catch (RpcException) { }

        var panel = new StackPanel { Spacing = 10, Width = 440 };
        panel.Children.Add(new TextBlock { Text = string.Format(Loc.T("Archive_File"), folder.ArchivePath), TextWrapping = TextWrapping.Wrap });
        // Progress is scaled and truncated by the int cast. For example, 0.427 becomes " 42%". The
        // daemon's message is appended in parentheses only when it is non-empty.
        string stateText = ArchiveFolderHelper.StateText((int)folder.State)
            + (folder.HasProgress ? $" {(int)(folder.Progress * 100)}%" : "")
            + (folder.Message.Length > 0 ? $" ({folder.Message})" : "");
        var state = new TextBlock { Text = string.Format(Loc.T("Archive_State"), stateText), TextWrapping = TextWrapping.Wrap };
        AutomationProperties.SetLiveSetting(state, AutomationLiveSetting.Polite);
        panel.Children.Add(state);
        panel.Children.Add(Note(string.Format(Loc.T("Archive_FilesCount"), folder.FileCount, ByteFormatter.Format((long)folder.TotalSize))));
        // The cache-used line appears only when the folder has cache bytes.
        if (folder.CacheBytes > 0) panel.Children.Add(Note(string.Format(Loc.T("Archive_CacheUsed"), ByteFormatter.Format((long)folder.CacheBytes))));
        var autoLoad = Check(Loc.T("Archive_AutoLoad"), folder.AutoLoad);
        panel.Children.Add(autoLoad);
        RadioButtons? solidMode = null;
        if (folder.HasSolidMembers)
        {
            // Preselects the folder's stored mode by casting the enum to its index. Null bytes
            // means the note gives the generic description.
            var (depth, comment) = SolidModeWithNote(
                (int)folder.SolidMode, null, CacheLimit(settings));
            solidMode = depth;
            panel.Children.Add(depth);
            panel.Children.Add(comment);
            panel.Children.Add(Guide("Help_ArchiveSolid", HelpTopic.ArchiveSolid));
        }
        PasswordBox? password = null;
        // The password box is shown only while the folder waits on a password.
        if (folder.State == ArchiveFolder.Types.State.GatePassword)
        {
            password = new PasswordBox { Header = Loc.T("Archive_Password") };
            AutomationProperties.SetName(password, Loc.T("Archive_Password"));
            panel.Children.Add(password);
        }
        // These flags are set by the in-panel buttons and read only after ShowAsync returns.
        bool removeNow = false, removeCoverNow = false;
        // Declared before the buttons so their closures capture the variable. It is assigned
        // before the dialog is shown, so a click always finds it set.
        ContentDialog? dialog = null;
        if (folder.HasCoverImagePath)
        {
            panel.Children.Add(Note(string.Format(Loc.T("Archive_Cover"), folder.CoverImagePath)));
            var removeCover = new Button { Content = Loc.T("Archive_RemoveCover") };
            // Hide closes the dialog with no button result. The flag then decides what happens
            // below, ahead of the result switch.
            removeCover.Click += (_, _) => { removeCoverNow = true; dialog?.Hide(); };
            panel.Children.Add(removeCover);
        }
        var remove = new Button { Content = Loc.T("Archive_Remove") };
        // Remove works the same way: the flag is set and the dialog is hidden, and the
        // confirmation comes after.
        remove.Click += (_, _) => { removeNow = true; dialog?.Hide(); };
        panel.Children.Add(remove);

        dialog = new ContentDialog
        {
            XamlRoot = root,
            RequestedTheme = ThemeService.Effective,
            Title = ArchiveFolderHelper.FolderName(folderPath),
            Content = new ScrollViewer { Content = panel, },
            PrimaryButtonText = Loc.T("Common_Save"),
            SecondaryButtonText = folder.Loaded ? Loc.T("Archive_Hide") : Loc.T("Archive_Show"),
            CloseButtonText = Loc.T("Common_Cancel"),
            DefaultButton = ContentDialogButton.Primary
        };
        var result = await dialog.ShowAsync();

        try
        {
            // Remove is checked first, then cover removal, then the button result. This is because
            // a flagged close returns no button result.
            if (removeNow)
            {
                // Removing asks once more before it goes.
                var confirm = new ContentDialog
                {
                    XamlRoot = root,
                    RequestedTheme = ThemeService.Effective,
                    Title = Loc.T("Archive_Remove"),
                    Content = new TextBlock { Text = Loc.T("Archive_RemoveConfirm"), TextWrapping = TextWrapping.Wrap },
                    PrimaryButtonText = Loc.T("Archive_Remove"),
                    CloseButtonText = Loc.T("Common_Cancel"),
                };
                // Declining the confirmation returns false. Edits made in the panel are dropped,
                // since Save was not pressed.
                if (await confirm.ShowAsync() != ContentDialogResult.Primary) return false;
                await Grpc.RemoveArchiveFolderAsync(folderPath);
                return true;
            }
            if (removeCoverNow)
            {
                // This request carries only the folder path and an empty cover path. Auto-load,
                // password and mode edits in the panel are not included.
                await Grpc.UpdateArchiveFolderAsync(new UpdateArchiveFolderRequest
                    { FolderPath = folderPath, CoverImagePath = "" });
                return true;
            }
            switch (result)
            {
            case ContentDialogResult.Primary:
                {
                    // Save always sends auto-load. It sends the password only if one was typed,
                    // and the solid mode only when the choice was shown.
                    var req = new UpdateArchiveFolderRequest { FolderPath = folderPath, AutoLoad = autoLoad.IsChecked == true };
                    if (password is not null && password.Password.Length > 0) req.Password = password.Password;
                    if (solidMode is not null)
                        req.SolidMode = (SolidArchiveMode)Math.Max(0, solidMode.SelectedIndex);
                    await Grpc.UpdateArchiveFolderAsync(req);
                    return true;
                }
            // The secondary button toggles load state, based on the state read when the dialog was
            // built.
            case ContentDialogResult.Secondary:
                if (folder.Loaded) await Grpc.UnloadArchiveFolderAsync(folderPath);
                else await Grpc.LoadArchiveFolderAsync(folderPath);
                return true;
            // Cancel, or a close with no flag set, changes nothing.
            default: return false;
            }
        }
        catch (RpcException ex)
        {
            await MessageAsync(root, Loc.T("Archive_FolderSettings"), ErrorText(ex));
            return false;
        }
    }

    /// <summary>All archive folders: set up cache space, and per-folder settings behind buttons.</summary>
    public static async Task ManageAsync(XamlRoot root)
    {
        // Back to the list after each folder's own settings.
        while (true)
        {
            // Settings and folders are refetched on every pass, so changes made in
            // FolderSettingsAsync appear when the list returns.
            SystemSettings? settings = await Grpc.GetSystemSettingsAsync();
            List<ArchiveFolder> folders;
            try { folders = await Grpc.GetArchiveFoldersAsync(); }
            catch (RpcException ex) { await MessageAsync(root, Loc.T("Archive_Folders"), ErrorText(ex)); return; }

            var panel = new StackPanel { Spacing = 10, Width = 460 };
            panel.Children.Add(Note(Loc.T("Archive_FoldersDesc")));
            // `== true` shows the switch off when settings are null.
            var enabled = new ToggleSwitch { Header = Loc.T("Archive_Enable"), IsOn = settings?.ArchiveFoldersEnabled == true };
            AutomationProperties.SetName(enabled, Loc.T("Archive_Enable"));   // a switch's text is two states
            panel.Children.Add(enabled);
            panel.Children.Add(Note(Loc.T("Archive_PlanNote")));
            // Falls back to the same 2 GiB as DefaultCacheLimit, then converts to GiB. An unset
            // cap gives 2.0, and 1610612736 bytes gives 1.5. The value is rounded to one decimal
            // for display.
            double limitGib = (settings is { HasArchiveCacheMaxBytes: true }
                ? settings.ArchiveCacheMaxBytes : 2UL * 1024 * 1024 * 1024) / (1024.0 * 1024 * 1024);
            // The NumberBox won't go below 0 and steps by half a GiB.
            var cache = new NumberBox { Header = Loc.T("Archive_CacheLimit"), Value = Math.Round(limitGib, 1), Minimum = 0, SmallChange = 0.5, SpinButtonPlacementMode = NumberBoxSpinButtonPlacementMode.Compact };
            AutomationProperties.SetName(cache, Loc.T("Archive_CacheLimit"));
            panel.Children.Add(cache);
            panel.Children.Add(Note(Loc.T("Archive_CacheLimitDesc")));
            panel.Children.Add(new TextBlock { Text = Loc.T("Archive_SavedFolders"), FontWeight = FontWeights.SemiBold });
            if (folders.Count == 0) panel.Children.Add(Note(Loc.T("Archive_NoFolders")));
            string? picked = null;
            ContentDialog? dialog = null;
            foreach (var f in folders)
            {
                var folderName = ArchiveFolderHelper.FolderName(f.FolderPath);
                string label = folderName + " — " + ArchiveFolderHelper.StateText((int)f.State);
                // The button shows each folder's name with its state text, and its accessible name
                // says whose settings it opens.
                var btn = new Button { Content = label, HorizontalAlignment = HorizontalAlignment.Stretch, HorizontalContentAlignment = HorizontalAlignment.Left };
                AutomationProperties.SetName(btn, string.Format(Loc.T("Archive_SettingsFor"), folderName));
                string path = f.FolderPath;
                // A click records the pick and hides the list. The result then isn't Primary, so
                // nothing is saved.
                btn.Click += (_, _) => { picked = path; dialog?.Hide(); };
                panel.Children.Add(btn);
            }
            dialog = new ContentDialog
            {
                XamlRoot = root,
                RequestedTheme = ThemeService.Effective,
                Title = Loc.T("Archive_Folders"),
                Content = new ScrollViewer { Content = panel, },
                PrimaryButtonText = Loc.T("Common_Save"),
                CloseButtonText = Loc.T("Common_Close"),
                DefaultButton = ContentDialogButton.Primary
            };
            var result = await dialog.ShowAsync();

            if (result == ContentDialogResult.Primary)
            {
                // A cleared NumberBox reports NaN, which is treated as 0. For example, 1.5 becomes
                // 1.5 × 1024³ = 1610612736 bytes. Negatives are clamped to 0, and the cast drops
                // fractional bytes.
                double gib = double.IsNaN(cache.Value) ? 0 : cache.Value;
                var req = new SystemSettings {
                    ArchiveFoldersEnabled = enabled.IsOn,
                    ArchiveCacheMaxBytes = (ulong)(Math.Max(0, gib) * 1024 * 1024 * 1024) };
                // Save sends the switch and the cap together in one settings message.
                try { await Grpc.SetSystemSettingsAsync(req); }
                catch (RpcException ex) { await MessageAsync(root, Loc.T("Archive_Folders"), ErrorText(ex)); }
                // Save ends the loop whether or not the call succeeded.
                return;
            }
            // Closing with no folder picked ends the loop. A pick opens that folder's settings,
            // then the loop rebuilds the list.
            if (picked is null) return;
            await FolderSettingsAsync(root, picked);
        }
    }
}
