/*
 * Stand-in for the outside GroupBox.Avalonia control package (not served by any registry): a
 * headed, bordered content control.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Media;
using Avalonia.Metadata;

[assembly: XmlnsDefinition("https://github.com/avaloniaui", "GroupBox.Avalonia.Controls")]

namespace GroupBox.Avalonia.Controls;

/// <summary>
/// Draws the bold header docked above the content, both inside a gray, one-pixel border with
/// 4-radius corners and padding of 8.
/// </summary>
public class GroupBox : HeaderedContentControl
{
    public GroupBox()
    {
        Template = new FuncControlTemplate<GroupBox>((box, _) =>
        {
            var panel = new DockPanel();
            var header = new ContentPresenter
            {
                FontWeight = FontWeight.Bold,
                Margin = new Thickness(0, 0, 0, 4),
                [!ContentPresenter.ContentProperty] = box[!HeaderProperty],
            };
            DockPanel.SetDock(header, Dock.Top);
            panel.Children.Add(header);
            panel.Children.Add(new ContentPresenter
            {
                Name = "PART_ContentPresenter",
                [!ContentPresenter.ContentProperty] = box[!ContentProperty],
            });
            return new Border
            {
                BorderBrush = Brushes.Gray,
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(4),
                Padding = new Thickness(8),
                Child = panel,
            };
        });
    }
}
