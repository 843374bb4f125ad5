using System.Collections.Generic;

namespace ZalriLio.SQLQueryKeeper
{
    /// <summary>
    /// Represents a group of connections. Where each connection represents a server in a multi-server query.
    /// </summary>
    public sealed class ZalrilioUIConnectionGroupInfo : List<ZalrilioUIConnectionInfo>
    {
        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        public string Name { get; set; }
    }
}
