/*
 * Tests UIConnectionInfoUtils, which turns a connection group into a string and back. Reading uses
 * the reader it is given, and its own parser when that reader throws. A password populator is
 * asked about some connections after a read. A separate comparer matches groups by their servers
 * in any order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using SsmsStandIn;
using Xunit;
using ZalriLio.SQLQueryKeeper;
using static Tests.HostHelpers;

namespace Tests
{
    public class ConnectionInfoTests
    {
        /// <summary>
        /// Records the user name of each connection the utils asks it to fill a password for, so a
        /// test can see which connections were asked.
        /// </summary>
        private sealed class RecordingPopulator : IPasswordPopulator
        {
            public List<string> Asked { get; } = new List<string>();

            public void PopulatePassword(ZalrilioUIConnectionInfo connectionInfo) => Asked.Add(connectionInfo.UserName);
        }

        /// <summary>The host's reader when it cannot read what it is given.</summary>
        private sealed class FailingReader : IUIConnectionInfoStreamReaderWriter
        {
            private readonly ConnectionInfoReaderWriter _writer = new ConnectionInfoReaderWriter();

            /// <summary>
            /// Every load throws, so the utils must fall back to their own parser, while saving
            /// still goes through the real writer and gives well-formed XML.
            /// </summary>
            public ZalrilioUIConnectionInfo LoadFromStream(XmlReader reader) => throw new XmlException("unreadable");

            public void SaveToStream(ZalrilioUIConnectionInfo connectionInfo, XmlWriter writer, bool saveName) => _writer.SaveToStream(connectionInfo, writer, saveName);
        }

        /// <summary>
        /// One login with authentication type 1, a persisted password and an extra advanced option,
        /// and one with type 0 and a persisted password; Group then adds DATABASE=master to both.
        /// </summary>
        private static ZalrilioUIConnectionGroupInfo TwoLogins()
        {
            var sqlLogin = Connection("srv1", 1, "sa");
            sqlLogin.Password = "pw";
            sqlLogin.PersistPassword = true;
            sqlLogin.AddAdvancedOption("Application Name", "app");
            var windowsLogin = Connection("srv2", 0, "DOMAIN\\me");
            windowsLogin.Password = "secret";
            windowsLogin.PersistPassword = true;
            var group = Group(sqlLogin, windowsLogin);
            group.Name = "Both";
            return group;
        }

        [Fact]
        public void AGroupRoundTripsThroughTheStoredXml()
        {
            var populator = new RecordingPopulator();
            var utils = new UIConnectionInfoUtils(new ConnectionInfoReaderWriter(), populator);
            var original = TwoLogins();

            var group = utils.FromConnectionString(utils.ToConnectionString(original));

            Assert.Equal("Both", group.Name);
            // The type 1 login keeps its password through the round trip, but the type 0 login
            // comes back with a null password even though PersistPassword stays true.
            Assert.Equal(new[] { ("srv1", 1, "sa", "pw", true), ("srv2", 0, "DOMAIN\\me", null, true) },
                group.Select(c => (c.ServerName, c.AuthenticationType, c.UserName, c.Password, c.PersistPassword)));
            Assert.Equal(original.Select(c => c.ServerType), group.Select(c => c.ServerType));
            // The "Application Name" key comes back as "Application_Name". Ordering by name length
            // (8 for DATABASE, 16 for the other) fixes the order whatever order the options were
            // stored in.
            Assert.Equal(new[] { ("DATABASE", "master"), ("Application_Name", "app") }, group[0].AdvancedOptions.OrderBy(o => o.Name.Length));
            // Only the login whose password came back null is passed to the populator.
            Assert.Equal(new[] { "DOMAIN\\me" }, populator.Asked);
            // A null group gives a null string, and an empty string gives a null group rather than
            // an exception.
            Assert.Null(utils.ToConnectionString(null));
            Assert.Null(utils.FromConnectionString(""));
        }

        [Fact]
        public void ItsOwnParserReadsTheXmlWhenTheBuiltInReaderFails()
        {
            var writer = new UIConnectionInfoUtils(new ConnectionInfoReaderWriter(), new DoNothingPasswordPopulator());
            var utils = new UIConnectionInfoUtils(new FailingReader(), new DoNothingPasswordPopulator());
            var original = TwoLogins();

            var group = utils.FromConnectionString(writer.ToConnectionString(original));

            // The fallback parser keeps server and display name, authentication type, user name
            // and PersistPassword for both connections.
            Assert.Equal(new[] { ("srv1", "srv1", 1, "sa", true), ("srv2", "srv2", 0, "DOMAIN\\me", true) },
                group.Select(c => (c.ServerName, c.DisplayName, c.AuthenticationType, c.UserName, c.PersistPassword)));
            Assert.Equal(original.Select(c => c.ServerType), group.Select(c => c.ServerType));
            Assert.Contains(("Application_Name", "app"), group[0].AdvancedOptions);
            // The DATABASE option added by Group survives on the second connection as well as the
            // first.
            Assert.Contains(("DATABASE", "master"), group[1].AdvancedOptions);
        }

        [Fact]
        public void GroupsWithTheSameServersCompareEqual()
        {
            var comparer = new UIConnectionGroupInfoComparer();
            var ab = Group(Connection("a"), Connection("b"));
            var ba = Group(Connection("b"), Connection("a"));

            // The same servers in the other order compare equal with equal hashes; a group missing
            // one server, or null, does not.
            Assert.True(comparer.Equals(ab, ba));
            Assert.Equal(comparer.GetHashCode(ab), comparer.GetHashCode(ba));
            Assert.False(comparer.Equals(ab, Group(Connection("a"))));
            Assert.False(comparer.Equals(ab, null));
        }
    }
}
