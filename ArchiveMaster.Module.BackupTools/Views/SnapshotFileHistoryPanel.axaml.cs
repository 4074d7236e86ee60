/*
 * Loads a FileHistory grid whose row menu passes its row to the enclosing TabItem's SaveAsCommand.
 */
using Avalonia.Controls;

namespace ArchiveMaster.Views;

/// <summary>
/// 文件历史面板，显示单个文件所在的各快照及其操作
/// </summary>
public partial class SnapshotFileHistoryPanel : UserControl
{
    public SnapshotFileHistoryPanel()
    {
        InitializeComponent();
    }
}
