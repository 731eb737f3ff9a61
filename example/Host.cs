// Host example: does Unity's part for the game and no more. It makes the boot objects, steps the
// engine stand-in's frame loop and reads commands from standard input between frames.
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using Game.Core;
using Knight.Core;
using Knight.Framework;
using UnityEngine;

namespace Example
{
    /// <summary>
    /// Boots the game from Init the way a Unity scene would, and runs the host commands:
    /// wait, click, touch, key, notify, show and quit.
    /// </summary>
    public static class Host
    {
        /// <summary>
        /// Init caps the frame rate at 30, so the host steps 30 frames a second of game time.
        /// </summary>
        public const float FrameTime = 1f / 30f;

        /// <summary>
        /// A fresh world with the main camera and the object holding Game.Init, as the boot scene has.
        /// </summary>
        public static void Boot()
        {
            Engine.Reset();
            SingletonRegistry.Reset();
            GameObject rCameraGo = new GameObject("Main Camera");
            rCameraGo.tag = "MainCamera";
            rCameraGo.AddComponent<Camera>();
            GameObject rInitGo = new GameObject("Init");
            rInitGo.AddComponent(typeof(Game.Account).Assembly.GetType("Game.Init"));
        }

        /// <summary>
        /// Steps the frame loop for the given game time, stopping early once the program quits.
        /// </summary>
        public static void Wait(float fSeconds)
        {
            int nFrames = Math.Max(1, (int)Math.Round(fSeconds / FrameTime));
            for (int i = 0; i < nFrames && !Engine.IsQuit; i++)
            {
                Engine.Step(FrameTime);
            }
        }

        /// <summary>
        /// The open view with this name, or null.
        /// </summary>
        public static View FindView(string sViewName)
        {
            foreach (View rView in TSingleton<ViewManager>.Instance.OpenViews)
            {
                if (rView.ViewName == sViewName)
                {
                    return rView;
                }
            }
            return null;
        }

        /// <summary>
        /// Runs one command line; false once the program should end.
        /// </summary>
        public static bool Execute(string sLine)
        {
            string[] rWords = sLine.Trim().Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            if (rWords.Length == 0 || rWords[0].StartsWith("#"))
            {
                return !Engine.IsQuit;
            }
            Console.WriteLine("> " + sLine.Trim());
            switch (rWords[0])
            {
                case "wait":
                    Wait(float.Parse(rWords[1], System.Globalization.CultureInfo.InvariantCulture));
                    break;
                case "click":
                    View rView = FindView(rWords[1]);
                    if (rView == null)
                    {
                        Console.WriteLine("no open view " + rWords[1]);
                        break;
                    }
                    rView.CallHandler(rWords[2], rWords.Length > 3 ? int.Parse(rWords[3]) : -1);
                    Engine.Step(FrameTime);
                    break;
                case "touch":
                    TouchPhase ePhase = (TouchPhase)Enum.Parse(typeof(TouchPhase), rWords[1], true);
                    Input.FeedTouch(ePhase, new Vector2(float.Parse(rWords[2]), float.Parse(rWords[3])));
                    Engine.Step(FrameTime);
                    break;
                case "key":
                    Input.FeedKey((KeyCode)Enum.Parse(typeof(KeyCode), rWords[1], true));
                    Engine.Step(FrameTime);
                    break;
                case "notify":
                    DAP.NotificationAd.Tap();
                    Engine.Step(FrameTime);
                    break;
                case "show":
                    Show(Console.Out);
                    break;
                case "quit":
                    return false;
                default:
                    Console.WriteLine("unknown command " + rWords[0]);
                    break;
            }
            return !Engine.IsQuit;
        }

        /// <summary>
        /// Prints each open view with the bound values of its view models, lists included.
        /// </summary>
        public static void Show(TextWriter rOut)
        {
            foreach (View rView in TSingleton<ViewManager>.Instance.OpenViews)
            {
                rOut.WriteLine("[View] " + rView.ViewName);
                foreach (FieldInfo rField in rView.Controller.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (rField.GetCustomAttribute<GameBindingAttribute>() != null && rField.GetValue(rView.Controller) is ViewModel rModel)
                    {
                        ShowModel(rOut, "  " + rField.Name + ".", rModel);
                    }
                }
            }
        }

        static void ShowModel(TextWriter rOut, string sPrefix, object rModel)
        {
            foreach (PropertyInfo rProp in rModel.GetType().GetProperties())
            {
                if (rProp.GetCustomAttribute<UnityEngine.UI.DataBindingAttribute>() == null)
                {
                    continue;
                }
                object rValue = rProp.GetValue(rModel);
                if (rValue is IList rList)
                {
                    rOut.WriteLine(sPrefix + rProp.Name + " = [" + rList.Count + "]");
                    for (int i = 0; i < rList.Count; i++)
                    {
                        ShowModel(rOut, "      [" + i + "] ", rList[i]);
                    }
                }
                else
                {
                    rOut.WriteLine(sPrefix + rProp.Name + " = " + rValue);
                }
            }
        }

        static void Main()
        {
            Boot();
            Wait(FrameTime);
            string sLine;
            while (!Engine.IsQuit && (sLine = Console.ReadLine()) != null)
            {
                if (!Execute(sLine))
                {
                    break;
                }
            }
            Console.WriteLine(Engine.IsQuit ? "[Host] the program quit" : "[Host] end of input");
        }
    }
}
