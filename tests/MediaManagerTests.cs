using System;
using System.Collections.Generic;
using sydeTix.Constants;
using sydeTix.GenericMediaHandler;
using sydeTix.MobilityServiceMediaManager;
using Xunit;

namespace sydeTix.Tests
{
    /// <summary>
    /// The engine's media manager on a profile that supports WiFi, Ethernet, mobile broadband and
    /// DSL. Mobile broadband needs TWWA.dll, which is not here.
    /// </summary>
    [Collection("ActiveProfile")]
    public class MediaManagerTests : IDisposable
    {
        private const string EngineXml =
            "<Engine><NetworkDirectory /><PolicyList /><Platforms><Windows /></Platforms>" +
            "<Connectivity><SupportedMedia><WiFi /><Ethernet /><MobileBroadband /><DSL><ServiceName>ExampleISP</ServiceName></DSL></SupportedMedia>" +
            "<AutoConnect /><NetworkDetection /></Connectivity>" +
            "<Authentication /><TokenAuthentication Enabled=\"no\" /><sydeTixServerInterface /><Filters /></Engine>";

        private static readonly EnumMediaType[] Started = { EnumMediaType.WiFi, EnumMediaType.Ethernet, EnumMediaType.DSL };

        private readonly EngineProfile _profile = new EngineProfile(EngineXml);

        public void Dispose()
        {
            _profile.Dispose();
        }

        private List<EnumMediaType> Media<T>() where T : MSMediaManagerEvent
        {
            List<EnumMediaType> media = _profile.Events<T>().ConvertAll(e => e.Media);
            media.Sort();
            return media;
        }

        private List<EnumMediaType> HandlerMedia<T>() where T : MediaHandlerEvent
        {
            List<EnumMediaType> media = _profile.Events<T>().ConvertAll(e => e.Media);
            media.Sort();
            return media;
        }

        [Fact]
        public void MediaManagerStartsEachSupportedMediaHandlerOnItsThreadAndStopsThem()
        {
            IMSMediaManager manager = MSMediaManager.GetInstance;
            Assert.True(manager.Initialize());
            try
            {
                // Each handler starts on a thread of its own; mobile broadband does not initialize here
                Assert.True(AdapterTests.WaitFor(() => 3 == _profile.Events<MSMediaHandlerStartedEvent>().Count, 30000));
                Assert.Equal(Started, Media<MSMediaHandlerInitializedEvent>().ToArray());
                Assert.Equal(Started, Media<MSMediaHandlerStartedEvent>().ToArray());
                foreach (EnumMediaType media in Started)
                {
                    Assert.Equal(EnumMediaHandlerState.Initialized, manager.GetMediaHandlerState(media));
                }
                Assert.Equal(EnumMediaHandlerState.Failed, manager.GetMediaHandlerState(EnumMediaType.MobileData));
            }
            finally
            {
                // Returns once every handler has been shut down and uninitialized, each on a thread of its own
                manager.UnInitialize(true);
            }
            // The handlers report their shutdown and uninitialization themselves
            Assert.True(AdapterTests.WaitFor(() => 3 == _profile.Events<MediaHandlerUnInitializedEvent>().Count));
            Assert.Equal(Started, HandlerMedia<MediaHandlerShutdownEvent>().ToArray());
            Assert.Equal(Started, HandlerMedia<MediaHandlerUnInitializedEvent>().ToArray());
            Assert.Equal(EnumMediaHandlerState.Failed, manager.GetMediaHandlerState(EnumMediaType.DSL));
        }
    }
}
