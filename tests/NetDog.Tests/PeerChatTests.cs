using System;
using System.Collections.Concurrent;
using System.Threading;
using NetDog_Core;
using NetDog_Lib;
using Xunit;

namespace NetDog.Tests
{
    // peer chat: NetDogSendMessage -> NetDogMessageServer (TCP 25005) -> NetDogMessageClient.EventOnGet_Message
    public class PeerChatTests
    {
        [Fact]
        public void MessagesFromTwoSendersArriveWithTextAndIP()
        {
            BlockingCollection<Message> got = new BlockingCollection<Message>();
            // Subscribed before the server starts and before any send, so neither message can be
            // raised with no listener.
            NetDogMessageClient.EventOnGet_Message += (s, e) => got.Add((Message)s);
            new NetDogMessageServer().ThreedStart();

            new NetDogSendMessage().SendMessage("127.0.0.1", "alice", Global.Unicode.GetBytes("你好，网狗！"));
            Message first;
            // Waits at most ten seconds, so a lost message fails the test instead of blocking it.
            Assert.True(got.TryTake(out first, 10000));
            Assert.Equal("你好，网狗！", Global.Unicode.GetString(first.message));
            Assert.Equal("127.0.0.1", first.ip);

            new NetDogSendMessage().SendMessage("127.0.0.1", "bob", Global.Unicode.GetBytes("第二条消息"));
            Message second;
            Assert.True(got.TryTake(out second, 10000));
            Assert.Equal("第二条消息", Global.Unicode.GetString(second.message));

            // each message's connection is closed once it has been read
            Assert.True(SpinWait.SpinUntil(() => NetDogMessage_ServerMananger.Instance.Clients.Count == 0, 10000));
        }
    }
}
