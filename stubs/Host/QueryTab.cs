// Stand-in for one SSMS query tab: its document, window, editor text, undo manager and connection,
// seen by the plug-in through the real interop interfaces.
using System;
using System.Data;
using System.IO;
using System.Linq;
using EnvDTE;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.TextManager.Interop;
using ZalriLio.SQLQueryKeeper;
using Window = EnvDTE.Window;

namespace SsmsStandIn
{
    public sealed class QueryTab
    {
        public QueryTab(SsmsHost host, string fullName, string caption, string text)
        {
            FullName = fullName;
            Caption = caption;
            Text = text;

            // Enable(0) only sets UndoCleared here, since this stub holds no undo stacks. A real
            // IOleUndoManager empties its undo and redo stacks when it is disabled.
            var undoManager = new ComObject(typeof(IOleUndoManager)).Do("Enable", args => UndoCleared |= (int)args[0] == 0);
            var textLines = new ComObject(typeof(IVsTextLines))
                .On("GetLastLineIndex", args =>
                {
                    var lines = Text.Split('\n');
                    args[0] = lines.Length - 1;
                    args[1] = lines.Last().Length;
                    return 0;
                })
                .On("GetPositionOfLineIndex", args =>
                {
                    args[2] = Position((int)args[0], (int)args[1]);
                    return 0;
                })
                .On("GetLineText", args =>
                {
                    var start = Position((int)args[0], (int)args[1]);
                    args[4] = Text.Substring(start, Position((int)args[2], (int)args[3]) - start);
                    return 0;
                })
                .On("GetUndoManager", args =>
                {
                    args[0] = undoManager.Proxy;
                    return 0;
                });
            TextView = new ComObject(typeof(IVsTextView)).On("GetBuffer", args =>
            {
                args[0] = textLines.Proxy;
                return 0;
            }).As<IVsTextView>();
            Frame = new ComObject(typeof(IVsWindowFrame)).As<IVsWindowFrame>();

            var point = new ComObject(typeof(TextPoint)).Proxy;
            // StartPoint and EndPoint are one shared object. GetText ignores its argument and
            // returns the whole text. ReplaceText ignores the range and flags and puts its text
            // argument in place of the whole text. A real EditPoint reads or replaces only the
            // text between itself and the given point.
            var editPoint = new ComObject(typeof(EditPoint))
                .On("GetText", _ => Text)
                .Do("ReplaceText", args => Text = (string)args[1]);
            var textDocument = new ComObject(typeof(TextDocument))
                .Get("StartPoint", () => point)
                .Get("EndPoint", () => point)
                .On("CreateEditPoint", _ => editPoint.Proxy);
            var selection = new ComObject(typeof(TextSelection)).Get("Parent", () => textDocument.Proxy);
            var projectItem = new ComObject(typeof(ProjectItem)).Get("Name", () => Caption);
            var windows = new ComObject(typeof(Windows)).Get("Count", () => IsOpen ? 1 : 0);
            var window = new ComObject(typeof(Window));
            var document = new ComObject(typeof(Document))
                .Get("Language", () => "SQL")
                .Get("Selection", () => selection.Proxy)
                .Get("FullName", () => FullName)
                .Get("Name", () => Path.GetFileName(FullName))
                .Get("ProjectItem", () => projectItem.Proxy)
                .Get("Saved", () => Saved)
                .Do("set_Saved", args => Saved = (bool)args[0])
                .Get("Windows", () => windows.Proxy)
                .Get("ActiveWindow", () => window.Proxy)
                .Do("Activate", _ => host.SwitchTo(this))
                .Do("Close", _ => host.Close(this));
            window.Get("Document", () => document.Proxy).Get("Caption", () => Caption);
            Document = document.As<Document>();
            Window = window.As<Window>();
        }

        public string FullName { get; set; }
        public string Caption { get; set; }
        public string Text { get; set; }
        public bool Saved { get; set; }
        public bool IsOpen { get; set; } = true;
        public bool UndoCleared { get; private set; }
        public ZalrilioUIConnectionGroupInfo Connection { get; set; }
        public IDbConnection OpenConnection { get; set; }

        public Document Document { get; }
        public Window Window { get; }
        public IVsTextView TextView { get; }
        public IVsWindowFrame Frame { get; }

        private int Position(int line, int index) => Text.Split('\n').Take(line).Sum(l => l.Length + 1) + index;
    }
}
