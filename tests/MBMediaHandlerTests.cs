using System;
using System.Collections.Generic;
using sydeTix.BasicStructs;
using sydeTix.Constants;
using sydeTix.EngineDefinitions;
using sydeTix.GenericMediaHandler;
using sydeTix.MBMediaHandler;
using sydeTix.MobilityService.Events;
using sydeTix.NetworkStructs;
using Xunit;

namespace sydeTix.Tests
{
    /// <summary>
    /// The mobile broadband media handler on a profile that ranks networks: media MobileData scores
    /// 70 (weight 0.4), signal bands 0-49 and 50-100 score 20 and 80 with 2 and 5 bars (weight 0.2),
    /// a network without history 10 (weight 0.3) and an unknown provider 30 (weight 0.1). Modems
    /// are TWWA.dll's, which is not here.
    /// </summary>
    [Collection("ActiveProfile")]
    public class MBMediaHandlerTests : IDisposable
    {
        private const string EngineXml =
            "<Engine><NetworkDirectory /><PolicyList /><Platforms><Windows /></Platforms>" +
            "<Connectivity><SupportedMedia><MobileBroadband /></SupportedMedia><AutoConnect />" +
            "<NetworkDetection><NetworkRanking Enabled=\"yes\"><ContributorList>" +
            "<MediaType Weight=\"0.4\"><MediaList><Media Type=\"MobileData\" Score=\"70\" /></MediaList></MediaType>" +
            "<SignalStrength Weight=\"0.2\"><SignalStrengthBars><Bar Min=\"0\" Max=\"49\" Score=\"20\">2</Bar>" +
            "<Bar Min=\"50\" Max=\"100\" Score=\"80\">5</Bar></SignalStrengthBars></SignalStrength>" +
            "<ConnectionHistory Weight=\"0.3\"><InitialScore>10</InitialScore><Success>5</Success><Failure>20</Failure></ConnectionHistory>" +
            "<ProvisionerType Weight=\"0.1\"><ProvisionerList><Provisioner Name=\"Personal\" Score=\"40\" />" +
            "<Provisioner Name=\"Unknown\" Score=\"30\" /></ProvisionerList></ProvisionerType>" +
            "</ContributorList></NetworkRanking></NetworkDetection></Connectivity>" +
            "<Authentication /><TokenAuthentication Enabled=\"no\" /><sydeTixServerInterface /><Filters /></Engine>";

        private readonly EngineProfile _profile = new EngineProfile(EngineXml);

        public void Dispose()
        {
            _profile.Dispose();
        }

        [Fact]
        public void MBMediaHandlerStopsAtTWWAAndTheCollectorScoresTheModemsNetworks()
        {
            // Without TWWA.dll the mobile broadband system does not start, and neither does the handler
            MBMediaHandler.MBMediaHandler handler = new MBMediaHandler.MBMediaHandler();
            Assert.False(handler.Initialize());
            Assert.Equal(EnumMediaHandlerState.UnInitialized, handler.GetMediaHandlerState());
            Assert.DoesNotContain(_profile.Events<MediaHandlerEvent>(), e => e is MediaHandlerInitializedEvent);

            // The networks an MB adapter reports are scored and announced as the manager hands them on
            AdapterId modem = new AdapterId(Guid.NewGuid());
            List<MBNetwork> networks = new List<MBNetwork>();
            foreach (int strength in new[] { 30, 75 })
            {
                MBNetwork network = new MBNetwork();
                network.NetworkName = "Carrier " + strength;
                network.NetworkNumber = "31041" + strength;
                network.DeviceID = modem;
                network.SignalStrength = strength;
                networks.Add(network);
            }
            new MBNetworkCollector().CollectMBNetworks(networks);

            Assert.True(AdapterTests.WaitFor(() => _profile.Events<MBNetworksEvent>().Exists(e => null != e.OpenMobileNetworks)));
            List<OpenMobileNetwork> scored = _profile.Events<MBNetworksEvent>().Find(e => null != e.OpenMobileNetworks).OpenMobileNetworks;
            Assert.Equal(new[] { "Carrier 30", "Carrier 75" }, scored.ConvertAll(n => n.NetworkName).ToArray());
            Assert.All(scored, n => Assert.Equal(0.4 * 70, n.MediaTypeScore, 3));
            Assert.Equal(new[] { 2, 5 }, scored.ConvertAll(n => n.SignalStrengthBars).ToArray());
            Assert.Equal(0.2 * 80, scored[1].SignalStrengthScore, 3);
            Assert.All(scored, n => Assert.Equal(0.3 * 10, n.HistoryScore, 3));
            Assert.All(scored, n => Assert.Equal(EnumProviderType.UNKNOWN, n.NetworkProvider));
            Assert.All(scored, n => Assert.Equal(0.1 * 30, n.ProvTypeScore, 3));
            Assert.True(AdapterTests.WaitFor(() => _profile.Events<MediaHandlerNetworksAvailableEvent>().Exists(e => EnumMediaType.MobileData == e.Media && 2 == e.NetworkCount)));
        }
    }
}
