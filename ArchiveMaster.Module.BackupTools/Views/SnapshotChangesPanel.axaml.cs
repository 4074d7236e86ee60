/*
 * Loads the XAML layout: three side-by-side grids bound to CreatedFiles, ModifiedFiles and
 * DeletedFiles.
 */
using Avalonia.Controls;

namespace ArchiveMaster.Views;

/// <summary>
/// 快照变更面板，显示快照之间新增、删除、修改的文件列表
/// </summary>
public partial class SnapshotChangesPanel : UserControl
{
    public SnapshotChangesPanel()
    {
        InitializeComponent();
    }
}
