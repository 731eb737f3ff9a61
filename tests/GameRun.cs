// Test start: boots the game from Init through the host example, each run with its own save folder,
// on an arena stage (road, spawn points, waypoints) that the tests give as their own input.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Example;
using Game;
using Game.Core;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    public sealed class GameRun : IDisposable
    {
        public static readonly string Root = FindRoot();

        /// <summary>
        /// Player born at (0,0,-10); rivals at (12,0,0), (-12,0,0), (0,0,12); five waypoints of
        /// radius 8; a 40 x 40 road on layer Road with its top at y = 0.
        /// </summary>
        public static readonly string ArenaStage = @"{""name"":""Arena"",""components"":[],""children"":[
 {""name"":""Platform_Config"",""components"":[],""children"":[
  {""name"":""MainBorn"",""components"":[],""children"":[{""name"":""Sphere"",""position"":[0,0,-10],""components"":[],""children"":[]}]},
  {""name"":""NPCBorn"",""components"":[],""children"":[
   {""name"":""N1"",""position"":[12,0,0],""components"":[],""children"":[]},
   {""name"":""N2"",""position"":[-12,0,0],""components"":[],""children"":[]},
   {""name"":""N3"",""position"":[0,0,12],""components"":[],""children"":[]}]},
  {""name"":""AIPath"",""components"":[],""children"":[" + Node(0, 0) + "," + Node(12, 0) + "," + Node(-12, 0) + "," + Node(0, 12) + "," + Node(0, -12) + @"]}]},
 {""name"":""Road"",""layer"":8,""components"":[{""type"":""BoxCollider"",""fields"":{""center"":{""x"":0,""y"":-0.5,""z"":0},""size"":{""x"":40,""y"":1,""z"":40}}}],""children"":[]}]}";

        private static readonly Lazy<string> sArenaAssets = new Lazy<string>(MakeArenaAssets);
        private readonly StringWriter mOutput = new StringWriter();
        private readonly TextWriter mOldOut;

        public readonly string SaveDir;

        public GameRun(bool bArena = true, string sSaveDir = null, string sAssetsDir = null)
        {
            SaveDir = sSaveDir ?? NewDir();
            Environment.SetEnvironmentVariable("GAME_SAVE", SaveDir);
            Environment.SetEnvironmentVariable("GAME_ASSETS", sAssetsDir ?? (bArena ? sArenaAssets.Value : Path.Combine(Root, "assets")));
            Environment.SetEnvironmentVariable("GAME_PLATFORM", null);
            Environment.SetEnvironmentVariable("GAME_DATA_PATH", null);
            mOldOut = Console.Out;
            Console.SetOut(mOutput);
        }

        public string Output
        {
            get { return mOutput.ToString(); }
        }

        public GameMode_World Mode
        {
            get { return World.Instance.GameMode; }
        }

        public Actor Player
        {
            get { return Mode.MainPlayer; }
        }

        /// <summary>
        /// Boots from Init and lets the start run for the given game time.
        /// </summary>
        public GameRun Start(float fSeconds = 2f)
        {
            Host.Boot();
            Host.Wait(fSeconds);
            return this;
        }

        public void Run(string sCommand)
        {
            Host.Execute(sCommand);
        }

        public void Wait(float fSeconds)
        {
            Host.Wait(fSeconds);
        }

        /// <summary>
        /// The controller of an open view, or null.
        /// </summary>
        public T View<T>(string sViewName) where T : class
        {
            View rView = Host.FindView(sViewName);
            return rView == null ? null : rView.Controller as T;
        }

        public bool IsOpen(string sViewName)
        {
            return Host.FindView(sViewName) != null;
        }

        /// <summary>
        /// What the host's show command prints.
        /// </summary>
        public string Shown()
        {
            StringWriter rWriter = new StringWriter();
            Host.Show(rWriter);
            return rWriter.ToString();
        }

        /// <summary>
        /// Writes a save table before the start, as an earlier run would have left it.
        /// </summary>
        public void Save(string sTable, string sJson)
        {
            File.WriteAllText(Path.Combine(SaveDir, sTable + ".json"), sJson);
        }

        public string Saved(string sTable)
        {
            return File.ReadAllText(Path.Combine(SaveDir, sTable + ".json"));
        }

        /// <summary>
        /// Starts a round from the start button and waits through Ready and Go.
        /// </summary>
        public void StartRound()
        {
            Run("click KNMainFrame OnBtnStart_Clicked");
            Wait(2.6f);
            Assert.Equal(GameStageState.GameStarting, Mode.StageState);
        }

        public Actor[] Rivals()
        {
            return Mode.Players.Where(rActor => rActor != Player).ToArray();
        }

        /// <summary>
        /// Reads a field or property by name, also a non-public one.
        /// </summary>
        public static object Get(object rTarget, string sName)
        {
            Type rType = rTarget.GetType();
            const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
            for (; rType != null; rType = rType.BaseType)
            {
                FieldInfo rField = rType.GetField(sName, Flags);
                if (rField != null)
                {
                    return rField.GetValue(rTarget);
                }
                PropertyInfo rProp = rType.GetProperty(sName, Flags);
                if (rProp != null)
                {
                    return rProp.GetValue(rTarget);
                }
            }
            throw new MissingMemberException(sName);
        }

        public static string NewDir()
        {
            string sDir = Path.Combine(Path.GetTempPath(), "gametest-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(sDir);
            return sDir;
        }

        public void Dispose()
        {
            Console.SetOut(mOldOut);
            Environment.SetEnvironmentVariable("GAME_PLATFORM", null);
            Environment.SetEnvironmentVariable("GAME_DATA_PATH", null);
        }

        /// <summary>
        /// A copy of the arena assets with one file's text replaced.
        /// </summary>
        public static string ArenaAssetsWith(string sFile, string sText)
        {
            string sDir = MakeArenaAssets();
            File.WriteAllText(Path.Combine(sDir, sFile), sText);
            return sDir;
        }

        private static string Node(int nX, int nZ)
        {
            return "{\"name\":\"P" + nX + "_" + nZ + "\",\"position\":[" + nX + ",0," + nZ + "],\"components\":[{\"type\":\"SphereCollider\",\"fields\":{\"radius\":8}}],\"children\":[]}";
        }

        private static string MakeArenaAssets()
        {
            string sDir = NewDir();
            string sSource = Path.Combine(Root, "assets");
            foreach (string sFile in Directory.GetFiles(sSource, "*", SearchOption.AllDirectories))
            {
                string sTarget = Path.Combine(sDir, Path.GetRelativePath(sSource, sFile));
                Directory.CreateDirectory(Path.GetDirectoryName(sTarget));
                bool bStage = sFile.Contains("stage" + Path.DirectorySeparatorChar + "stage");
                if (bStage)
                {
                    File.WriteAllText(sTarget, ArenaStage);
                }
                else
                {
                    File.Copy(sFile, sTarget);
                }
            }
            return sDir;
        }

        private static string FindRoot()
        {
            string sDir = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(sDir, "Game.sln")))
            {
                sDir = Path.GetDirectoryName(sDir);
            }
            return sDir;
        }
    }
}
