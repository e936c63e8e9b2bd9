namespace FenleNo.Core.ProgressSync;

/// <summary>
/// The explanation dropped into the storage's sync folder the first time that folder is
/// created, so someone browsing their cloud data knows what these files are before
/// deleting one (a common reaction to unexplained JSON) and knows what to turn off to
/// stop ("where the user can turn it off, and what gets deleted").
/// </summary>
public static class SyncReadme
{
    /// <summary>
    /// Kept as one constant with explicit CRLF line endings so the file reads correctly in Windows
    /// editors; the English and Chinese halves say the same thing and should be edited together.
    /// </summary>
    public const string Text =
        "FenleNo2 Sync\r\n" +
        "\r\n" +
        "This folder is where FenleNo keeps playback and reading progress, so that your devices\r\n" +
        "can continue where another one stopped. Each device keeps one file in\r\n" +
        "<FenleNo user name>/progress/. The files are plain JSON: they list the files you opened\r\n" +
        "and where you stopped, so anyone who can open this storage can read them.\r\n" +
        "\r\n" +
        "Deleting this folder removes the synced copy. Devices with sync turned on write their own\r\n" +
        "copies again. To stop syncing, turn off Settings > Sync progress on each device.\r\n" +
        "\r\n" +
        "这个文件夹用来保存 FenleNo 的播放和阅读进度，让你的设备从另一台设备停下的地方继续。\r\n" +
        "每台设备在 <FenleNo 用户名>/progress/ 里保存一个文件。文件是普通 JSON，\r\n" +
        "列出了你打开过的文件和停下的位置，所以能打开这个存储的人都能读到。\r\n" +
        "\r\n" +
        "删除这个文件夹会删除同步的副本，开着同步的设备会重新写入自己的副本。\r\n" +
        "要停止同步，请在每台设备的“设置 > 同步进度”里关闭。\r\n";
}
