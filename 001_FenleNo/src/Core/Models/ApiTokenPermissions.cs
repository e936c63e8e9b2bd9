/*
 * Holds one boolean flag per API token capability and copies them field by field to and from the
 * protobuf TokenPermissions message. ReadOnly, ReadWrite and FullAccess build on each other, and
 * FullAccess ends with all 41 flags set. Groups sorts every flag into groups and sections of
 * items, and each item carries a string key, a getter and a setter, so generic code can read or
 * toggle a flag without naming it. Adding a flag means adding it to ToProto, FromProto, Equals and
 * one Groups item, and possibly to a preset. Clone goes through ToProto and FromProto, so a flag
 * left out of either comes back false in every copy.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using FenleNoSrv.Protos;
using Google.Protobuf;

namespace FenleNo.Core.Models;

/// <summary>
/// A plain mutable bag of flags; instances are created through object initializers, the presets,
/// FromProto or Clone.
/// </summary>
public sealed class ApiTokenPermissions
{
    /// <summary>
    /// Every flag is an auto-property defaulting to false, so a freshly constructed instance grants
    /// nothing until flags are set.
    /// </summary>
    public bool AllowList { get; set; }
    public bool AllowSearch { get; set; }
    /// <summary>
    /// Of the three presets, only FullAccess turns this on, although it sits in the file-read
    /// section of Groups.
    /// </summary>
    public bool AllowListLocal { get; set; }
    public bool AllowCreateFolder { get; set; }
    public bool AllowCreateFile { get; set; }
    public bool AllowWrite { get; set; }
    public bool AllowRead { get; set; }
    public bool AllowRename { get; set; }
    public bool AllowMove { get; set; }
    public bool AllowCopy { get; set; }
    public bool AllowDelete { get; set; }
    /// <summary>
    /// ReadWrite grants Delete but leaves this off; among the presets only FullAccess sets it.
    /// </summary>
    public bool AllowDeletePermanently { get; set; }
    public bool AllowCreateEncrypt { get; set; }
    public bool AllowUnlockEncrypted { get; set; }
    public bool AllowLockEncrypted { get; set; }
    public bool AllowAddOfflineDownload { get; set; }
    public bool AllowListOfflineDownloads { get; set; }
    public bool AllowModifyOfflineDownloads { get; set; }
    public bool AllowSharedLinks { get; set; }
    public bool AllowViewProperties { get; set; }
    public bool AllowGetSpaceInfo { get; set; }
    public bool AllowViewRuntimeInfo { get; set; }
    /// <summary>
    /// ReadOnly already grants this flag, so every preset includes it.
    /// </summary>
    public bool AllowPushMessage { get; set; }
    public bool AllowGetMemberships { get; set; }
    public bool AllowModifyMemberships { get; set; }
    public bool AllowGetMounts { get; set; }
    public bool AllowModifyMounts { get; set; }
    public bool AllowGetTransferTasks { get; set; }
    public bool AllowModifyTransferTasks { get; set; }
    public bool AllowGetCloudApis { get; set; }
    public bool AllowModifyCloudApis { get; set; }
    public bool AllowGetSystemSettings { get; set; }
    public bool AllowModifySystemSettings { get; set; }
    public bool AllowGetBackups { get; set; }
    public bool AllowModifyBackups { get; set; }
    public bool AllowGetDavConfig { get; set; }
    public bool AllowModifyDavConfig { get; set; }
    public bool AllowTokenManagement { get; set; }
    public bool AllowGetAccountInfo { get; set; }
    public bool AllowModifyAccount { get; set; }
    public bool AllowServiceControl { get; set; }

    /// <summary>
    /// Builds a new protobuf message with each of the 41 flags copied under the same name; a flag
    /// left out of this initializer is sent as the protobuf default of false.
    /// </summary>
    public TokenPermissions ToProto() => new()
    {
        AllowList = AllowList,
        AllowSearch = AllowSearch,
        AllowListLocal = AllowListLocal,
        AllowCreateFolder = AllowCreateFolder,
        AllowCreateFile = AllowCreateFile,
        AllowWrite = AllowWrite,
        AllowRead = AllowRead,
        AllowRename = AllowRename,
        AllowMove = AllowMove,
        AllowCopy = AllowCopy,
        AllowDelete = AllowDelete,
        AllowDeletePermanently = AllowDeletePermanently,
        AllowCreateEncrypt = AllowCreateEncrypt,
        AllowUnlockEncrypted = AllowUnlockEncrypted,
        AllowLockEncrypted = AllowLockEncrypted,
        AllowAddOfflineDownload = AllowAddOfflineDownload,
        AllowListOfflineDownloads = AllowListOfflineDownloads,
        AllowModifyOfflineDownloads = AllowModifyOfflineDownloads,
        AllowSharedLinks = AllowSharedLinks,
        AllowViewProperties = AllowViewProperties,
        AllowGetSpaceInfo = AllowGetSpaceInfo,
        AllowViewRuntimeInfo = AllowViewRuntimeInfo,
        AllowPushMessage = AllowPushMessage,
        AllowGetMemberships = AllowGetMemberships,
        AllowModifyMemberships = AllowModifyMemberships,
        AllowGetMounts = AllowGetMounts,
        AllowModifyMounts = AllowModifyMounts,
        AllowGetTransferTasks = AllowGetTransferTasks,
        AllowModifyTransferTasks = AllowModifyTransferTasks,
        AllowGetCloudApis = AllowGetCloudApis,
        AllowModifyCloudApis = AllowModifyCloudApis,
        AllowGetSystemSettings = AllowGetSystemSettings,
        AllowModifySystemSettings = AllowModifySystemSettings,
        AllowGetBackups = AllowGetBackups,
        AllowModifyBackups = AllowModifyBackups,
        AllowGetDavConfig = AllowGetDavConfig,
        AllowModifyDavConfig = AllowModifyDavConfig,
        AllowTokenManagement = AllowTokenManagement,
        AllowGetAccountInfo = AllowGetAccountInfo,
        AllowModifyAccount = AllowModifyAccount,
        AllowServiceControl = AllowServiceControl,
    };

    /// <summary>
    /// A null message yields a fresh instance with every flag false, the same as new(), rather than
    /// throwing. Otherwise each field of the message is copied onto the matching property.
    /// </summary>
    public static ApiTokenPermissions FromProto(TokenPermissions? p) => p is null
        ? new ApiTokenPermissions()
        : new ApiTokenPermissions
        {
            AllowList = p.AllowList,
            AllowSearch = p.AllowSearch,
            AllowListLocal = p.AllowListLocal,
            AllowCreateFolder = p.AllowCreateFolder,
            AllowCreateFile = p.AllowCreateFile,
            AllowWrite = p.AllowWrite,
            AllowRead = p.AllowRead,
            AllowRename = p.AllowRename,
            AllowMove = p.AllowMove,
            AllowCopy = p.AllowCopy,
            AllowDelete = p.AllowDelete,
            AllowDeletePermanently = p.AllowDeletePermanently,
            AllowCreateEncrypt = p.AllowCreateEncrypt,
            AllowUnlockEncrypted = p.AllowUnlockEncrypted,
            AllowLockEncrypted = p.AllowLockEncrypted,
            AllowAddOfflineDownload = p.AllowAddOfflineDownload,
            AllowListOfflineDownloads = p.AllowListOfflineDownloads,
            AllowModifyOfflineDownloads = p.AllowModifyOfflineDownloads,
            AllowSharedLinks = p.AllowSharedLinks,
            AllowViewProperties = p.AllowViewProperties,
            AllowGetSpaceInfo = p.AllowGetSpaceInfo,
            AllowViewRuntimeInfo = p.AllowViewRuntimeInfo,
            AllowPushMessage = p.AllowPushMessage,
            AllowGetMemberships = p.AllowGetMemberships,
            AllowModifyMemberships = p.AllowModifyMemberships,
            AllowGetMounts = p.AllowGetMounts,
            AllowModifyMounts = p.AllowModifyMounts,
            AllowGetTransferTasks = p.AllowGetTransferTasks,
            AllowModifyTransferTasks = p.AllowModifyTransferTasks,
            AllowGetCloudApis = p.AllowGetCloudApis,
            AllowModifyCloudApis = p.AllowModifyCloudApis,
            AllowGetSystemSettings = p.AllowGetSystemSettings,
            AllowModifySystemSettings = p.AllowModifySystemSettings,
            AllowGetBackups = p.AllowGetBackups,
            AllowModifyBackups = p.AllowModifyBackups,
            AllowGetDavConfig = p.AllowGetDavConfig,
            AllowModifyDavConfig = p.AllowModifyDavConfig,
            AllowTokenManagement = p.AllowTokenManagement,
            AllowGetAccountInfo = p.AllowGetAccountInfo,
            AllowModifyAccount = p.AllowModifyAccount,
            AllowServiceControl = p.AllowServiceControl,
        };

    /// <summary>
    /// Produces an independent copy by round-tripping through a new protobuf message and a new
    /// ApiTokenPermissions. Changes to the clone never touch the source, but any flag missing from
    /// ToProto or FromProto is reset to false in the copy.
    /// </summary>
    public ApiTokenPermissions Clone() => FromProto(ToProto());

    /// <summary>
    /// Sets 11 flags covering listing, searching, reading, properties, space and runtime info, push
    /// messages and the Get/List views of cloud APIs, mounts, transfer tasks and offline downloads.
    /// Other read flags such as ListLocal, GetMemberships, GetSystemSettings, GetBackups,
    /// GetDavConfig and GetAccountInfo stay false here.
    /// </summary>
    public static ApiTokenPermissions ReadOnly() => new()
    {
        AllowList = true,
        AllowSearch = true,
        AllowRead = true,
        AllowViewProperties = true,
        AllowGetSpaceInfo = true,
        AllowViewRuntimeInfo = true,
        AllowPushMessage = true,
        AllowGetCloudApis = true,
        AllowGetMounts = true,
        AllowGetTransferTasks = true,
        AllowListOfflineDownloads = true,
    };

    /// <summary>
    /// Adds 14 flags on top of ReadOnly's 11, for 25 in all: file create, write, rename, move, copy
    /// and delete, offline download and transfer task changes, shared links and the three
    /// encryption flags.
    /// </summary>
    public static ApiTokenPermissions ReadWrite()
    {
        // Starts from a new ReadOnly instance, so any change to ReadOnly also changes this preset
        // and FullAccess.
        var p = ReadOnly();
        p.AllowCreateFolder = true;
        p.AllowCreateFile = true;
        p.AllowWrite = true;
        p.AllowRename = true;
        p.AllowMove = true;
        p.AllowCopy = true;
        p.AllowDelete = true;
        p.AllowAddOfflineDownload = true;
        p.AllowModifyOfflineDownloads = true;
        p.AllowSharedLinks = true;
        p.AllowModifyTransferTasks = true;
        p.AllowCreateEncrypt = true;
        p.AllowUnlockEncrypted = true;
        p.AllowLockEncrypted = true;
        return p;
    }

    /// <summary>
    /// Adds the remaining 16 flags to ReadWrite's 25. Because 25 + 16 = 41, every property ends up
    /// true. A newly added flag must be set here too, or FullAccess will grant less than all
    /// permissions.
    /// </summary>
    public static ApiTokenPermissions FullAccess()
    {
        // Starts from a new ReadWrite instance, so the system, backup, DAV, membership, token,
        // account and service flags set below are the only additions.
        var p = ReadWrite();
        p.AllowListLocal = true;
        p.AllowDeletePermanently = true;
        p.AllowGetMemberships = true;
        p.AllowModifyMemberships = true;
        p.AllowModifyMounts = true;
        p.AllowModifyCloudApis = true;
        p.AllowGetSystemSettings = true;
        p.AllowModifySystemSettings = true;
        p.AllowGetBackups = true;
        p.AllowModifyBackups = true;
        p.AllowGetDavConfig = true;
        p.AllowModifyDavConfig = true;
        p.AllowTokenManagement = true;
        p.AllowGetAccountInfo = true;
        p.AllowModifyAccount = true;
        p.AllowServiceControl = true;
        return p;
    }

    /// <summary>
    /// Value comparison across all 41 flags; a null argument returns false. This is a separate
    /// overload taking ApiTokenPermissions, so it runs only when the argument's static type is
    /// ApiTokenPermissions or its nullable form. For example, ReadOnly().Equals(ReadOnly()) is true
    /// even though the two objects differ, and a flag left out of this chain would let two
    /// differing sets compare equal.
    /// </summary>
    public bool Equals(ApiTokenPermissions? other) => other is not null
        && AllowList == other.AllowList
        && AllowSearch == other.AllowSearch
        && AllowListLocal == other.AllowListLocal
        && AllowCreateFolder == other.AllowCreateFolder
        && AllowCreateFile == other.AllowCreateFile
        && AllowWrite == other.AllowWrite
        && AllowRead == other.AllowRead
        && AllowRename == other.AllowRename
        && AllowMove == other.AllowMove
        && AllowCopy == other.AllowCopy
        && AllowDelete == other.AllowDelete
        && AllowDeletePermanently == other.AllowDeletePermanently
        && AllowCreateEncrypt == other.AllowCreateEncrypt
        && AllowUnlockEncrypted == other.AllowUnlockEncrypted
        && AllowLockEncrypted == other.AllowLockEncrypted
        && AllowAddOfflineDownload == other.AllowAddOfflineDownload
        && AllowListOfflineDownloads == other.AllowListOfflineDownloads
        && AllowModifyOfflineDownloads == other.AllowModifyOfflineDownloads
        && AllowSharedLinks == other.AllowSharedLinks
        && AllowViewProperties == other.AllowViewProperties
        && AllowGetSpaceInfo == other.AllowGetSpaceInfo
        && AllowViewRuntimeInfo == other.AllowViewRuntimeInfo
        && AllowPushMessage == other.AllowPushMessage
        && AllowGetMemberships == other.AllowGetMemberships
        && AllowModifyMemberships == other.AllowModifyMemberships
        && AllowGetMounts == other.AllowGetMounts
        && AllowModifyMounts == other.AllowModifyMounts
        && AllowGetTransferTasks == other.AllowGetTransferTasks
        && AllowModifyTransferTasks == other.AllowModifyTransferTasks
        && AllowGetCloudApis == other.AllowGetCloudApis
        && AllowModifyCloudApis == other.AllowModifyCloudApis
        && AllowGetSystemSettings == other.AllowGetSystemSettings
        && AllowModifySystemSettings == other.AllowModifySystemSettings
        && AllowGetBackups == other.AllowGetBackups
        && AllowModifyBackups == other.AllowModifyBackups
        && AllowGetDavConfig == other.AllowGetDavConfig
        && AllowModifyDavConfig == other.AllowModifyDavConfig
        && AllowTokenManagement == other.AllowTokenManagement
        && AllowGetAccountInfo == other.AllowGetAccountInfo
        && AllowModifyAccount == other.AllowModifyAccount
        && AllowServiceControl == other.AllowServiceControl;

    /// <summary>Every permission item of every group and section, in display order.</summary>
    public static IEnumerable<ApiPermissionItem> AllItems => Groups
        .SelectMany(g => g.Sections)
        .SelectMany(s => s.Items);

    /// <summary>
    /// Built once when the type is first used and shared by every caller; the delegates take the
    /// target instance as a parameter, so the list itself holds no per-token state. It has three
    /// groups (file, system, account) with 3, 3 and 2 sections. The file group has 17 items, the
    /// system group 22 and the account group 2, so all 41 flags appear exactly once. Each group
    /// gets a name key and a description key; each section gets a name key and its item list; each
    /// item gets a key, a getter lambda and a setter lambda that writes the passed value to the
    /// same property. A new flag needs an item here, or any code driven by Groups or AllItems will
    /// never read or set it.
    /// </summary>
    public static IReadOnlyList<ApiPermissionGroup> Groups { get; } =
    [
        new("ApiTokens_Group_FileOperations", "ApiTokens_Group_FileOperationsDesc",
        [
            new("ApiTokens_Section_FileRead",
            [
                new("ApiTokens_Perm_List",       p => p.AllowList,           (p,v) => p.AllowList = v),
                new("ApiTokens_Perm_Search",     p => p.AllowSearch,         (p,v) => p.AllowSearch = v),
                new("ApiTokens_Perm_ListLocal",  p => p.AllowListLocal,      (p,v) => p.AllowListLocal = v),
                new("ApiTokens_Perm_Read",       p => p.AllowRead,           (p,v) => p.AllowRead = v),
                new("ApiTokens_Perm_ViewProperties", p => p.AllowViewProperties, (p,v) => p.AllowViewProperties = v),
                new("ApiTokens_Perm_GetSpaceInfo",   p => p.AllowGetSpaceInfo,   (p,v) => p.AllowGetSpaceInfo = v),
            ]),
            new("ApiTokens_Section_FileCreateWrite",
            [
                new("ApiTokens_Perm_CreateFolder", p => p.AllowCreateFolder,  (p,v) => p.AllowCreateFolder = v),
                new("ApiTokens_Perm_CreateFile", p => p.AllowCreateFile,     (p,v) => p.AllowCreateFile = v),
                new("ApiTokens_Perm_Write",      p => p.AllowWrite,          (p,v) => p.AllowWrite = v),
                new("ApiTokens_Perm_CreateEncrypt",   p => p.AllowCreateEncrypt,       (p,v) => p.AllowCreateEncrypt = v),
                new("ApiTokens_Perm_UnlockEncrypted", p => p.AllowUnlockEncrypted,     (p,v) => p.AllowUnlockEncrypted = v),
                new("ApiTokens_Perm_LockEncrypted",   p => p.AllowLockEncrypted,       (p,v) => p.AllowLockEncrypted = v),
            ]),
            new("ApiTokens_Section_FileModify",
            [
                new("ApiTokens_Perm_Rename",     p => p.AllowRename,         (p,v) => p.AllowRename = v),
                new("ApiTokens_Perm_Move",       p => p.AllowMove,           (p,v) => p.AllowMove = v),
                new("ApiTokens_Perm_Copy",       p => p.AllowCopy,           (p,v) => p.AllowCopy = v),
                new("ApiTokens_Perm_Delete",     p => p.AllowDelete,         (p,v) => p.AllowDelete = v),
                new("ApiTokens_Perm_DeletePermanently", p => p.AllowDeletePermanently, (p,v) => p.AllowDeletePermanently = v),
            ])
        ]),
        new("ApiTokens_Group_SystemOperations", "ApiTokens_Group_SystemOperationsDesc",
        [
            new("ApiTokens_Section_SystemRead",
            [
                new("ApiTokens_Perm_ViewRuntimeInfo", p => p.AllowViewRuntimeInfo,     (p,v) => p.AllowViewRuntimeInfo = v),
                new("ApiTokens_Perm_PushMessage",     p => p.AllowPushMessage,         (p,v) => p.AllowPushMessage = v),
                new("ApiTokens_Perm_GetMemberships",  p => p.AllowGetMemberships,      (p,v) => p.AllowGetMemberships = v),
                new("ApiTokens_Perm_GetMounts",       p => p.AllowGetMounts,           (p,v) => p.AllowGetMounts = v),
                new("ApiTokens_Perm_GetTransferTasks",p => p.AllowGetTransferTasks,    (p,v) => p.AllowGetTransferTasks = v),
                new("ApiTokens_Perm_GetCloudApis",    p => p.AllowGetCloudApis,        (p,v) => p.AllowGetCloudApis = v),
                new("ApiTokens_Perm_GetSystemSettings", p => p.AllowGetSystemSettings, (p,v) => p.AllowGetSystemSettings = v),
                new("ApiTokens_Perm_GetBackups",      p => p.AllowGetBackups,          (p,v) => p.AllowGetBackups = v),
                new("ApiTokens_Perm_GetDavConfig",    p => p.AllowGetDavConfig,        (p,v) => p.AllowGetDavConfig = v),
            ]),
            new("ApiTokens_Section_CloudOperations", 
            [
                new("ApiTokens_Perm_AddOffline",      p => p.AllowAddOfflineDownload,   (p,v) => p.AllowAddOfflineDownload = v),
                new("ApiTokens_Perm_ListOffline",     p => p.AllowListOfflineDownloads, (p,v) => p.AllowListOfflineDownloads = v),
                new("ApiTokens_Perm_ModifyOffline",   p => p.AllowModifyOfflineDownloads,(p,v) => p.AllowModifyOfflineDownloads = v),
                new("ApiTokens_Perm_SharedLinks",     p => p.AllowSharedLinks,          (p,v) => p.AllowSharedLinks = v),
            ]),
            new("ApiTokens_Section_SystemWrite",
            [
                new("ApiTokens_Perm_ModifyMemberships", p => p.AllowModifyMemberships, (p,v) => p.AllowModifyMemberships = v),
                new("ApiTokens_Perm_ModifyMounts",      p => p.AllowModifyMounts,      (p,v) => p.AllowModifyMounts = v),
                new("ApiTokens_Perm_ModifyTransferTasks",p => p.AllowModifyTransferTasks,(p,v) => p.AllowModifyTransferTasks = v),
                new("ApiTokens_Perm_ModifyCloudApis",   p => p.AllowModifyCloudApis,   (p,v) => p.AllowModifyCloudApis = v),
                new("ApiTokens_Perm_ModifySystemSettings",p => p.AllowModifySystemSettings,(p,v) => p.AllowModifySystemSettings = v),
                new("ApiTokens_Perm_ModifyBackups",     p => p.AllowModifyBackups,     (p,v) => p.AllowModifyBackups = v),
                new("ApiTokens_Perm_ModifyDavConfig",   p => p.AllowModifyDavConfig,   (p,v) => p.AllowModifyDavConfig = v),
                new("ApiTokens_Perm_TokenManagement",   p => p.AllowTokenManagement,   (p,v) => p.AllowTokenManagement = v),
                new("ApiTokens_Perm_ServiceControl",    p => p.AllowServiceControl,    (p,v) => p.AllowServiceControl = v),
            ])
        ]),
        new("ApiTokens_Group_AccountOperations", "ApiTokens_Group_AccountOperationsDesc",
        [
            new("ApiTokens_Section_AccountRead",
            [
                new("ApiTokens_Perm_GetAccountInfo", p => p.AllowGetAccountInfo, (p,v) => p.AllowGetAccountInfo = v),
            ]),
            new("ApiTokens_Section_AccountWrite",
            [
                new("ApiTokens_Perm_ModifyAccount", p => p.AllowModifyAccount, (p,v) => p.AllowModifyAccount = v),
            ]),
        ])
    ];
}
