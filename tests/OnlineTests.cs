/*
 * Covers the plug-in's online side: the user's rights request, the main-thread dispatcher,
 * power-user parsing, failed requests and per-saber permissions. Answers come from the fixture's
 * API file, which each test rewrites and restores to the sample data in finally.
 */
using System;
using BS_Utils.Gameplay;
using Game;
using SaberFactory;
using SaberFactory.APIResponses;
using SaberFactory.Serializable;
using Xunit;

namespace Tests
{
    [Collection("Game")]
    public class OnlineTests
    {
        private readonly GameFixture _game;

        public OnlineTests(GameFixture game)
        {
            _game = game;
        }

        [Fact]
        public void PluginAsksForRightsOffTheMainThreadAndGetsThemBackInAFrame()
        {
            // These values come from the request the plug-in made at start, which the fixture
            // waited for.
            Assert.True(Plugin.User.ApiSuccess);
            Assert.Equal(GetUserInfo.GetUserID(), Plugin.User.SteamID);
            Assert.False(Plugin.User.IsPoweruser);
            Assert.True(_game.Neon.HalosAllowed);
            Assert.False(_game.Neon.MaterialAllowed);
            Assert.False(_game.Neon.TrailEditAllowed);

            var runs = 0;
            // The action throws; its message shows in the output of the next frame.
            Dispatcher.RunOnMainThread(() => throw new InvalidOperationException("run " + ++runs));
            Assert.Contains("run 1", _game.Run("show"));
            // Two more frames with queued actions leave the counter at 1, so a thrown action is
            // run once and not run again.
            Dispatcher.RunOnMainThread(() => { });
            _game.Run("show");
            Dispatcher.RunOnMainThread(() => { });
            _game.Run("show");
            Assert.Equal(1, runs);
        }

        [Fact]
        public void OnlyPowerUserValueOneGrantsRightsAndFailuresDenyThem()
        {
            var userId = GetUserInfo.UserID;
            try
            {
                // Only the string "1" grants power-user rights; "true" does not. An ID missing
                // from the list still counts as a successful request without rights.
                _game.SetApiData("{ \"users\": { \"7\": \"1\", \"8\": \"true\" } }");
                GetUserInfo.UserID = "7";
                Assert.True(User.RequestUserPermissions().IsPoweruser);
                GetUserInfo.UserID = "8";
                Assert.False(User.RequestUserPermissions().IsPoweruser);
                GetUserInfo.UserID = "9";
                var unknown = User.RequestUserPermissions();
                Assert.True(unknown.ApiSuccess);
                Assert.False(unknown.IsPoweruser);

                // Nothing listens on port 1, so the request fails. The result still carries the ID
                // but no success and no rights, and the release query returns null.
                PluginConfig.Instance.ApiUrl = "http://127.0.0.1:1/";
                var failed = User.RequestUserPermissions();
                Assert.False(failed.ApiSuccess);
                Assert.False(failed.IsPoweruser);
                Assert.Equal("9", failed.SteamID);
                Assert.Null(SFEndpoint.GetNewestRelease());
            }
            finally
            {
                GetUserInfo.UserID = userId;
                PluginConfig.Instance.ApiUrl = GameFixture.ApiUrl;
                _game.SetApiData(_game.SampleApiData);
            }
        }

        [Fact]
        public void SaberPermissionsNeedNameAndAuthorAndAreTriedThreeTimes()
        {
            try
            {
                // The name matches but the author does not, so the entry does not apply to Neon.
                _game.SetApiData("{ \"saberPermissions\": [ { \"name\": \"Neon\", \"author\": \"Someone\", \"material_allowed\": \"1\" } ] }");
                SaberPermission.Fetch();
                Assert.False(_game.Neon.MaterialAllowed);

                // With a matching author the entry applies. Fields it does not give, like halos,
                // come out false.
                _game.SetApiData("{ \"saberPermissions\": [ { \"name\": \"Neon\", \"author\": \"Mia\", \"material_allowed\": \"1\" } ] }");
                SaberPermission.Fetch();
                Assert.True(_game.Neon.MaterialAllowed);
                Assert.False(_game.Neon.HalosAllowed);

                // When the data holds no permissions, Fetch asks three times and keeps Neon's last
                // permissions.
                _game.SetApiData("{}");
                var requests = ApiServer.Requests;
                SaberPermission.Fetch();
                Assert.Equal(requests + 3, ApiServer.Requests);
                Assert.True(_game.Neon.MaterialAllowed);
            }
            finally
            {
                _game.SetApiData(_game.SampleApiData);
                // Fetches again so the sample permissions are back for later tests.
                SaberPermission.Fetch();
            }
        }
    }
}
