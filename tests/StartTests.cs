/*
 * Starts the game from seeded saves and checks what the start shows: the ad and loading log lines,
 * the main frame texts, the player avatar's place, material, shadow and halo, and the camera's
 * target and aim. A second run swaps in an avatar prefab with its material manager cut out and
 * checks that the start still reaches the main frame without an exception.
 */
using System.IO;
using System.Text.RegularExpressions;
using Game;
using Knight.Core;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartBuildsTheWorldAndShowsTheMainFrame()
        {
            using (GameRun rRun = new GameRun())
            {
                // Saves are written before Start so that the start reads them; CoinCount 70 and
                // the bag count 3 come back below as the main frame's coin and rush item texts.
                rRun.Save("GameActor", "{\"ChosenSkinID\":1102,\"ChosenShandowID\":1201,\"ChosenHaloID\":1301,\"CoinCount\":70}");
                rRun.Save("GameBag", "{\"Items\":[{\"ItemID\":1401,\"Count\":3}]}");
                rRun.Start();

                Assert.Contains("[Ads] banner", rRun.Output);
                // "[Loading] hide" is 14 characters, so the substring ends right after its last
                // occurrence, and the assertion holds only if that line was logged at least once.
                Assert.EndsWith("[Loading] hide", rRun.Output.Substring(0, rRun.Output.LastIndexOf("[Loading] hide") + 14));
                MainFrameController rMain = rRun.View<MainFrameController>("KNMainFrame");
                Assert.Equal("70", rMain.MainFrame.PlayerCoin);
                Assert.Equal("3", rMain.MainFrame.RushItemCount);
                Assert.Equal("Bump Arena", rMain.MainFrame.GameName);
                Assert.True(rMain.MainFrame.IsDisplayGameStart);

                Actor rPlayer = rRun.Player;
                Assert.Equal(new Vector3(0, 0, -10), rPlayer.AvatarGo.transform.position);
                ActorMaterialManager rMaterials = rPlayer.AvatarGo.GetComponent<ActorMaterialManager>();
                Assert.Equal("mat_red", rMaterials.Renderer.material.name);
                Assert.Single(rPlayer.ShadowEffect);
                Assert.Equal("Shadow_01", rPlayer.ShadowEffect[0].name);
                Assert.Equal("Halo_01", rPlayer.HaloEffect[0].name);
                Assert.Equal(rPlayer.AvatarGo.transform, rPlayer.HaloEffect[0].GetComponent<TransformFollow>().Target);

                CameraController rCamera = Camera.main.GetComponent<CameraController>();
                Assert.Equal(rPlayer.AvatarGo, rCamera.CameraSettings.Target);
                // The vector from the camera to the avatar must be within one degree of the
                // camera's forward direction, so the camera is aimed at the player.
                Vector3 rToPlayer = rPlayer.AvatarGo.transform.position - Camera.main.transform.position;
                Assert.True(Vector3.Angle(Camera.main.transform.forward, rToPlayer) < 1f);
            }
            // An avatar without a material manager keeps its look and the start goes on.
            string sAvatar = "game/avatar/player.ab/Player.prefab";
            // Singleline lets .*? cross newlines, and the lazy match stops at the first ] followed
            // by two closing braces, which replaces the whole ActorMaterialManager entry with an
            // empty object.
            string sNoManager = Regex.Replace(File.ReadAllText(Path.Combine(GameRun.Root, "assets", sAvatar)), "\\{\\s*\"type\":\"ActorMaterialManager\".*?\\]\\s*\\}\\s*\\}", "{}", RegexOptions.Singleline);
            using (GameRun rRun = new GameRun(true, null, GameRun.ArenaAssetsWith(sAvatar, sNoManager)))
            {
                rRun.Save("GameActor", "{\"ChosenSkinID\":1102}");
                rRun.Start();
                Assert.Null(rRun.Player.AvatarGo.GetComponent<ActorMaterialManager>());
                Assert.NotNull(rRun.View<MainFrameController>("KNMainFrame"));
                Assert.DoesNotContain("[Exception]", rRun.Output);
            }
        }
    }
}
