/*
 * Drives whole-game behaviour through GameRun and the TSingleton instances it sets up: progress
 * kept across two runs that share one save folder, table loading from the bundle or from a folder
 * named in GameConfig.txt, message serialization round trips and server time sync against a local
 * time server, count formatting, a hand-built binary table read by RofTable, and bag stacking.
 * Row, Table and BigEndian assemble the table bytes. Fill and Describe seed and compare messages
 * by reflection. Environment variables set here are process-wide, so they stay set for any later
 * code in the same process.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Game;
using Game.Net;
using Knight.Core;
using Knight.Framework;
using Knight.Framework.Net;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class SystemTests
    {
        [Fact]
        public void ProgressSurvivesARestart()
        {
            string sSaveDir;
            using (GameRun rRun = new GameRun())
            {
                // The folder is kept so that the second run can start from what this run saved.
                sSaveDir = rRun.SaveDir;
                rRun.Start();
                // These inputs feed the checks after the restart: level 1002, received day 1 and a
                // coin text of 50.
                rRun.Run("key D");
                rRun.Wait(1f);
                rRun.Run("click KNMainFrame OnBtnSignIn_Clicked");
                rRun.Wait(0.5f);
                rRun.Run("click KNSignIn OnBtnReceived_Clicked");
                rRun.Wait(0.5f);
                TSingleton<Account>.Instance.AddBagItem(1102, 1);
                TSingleton<Account>.Instance.GameActor.Value.ChosenSkinID = 1102;
                // The skin choice lives in GameActor and is written only by this explicit Save,
                // while the bag change goes through AddBagItem.
                TSingleton<Account>.Instance.GameActor.Save();
            }
            using (GameRun rRun = new GameRun(true, sSaveDir))
            {
                rRun.Start();
                Assert.Equal(1002, TSingleton<GameLevelManager>.Instance.GetCurLevelInfo().ID);
                Assert.Equal(1, TSingleton<Account>.Instance.GameSignIn.Value.CurReceivedDay);
                Assert.Contains(TSingleton<Account>.Instance.GameBag.Value.Items, rItem => rItem.ItemID == 1102 && rItem.Count == 1);
                Assert.Equal("50", rRun.View<MainFrameController>("KNMainFrame").MainFrame.PlayerCoin);
                Assert.Equal("mat_red", rRun.Player.AvatarGo.GetComponent<ActorMaterialManager>().Renderer.material.name);
            }
        }

        [Fact]
        public void TablesLoadFromTheBundleOrFromTheConfiguredFolder()
        {
            using (GameRun rRun = new GameRun(false))
            {
                rRun.Start();
                Assert.DoesNotContain("Cannot find rof asset", rRun.Output);
                // Every RofManager property marked with ROFPathAttribute counts as a table and
                // must hold a loaded value after the start.
                foreach (PropertyInfo rTable in typeof(RofManager).GetProperties().Where(rProp => rProp.IsDefined(typeof(ROFPathAttribute))))
                {
                    Assert.NotNull(rTable.GetValue(TSingleton<RofManager>.Instance));
                }
                Assert.Equal("Bump Arena", LocalizationManager.Instance.GetMultiLanguage(62));
                // Id 1001 is expected to come back as its own digits.
                Assert.Equal("1001", LocalizationManager.Instance.GetMultiLanguage(1001));
            }

            // A Windows player with GameConfig.txt beside its data folder reads the tables from that
            // folder; the bundle is not needed.
            string sAssets = GameRun.NewDir();
            string sTables = GameRun.NewDir();
            // GameConfig.txt is placed in the parent of Game_Data, and the JSON it holds points at
            // a loose copy of the bundle's table files.
            string sData = Directory.CreateDirectory(Path.Combine(GameRun.NewDir(), "Game_Data")).FullName;
            foreach (string sFile in Directory.GetFiles(Path.Combine(GameRun.Root, "assets/game/rofconfig.ab")))
            {
                File.Copy(sFile, Path.Combine(sTables, Path.GetFileName(sFile)));
            }
            File.WriteAllText(Path.Combine(sData, "../GameConfig.txt"), "{\"GameConfig\":\"" + sTables + "\"}");
            // sAssets is a fresh empty folder, so the run has no bundle, and tables can only come
            // from the configured folder.
            using (GameRun rRun = new GameRun(false, null, sAssets))
            {
                Environment.SetEnvironmentVariable("GAME_DATA_PATH", sData);
                Environment.SetEnvironmentVariable("GAME_PLATFORM", "WindowsPlayer");
                // The variables are set before the boot so that the boot reads them.
                Host0();
                Assert.Equal(3, TSingleton<RofManager>.Instance.RofGameStageTable.RowNum);
                Assert.Equal("Red Skin", TSingleton<RofManager>.Instance.RofItemTable.GetDataByID(1102).Name);
            }

            // Any other platform ignores GameConfig.txt and, with no bundle, has no tables.
            using (GameRun rRun = new GameRun(false, null, sAssets))
            {
                Environment.SetEnvironmentVariable("GAME_DATA_PATH", sData);
                Host0();
                Assert.Null(TSingleton<RofManager>.Instance.RofGameStageTable);
                Assert.Contains("Cannot find asset bundle game/rofconfig.ab", rRun.Output);
            }
        }

        [Fact]
        public void MessagesRoundTripAndServerTimeSyncs()
        {
            foreach (Type rType in typeof(CommonN64).Assembly.GetTypes().Where(rType => typeof(INetMessage).IsAssignableFrom(rType)))
            {
                // Each message type is filled with non-default values, written into a 4096-byte
                // buffer, and read back into a fresh instance; the reader must consume exactly the
                // bytes written and every field must describe the same.
                INetMessage rMessage = (INetMessage)Fill(Activator.CreateInstance(rType));
                byte[] rBuffer = new byte[4096];
                int nWritten = 0;
                rMessage.Serialize(rBuffer, rBuffer.Length, ref nWritten);
                INetMessage rDecoded = (INetMessage)Activator.CreateInstance(rType);
                int nRead = 0;
                rDecoded.Deserialize(rBuffer, nWritten, ref nRead);
                Assert.Equal(nWritten, nRead);
                Assert.Equal(Describe(rMessage), Describe(rDecoded));
            }

            GameServer.TimeServer rServer = new GameServer.TimeServer();
            // Start returns the port the server listens on, and that port is fed to the client
            // through the server list JSON.
            int nPort = rServer.Start();
            try
            {
                using (GameRun rRun = new GameRun())
                {
                    rRun.Start();
                    TSingleton<ServerList>.Instance.Initialize("[{\"ID\":1,\"Name\":\"local\",\"IP\":\"127.0.0.1\",\"Port\":" + nPort + "}]");
                    Assert.Equal(nPort, TSingleton<ServerList>.Instance.Servers[0].Port);
                    TimeManager.Instance.Initialize();
                    // Up to 300 frames with a 5 ms sleep each give the reply about 1.5 seconds of
                    // sleep time to arrive; a ServerTime of zero means not yet synced.
                    for (int i = 0; i < 300 && TimeManager.Instance.ServerTime == 0; i++)
                    {
                        System.Threading.Thread.Sleep(5);
                        Engine.Step(Example.Host.FrameTime);
                        TimeManager.Instance.Update();
                    }
                    double fSynced = TimeManager.Instance.ServerTime;
                    // The synced time must be within two seconds of the local UTC clock in Unix
                    // seconds.
                    Assert.InRange(fSynced, DateTimeOffset.UtcNow.ToUnixTimeSeconds() - 2, DateTimeOffset.UtcNow.ToUnixTimeSeconds() + 2);
                    for (int i = 0; i < 30; i++)
                    {
                        Engine.Step(Example.Host.FrameTime);
                        TimeManager.Instance.Update();
                    }
                    // Thirty engine steps must move ServerTime forward by 0.9 to 1.1 seconds.
                    Assert.InRange(TimeManager.Instance.ServerTime - fSynced, 0.9, 1.1);
                }
            }
            finally
            {
                // The server is stopped even when an assertion above fails.
                rServer.Stop();
            }
        }

        [Fact]
        public void CountsFormatAndVectorsParse()
        {
            // 123456789 over the unit of 10^8 gives 1.23; 56789 over 10^4 is 5.6789, shown as
            // 5.68, so the value is rounded rather than cut; 9999 is below 10^4 and stays plain.
            Assert.Equal("1.23亿", LogicUtilTool.ToCountString(123456789));
            Assert.Equal("5.68万", LogicUtilTool.ToCountString(56789));
            Assert.Equal("9999", LogicUtilTool.ToCountString(9999));
            Assert.Equal(new Vector3(1.5f, 2f, -3f), LogicUtilTool.GetV3ByString("[1.5,2,-3]"));
        }

        [Fact]
        public void RofTableReadsRowsByIdAndByFileOrder()
        {
            byte[] rTable = Table(new[] { "ID", "Name" }, Row(7, "北京"), Row(3, "Paris"));
            RofTable<RofCityNamesRow> rRows = new RofTable<RofCityNamesRow>(rTable);
            Assert.Equal(2, rRows.RowNum);
            Assert.Equal(2, rRows.ColNum);
            Assert.Equal("北京", rRows.GetDataByID(7).Name);
            // Row indexes follow file order, not IDs: row 1 is the second row written, whose ID is
            // 3. Row 2 is past the end and ID 5 is absent, so both give null.
            Assert.Equal(3, rRows.GetDataByRow(1).ID);
            Assert.Null(rRows.GetDataByID(5));
            Assert.Null(rRows.GetDataByRow(2));
        }

        [Fact]
        public void BagStacksItemsAndRushItemsNeverGoNegative()
        {
            using (GameRun rRun = new GameRun())
            {
                rRun.Start();
                Account rAccount = TSingleton<Account>.Instance;
                // Consuming from a bag that has none leaves the count at 0.
                rAccount.ConsumeRushItem(1);
                Assert.Equal(0, rAccount.GetRushItemCount());
                rAccount.AddBagItem(Constant.RushItemID, 2);
                rAccount.AddBagItem(Constant.RushItemID, 1);
                Assert.Equal(3, rAccount.GetRushItemCount());
                // Consuming 5 from 3 clamps the count at 0, and the saved bag still keeps the
                // entry with Count 0.
                rAccount.ConsumeRushItem(5);
                Assert.Equal(0, rAccount.GetRushItemCount());
                Assert.Contains("\"Count\":0", rRun.Saved("GameBag"));
            }
        }

        /// <summary>
        /// Boots Example.Host directly instead of calling GameRun.Start, then lets one second of
        /// game time pass.
        /// </summary>
        private static void Host0()
        {
            Example.Host.Boot();
            Example.Host.Wait(1f);
        }

        /// <summary>
        /// Writes a row as a big-endian ID, the big-endian byte length of the name, and its UTF-8
        /// bytes; Row(3, "Paris") is 00 00 00 03, 00 00 00 05 and then five bytes. The length is
        /// taken after encoding because a non-ASCII name can take three bytes per character.
        /// </summary>
        private static byte[] Row(int nID, string sName)
        {
            byte[] rName = Encoding.UTF8.GetBytes(sName);
            return BigEndian(nID).Concat(BigEndian(rName.Length)).Concat(rName).ToArray();
        }

        /// <summary>
        /// Layout: 64 zero bytes, then the row count and the column count in big-endian; each
        /// column follows as one length byte, its ASCII name and two zero bytes (so "ID" is 02 'I'
        /// 'D' 00 00), and the row bytes come last.
        /// </summary>
        private static byte[] Table(string[] rColumns, params byte[][] rRows)
        {
            byte[] rHead = new byte[64].Concat(BigEndian(rRows.Length)).Concat(BigEndian(rColumns.Length)).ToArray();
            byte[] rCols = rColumns.SelectMany(sCol => new[] { (byte)sCol.Length }.Concat(Encoding.ASCII.GetBytes(sCol)).Concat(new byte[2])).ToArray();
            return rHead.Concat(rCols).Concat(rRows.SelectMany(rRow => rRow)).ToArray();
        }

        private static byte[] BigEndian(int nValue)
        {
            // Most significant byte first: 300 becomes 00 00 01 2C.
            return new[] { (byte)(nValue >> 24), (byte)(nValue >> 16), (byte)(nValue >> 8), (byte)nValue };
        }

        /// <summary>
        /// Gives every public field a value that is not its default, lists with two entries.
        /// </summary>
        private static object Fill(object rMessage)
        {
            // The seed is raised before each field is used, so the first field gets 2 and no two
            // fields get the same value; a field read into the wrong place then shows up in
            // Describe.
            int nSeed = 1;
            foreach (FieldInfo rField in rMessage.GetType().GetFields())
            {
                Type rType = rField.FieldType;
                nSeed++;
                object rValue;
                // The prefix is non-ASCII, so strings must survive a multi-byte encoding.
                if (rType == typeof(string)) rValue = "名字" + nSeed;
                else if (rType == typeof(bool)) rValue = true;
                else if (rType == typeof(float)) rValue = -1.25f * nSeed;
                else if (rType == typeof(double)) rValue = 2.5e10 * nSeed;
                else if (rType.IsPrimitive) rValue = Convert.ChangeType(rType == typeof(byte) ? 200 + nSeed : rType.Name.StartsWith("U") ? 4000000000L % (long)Math.Pow(2, 8 * System.Runtime.InteropServices.Marshal.SizeOf(rType) - 1) + nSeed : -100 - nSeed, rType);
                else
                {
                    // Any other field is taken to be a list that the constructor already created;
                    // it gets two entries, each filled in the same way.
                    IList rList = (IList)rField.GetValue(rMessage);
                    Type rItem = rType.GetGenericArguments()[0];
                    rList.Add(Fill(Activator.CreateInstance(rItem)));
                    rList.Add(Fill(Activator.CreateInstance(rItem)));
                    continue;
                }
                rField.SetValue(rMessage, rValue);
            }
            return rMessage;
        }

        /// <summary>
        /// Joins field values with ";" and nested list entries with "|", recursing into each entry.
        /// The invariant culture keeps number text the same on every machine.
        /// </summary>
        private static string Describe(object rMessage)
        {
            return string.Join(";", rMessage.GetType().GetFields().Select(rField =>
            {
                object rValue = rField.GetValue(rMessage);
                return rValue is IList rList ? string.Join("|", rList.Cast<object>().Select(Describe)) : Convert.ToString(rValue, System.Globalization.CultureInfo.InvariantCulture);
            }));
        }
    }
}
