/*
 * Stand-in for the outside FzLib.Avalonia library (not served by any registry): the dialog
 * messages a view model sends through WeakReferenceMessenger and the main window answers.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;

namespace FzLib.Avalonia.Messages;

/// <summary>Asks for a folder; the reply is its path, or null when cancelled.</summary>
public class FolderPickerMessage(string title) : AsyncRequestMessage<string>
{
    public string Title { get; } = title;
}

/// <summary>Asks for a path to save to; the reply is the path, or null when cancelled.</summary>
public class SaveFilePickerMessage(string title, string suggestedFileName) : AsyncRequestMessage<string>
{
    public string Title { get; } = title;

    public string SuggestedFileName { get; } = suggestedFileName;
}

/// <summary>Asks for a line of text; the reply is the text, or null when cancelled.</summary>
public class InputDialogMessage(string title) : AsyncRequestMessage<string>
{
    public string Title { get; } = title;
}

/// <summary>Puts a text on the clipboard.</summary>
public class ClipboardMessage(string text) : AsyncRequestMessage<bool>
{
    public string Text { get; } = text;
}
