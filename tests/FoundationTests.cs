using System;
using System.IO;
using System.Threading;
using System.Xml;
using sydeTix.Constants;
using sydeTix.EngineDefinitions;
using sydeTix.EventDispatchAndSink;
using sydeTix.galroLor;
using sydeTix.Localizer;
using sydeTix.StateMachine;
using Xunit;

namespace sydeTix.Tests
{
    public class FoundationTests : IDisposable
    {
        public class PingEvent : AbstractMobilityEngineEvent { }
        public class OtherEvent : AbstractMobilityEngineEvent { }

        private enum LinkState { Idle, Connecting, Done }

        private readonly string _dir = Path.Combine(Path.GetTempPath(), "FoundationTests_" + Guid.NewGuid().ToString("N"));
        private readonly ManualResetEvent _received = new ManualResetEvent(false);
        private IMobilityEngineEvent _receivedEvent;

        public FoundationTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            try { Directory.Delete(_dir, true); } catch (IOException) { }
        }

        private void OnEvent(IMobilityEngineEvent evt)
        {
            _receivedEvent = evt;
            _received.Set();
        }

        [Fact]
        public void DispatcherDeliversPublishedEventToItsSubscriber()
        {
            var handler = new MobilityEngineEventDelegate(OnEvent);
            MobilityEngineEventDispatcher.RegisterEvent(typeof(PingEvent), handler);
            try
            {
                var evt = new PingEvent { Name = "ping" };
                MobilityEngineEventDispatcher.DispatchEvent(evt);

                Assert.True(_received.WaitOne(5000));
                Assert.Same(evt, _receivedEvent);
            }
            finally
            {
                MobilityEngineEventDispatcher.UnregisterEvent(handler);
            }
        }

        [Fact]
        public void EngineEventForClientsReachesTheTranslatorSubscription()
        {
            // The event translator registers for IBaseEventArg; engine events it converts must reach it.
            var handler = new BaseEventDelegate(OnEvent);
            MobilityEngineEventDispatcher.RegisterEvent(typeof(IBaseEventArg), handler);
            try
            {
                var evt = new PluginPipeArg();
                MobilityEngineEventDispatcher.DispatchEvent(evt);

                Assert.True(_received.WaitOne(5000));
                Assert.Same(evt, _receivedEvent);
            }
            finally
            {
                MobilityEngineEventDispatcher.UnregisterEvent(handler);
            }
        }

        [Fact]
        public void ACallbackSentToATaskThatThrowsHandsTheExceptionToItsSender()
        {
            using (var context = new MobilityEngineSynchronizationContext())
            {
                Exception caught = null;
                var sender = new Thread(() =>
                {
                    try { context.Send(o => { throw new InvalidOperationException(); }, null); }
                    catch (Exception e) { caught = e; }
                }) { IsBackground = true };
                sender.Start();

                // the task's thread drains its queue and goes on; the sender must not wait for ever
                Assert.True(AdapterTests.WaitFor(() => { context.ProcessCallbacks(); return !sender.IsAlive; }, 3000));
                Assert.IsType<InvalidOperationException>(caught.InnerException);
            }
        }

        [Fact]
        public void StateMachineFollowsItsTransitionTableAndTimesOutAState()
        {
            var fsm = new FiniteStateMachine("FoundationTestsFsm", typeof(LinkState));
            fsm.AddTransition<PingEvent>(LinkState.Idle, LinkState.Connecting, e => true);
            fsm.SetTimeout(TimeSpan.FromMilliseconds(300), LinkState.Connecting, LinkState.Done, () => true);
            fsm.SyncStart();
            try
            {
                fsm.PostEvent(new OtherEvent());
                Thread.Sleep(300);
                Assert.Equal(LinkState.Idle, fsm.CurrentState);

                fsm.PostEvent(new PingEvent());
                fsm.WaitForState(LinkState.Connecting, 5000);
                Assert.Equal(LinkState.Connecting, fsm.CurrentState);

                fsm.WaitForState(LinkState.Done, 5000);
                Assert.Equal(LinkState.Done, fsm.CurrentState);
                fsm.WaitForExit(5000);
                Assert.False(fsm.IsAlive);
            }
            finally
            {
                fsm.Stop();
            }
        }

        [Fact]
        public void LocalizerReadsLocaleFileAndFallsBackToEnUs()
        {
            // The localizer looks for <path>\Resources-<locale>.xml (MONO_IOMAP=all maps the backslash).
            File.WriteAllText(Path.Combine(_dir, "Resources-de-DE.xml"),
                "<Resources><Resource ID=\"Hello\"><Value>Hallo</Value></Resource></Resources>");
            File.WriteAllText(Path.Combine(_dir, "Resources-en-US.xml"),
                "<Resources><Resource ID=\"Hello\"><Value>Hello</Value></Resource></Resources>");
            var localizer = new Localize(_dir);

            string value;
            Assert.True(localizer.GetResourceByID("de-DE", "Hello", out value));
            Assert.Equal("Hallo", value);
            Assert.True(localizer.GetResourceByID("fr-FR", "Hello", out value));
            Assert.Equal("Hello", value);
            Assert.False(localizer.GetResourceByID("de-DE", "Missing", out value));
        }

        [Fact]
        public void KeyCryptoGivesBackNonAsciiText()
        {
            Assert.Equal("Gr\u00fc\u00dfe", KeyCrypto.Decrypt(KeyCrypto.Encrypt("Gr\u00fc\u00dfe")));
        }

        [Fact]
        public void HttpClientPostsOnceWhenTheServerAnswersAnError()
        {
            int posts = 0;
            using (var server = new LocalWebServer(ctx => { Interlocked.Increment(ref posts); ctx.Response.StatusCode = 500; }))
            {
                string status, error, result;
                Assert.False(new HttpClient("test", new sydeTix.Logger.AppLog("TEST: ")).PostData(server.Url, "{}", out status, out error, out result));
                Thread.Sleep(500);
                Assert.Equal(1, posts);
            }
        }

        [Fact]
        public void XmlSignUtilVerifiesSignedDocumentAndRejectsAlteredOne()
        {
            string file = Path.Combine(_dir, "signed.xml");
            File.WriteAllText(file, "<Config><Server>a.example</Server></Config>");
            const string container = "sydeTix.FoundationTests";
            var util = new XmlSignUtil();

            util.Sign1(file, container);
            string publicKey = util.ExtractPublicKey(container);
            Assert.True(util.Verify(file, publicKey));

            var doc = new XmlDocument();
            doc.Load(file);
            doc.SelectSingleNode("/Config/Server").InnerText = "b.example";
            doc.Save(file);
            Assert.False(util.Verify(file, publicKey));
        }
    }
}
