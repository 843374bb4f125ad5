using System;
using System.Collections.Generic;
using System.Linq;

namespace ZalriLio.SQLQueryKeeper
{
    // can be seamlessly replaced by Microsoft.SqlServer.Management.UI.VSIntegration.Editors.IZalrilioUIConnectionInfo
    // where this assembly is available
    /// <summary>
    /// Represents an individual connection info
    /// </summary>
    public sealed class ZalrilioUIConnectionInfo
    {
        private readonly Dictionary<string, string> _advancedOptions = new Dictionary<string, string>();

        public long Id { get; set; }

        /// <summary>
        /// Gets or sets the name of the application.
        /// </summary>
        public string ApplicationName { get; set; }

        /// <summary>
        /// Gets or sets any other parameters.
        /// </summary>
        public string OtherParams { get; set; }

        /// <summary>
        /// Gets or sets the type of the server.
        /// </summary>
        public Guid ServerType { get; set; }

        /// <summary>
        /// Gets or sets the name of the server.
        /// </summary>
        public string ServerName { get; set; }

        /// <summary>
        /// Gets or sets the display name.
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// Gets or sets the type of the authentication.
        /// </summary>
        public int AuthenticationType { get; set; }

        /// <summary>
        /// Gets or sets the name of the user.
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// Gets or sets the password.
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="ZalrilioUIConnectionInfo"/> is persists the password.
        /// </summary>
        public bool PersistPassword { get; set; }

        public void AddAdvancedOption(string name, string value)
        {
            _advancedOptions[name] = value;
        }

        // Don't use a dictionary or some other enumerable as the implementation may change depending on the host through a class/method/field that is internal elsewhere
        public IEnumerable<(string Name, string Value)> AdvancedOptions => _advancedOptions.Select(kvp => (kvp.Key, kvp.Value));

        public bool HasAdvancedOptions() => _advancedOptions.Any();
    }
}
