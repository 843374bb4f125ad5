/*
 * Looks up Visual Studio hierarchies and text views by file path through the shell wrapper, and
 * reads a view's buffer to get its text or compare its length with the size limit set at
 * construction.
 */
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.TextManager.Interop;

namespace ZalriLio.SQLQueryKeeper;

public sealed class VsTextViewUtils : IVsTextViewUtils
{
    private readonly IShellWrapper _shellWrapper;
    private readonly int _maximumQuerySize;

    public VsTextViewUtils(IShellWrapper shellWrapper, int maximumQuerySize)
    {
        _shellWrapper = shellWrapper;
        _maximumQuerySize = maximumQuerySize;
    }

    public IVsUIHierarchy GetHierarchy(string filePath)
    {
        return _shellWrapper.GetWindowHierarchy(filePath);
    }

    public IVsTextView GetIVsTextView(string filePath)
    {
        var windowFrame = _shellWrapper.GetWindowFrame(filePath);
        return windowFrame == null ? null : _shellWrapper.GetTextView(windowFrame);
    }

    public bool IsDocumentTooLarge(IVsTextView textView)
    {
        textView.GetBuffer(out var textLines);
        // A view without a buffer counts as not too large, and a length equal to the limit is
        // still allowed.
        if (textLines == null)
            return false;

        var reader = new ExistingQueryReader(textLines);
        return reader.Length > _maximumQuerySize;
    }

    public string GetDocumentText(IVsTextView textView)
    {
        textView.GetBuffer(out var textLines);
        // A view without a buffer yields an empty string rather than null.
        if (textLines == null)
            return string.Empty;

        var reader = new ExistingQueryReader(textLines);
        return reader.ReadToEnd();
    }
}
