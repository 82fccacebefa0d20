/*
 * A single ServerManager on the loopback address is shared by every test and loaded with users
 * from users.json in the output folder. Each NetDog_Client is built with NETDOG_SERVER naming its
 * host and is logged in from its ConnectServer callback. Replies are collected from events into
 * blocking collections, so each request can be awaited with a timeout before the next.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization.Formatters.Binary;
using NetDog_Core;
using NetDog_Lib;
using NetDogServer;
using Xunit;

namespace NetDog.Tests
{
    // log-in and what loads after it: NetDog_Client joined as NetDogLogin and MainWindow join it, against stubs/NetDogServer
    public class ServerTests
    {
        /// <summary>
        /// Created on the first read of Value and then reused by later tests.
        /// </summary>
        private static readonly Lazy<ServerManager> server = new Lazy<ServerManager>(() =>
            new ServerManager(IPAddress.Loopback, Path.Combine(AppContext.BaseDirectory, "users.json")));
        private static readonly object envLock = new object();

        private static NetDog_Client NewClient(string host)
        {
            // The variable is process-wide, so it is set and the client is constructed under one
            // lock; another test cannot change it between the two steps.
            lock (envLock)
            {
                Environment.SetEnvironmentVariable("NETDOG_SERVER", host);
                return new NetDog_Client();
            }
        }

        // NetDogLogin: ContentServer, then Login from ConnectServer; returns what EventOnLogin_Request said
        private static bool LogIn(NetDog_Client nc, string name, string pass)
        {
            BlockingCollection<bool> result = new BlockingCollection<bool>();
            // Both handlers go on before ContentServer, so a connection or reply raised during
            // that call still reaches them.
            nc.ConnectServer += (s, e) => nc.Login(name, pass);
            nc.EventOnLogin_Request += (s, e) => result.Add((bool)s);
            nc.ContentServer();
            bool ok;
            Assert.True(result.TryTake(out ok, 10000));
            return ok;
        }

        private static T Take<T>(BlockingCollection<object> c)
        {
            object o;
            Assert.True(c.TryTake(out o, 10000));
            // A reply may be a BinaryFormatter byte array, which is deserialised here, or the
            // object itself, which is cast directly.
            return (T)(o is byte[] ? new BinaryFormatter().Deserialize(new MemoryStream((byte[])o)) : o);
        }

        [Fact]
        public void LoginAcceptsRightPasswordAndRefusesWrongOne()
        {
            ServerManager s = server.Value;
            NetDog_Client right = NewClient("127.0.0.1");
            Assert.True(LogIn(right, "carol", "carol123"));
            Assert.True(right.IsLogin);

            NetDog_Client wrong = NewClient("127.0.0.1");
            Assert.False(LogIn(wrong, "carol", "bob123"));
            Assert.False(wrong.IsLogin);
            // An unknown user name is refused the same way as a wrong password.
            Assert.False(LogIn(NewClient("127.0.0.1"), "nobody", "x"));
        }

        [Fact]
        public void UnreachableServerEndsInCannotConnectServer()
        {
            NetDog_Client nc = NewClient("127.0.0.2");
            bool cannot = false;
            nc.CannotConnectServer += (s, e) => cannot = true;
            nc.ContentServer();
            // Checked straight after ContentServer returns, with no wait, so the failure event
            // must be raised before that call returns.
            Assert.True(cannot);
        }

        [Fact]
        public void ProfileFriendsGroupsStatsAndOnlineNoticeLoad()
        {
            ServerManager s = server.Value;
            NetDog_Client bob = NewClient("127.0.0.1");
            // Bob logs in first so he is online when Alice's friend list is fetched below.
            Assert.True(LogIn(bob, "bob", "bob123"));

            NetDog_Client alice = NewClient("127.0.0.1");
            BlockingCollection<object> got = new BlockingCollection<object>();
            // Every reply handler feeds one collection, and each request is awaited before the
            // next, so Take sees the replies in request order.
            alice.EventOnGetUserInfoBasic_Request += (o, e) => got.Add(o);
            alice.EventOnGetFriendList_Request += (o, e) => got.Add(o);
            alice.EventOnGetGroupInfo_Request += (o, e) => got.Add(o);
            alice.EventOnGetFriendStats_Request += (o, e) => got.Add(o);
            alice.EventOnUserOnline += (o, e) => got.Add(o);
            Assert.True(LogIn(alice, "alice", "alice123"));

            alice.getMyInfo();
            NetDog_UserInfo me = Take<NetDog_UserInfo>(got);
            Assert.Equal("alice", me.UserID);
            Assert.Equal("小爱", me.NickName);

            alice.getFirendList();
            List<NetDog_UserInfo_Basic> friends = Take<List<NetDog_UserInfo_Basic>>(got);
            Assert.Equal(new[] { "bob", "carol" }, friends.Select(f => f.UserID));
            Assert.True(friends[0].IsOnline);
            Assert.Equal("127.0.0.1", friends[0].userip);
            Assert.Equal("阿波", friends[0].NickName);

            alice.getGroupInfo();
            List<NetDog_Group> groups = Take<List<NetDog_Group>>(got);
            Assert.Equal(new[] { "网狗开发组", "08级软件1班" }, groups.Select(g => g.GroupName));
            Assert.Equal(new[] { "alice", "bob" }, groups[0].Members);

            // Asking for bob and "nobody" yields a single entry, Bob's, with his IP.
            alice.GetFriendStats(new[] { "bob", "nobody" });
            List<Friend_stats> stats = Take<List<Friend_stats>>(got);
            Assert.Equal("bob", Assert.Single(stats).userID);
            Assert.Equal("127.0.0.1", stats[0].ip);

            NetDog_Client carol = NewClient("127.0.0.1");
            Assert.True(LogIn(carol, "carol", "carol123"));
            // Carol's log-in raises Alice's online notice, an array of the user ID and the IP.
            Assert.Equal(new[] { "carol", "127.0.0.1" }, Take<string[]>(got));
        }
    }
}
