/*
 * Code-behind for the backup task grid; the columns and their bindings are declared in the
 * matching XAML, which the constructor loads.
 */
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Threading;
using ArchiveMaster.Utilities;
using Serilog;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Controls.Templates;
using ArchiveMaster.Models;
namespace ArchiveMaster.Views;
public partial class BackupTaskDataGrid : DataGrid
{
    /// <summary>
    /// Makes this subclass use the built-in DataGrid theme, which would otherwise not match this
    /// type and leave the grid unstyled.
    /// </summary>
    protected override Type StyleKeyOverride =>typeof(DataGrid);
        public BackupTaskDataGrid()
    {
        this.InitializeComponent();
    }
}
