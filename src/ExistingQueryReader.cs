using System;
using Microsoft.VisualStudio.TextManager.Interop;

namespace ZalriLio.SQLQueryKeeper
{
    /// <summary>
    /// Reads query from the specified <see cref="IVsTextLines"/>
    /// </summary>
    public class ExistingQueryReader
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ExistingQueryReader"/> class.
        /// </summary>
        /// <param name="vsTextLines">The vs text lines.</param>
        public ExistingQueryReader(IVsTextLines vsTextLines)
        {
            if(vsTextLines == null)
            {
                throw new ArgumentNullException("vsTextLines");
            }
            _vsTextLines = vsTextLines;
        }

        /// <summary>
        /// Reads the entire text of the query.
        /// </summary>
        /// <returns>The entire text of the query.</returns>
        public string ReadToEnd()
        {
            TextSpan entireSpan = GetEntireSpan();
            string text;
            _vsTextLines.GetLineText(entireSpan.iStartLine, entireSpan.iStartIndex, entireSpan.iEndLine,
                entireSpan.iEndIndex, out text);
            return text;
        }

        private TextSpan GetEntireSpan()
        {
            TextSpan entireSpan = new TextSpan();
            _vsTextLines.GetLastLineIndex(out entireSpan.iEndLine, out entireSpan.iEndIndex);
            return entireSpan;
        }

        /// <summary>
        /// Gets the length of the query.
        /// </summary>
        public int Length
        {
            get
            {
                var entireSpan = GetEntireSpan();
                int length;
                _vsTextLines.GetPositionOfLineIndex(entireSpan.iEndLine, entireSpan.iEndIndex, out length);
                return length;
            }
        }
        readonly IVsTextLines _vsTextLines;
    }
}
