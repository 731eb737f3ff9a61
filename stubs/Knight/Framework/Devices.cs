// Replacement for the Knight framework: the sound player (a plain audio-device stand-in playing the loaded clips) and touch input.
using System;
using Knight.Core;
using UnityEngine;

namespace Knight.Framework.Sound
{
    /// <summary>
    /// Plays sounds by name; with no audio device here, each play prints one line.
    /// </summary>
    public class SoundManager : TSingleton<SoundManager>
    {
        private SoundManager()
        {
        }

        public void Initialize()
        {
        }

        /// <summary>
        /// A sound that may overlap others.
        /// </summary>
        public void PlayMulti(string rName)
        {
            Play(rName);
        }

        /// <summary>
        /// A sound on the single channel.
        /// </summary>
        public void PlaySingle(string rName)
        {
            Play(rName);
        }

        /// <summary>
        /// Plays the clip of that name from the loaded sound bundle; an error when the bundle has none.
        /// </summary>
        private static void Play(string rName)
        {
            if (SoundAssetLoader.Instance.GetClip(rName) == null)
            {
                Debug.LogError("Cannot find sound " + rName);
                return;
            }
            Console.WriteLine("[Sound] " + rName);
        }
    }
}

namespace Knight.Framework.Input
{
    /// <summary>
    /// One touch of the current frame.
    /// </summary>
    public class TouchObject
    {
        public TouchPhase phase;
        public Vector2 position;
    }

    /// <summary>
    /// Reads touches from the engine input of the current frame.
    /// </summary>
    public class TouchInput : TSingleton<TouchInput>
    {
        private TouchInput()
        {
        }

        /// <summary>
        /// Touch nIndex of this frame, or null when there is no such touch.
        /// </summary>
        public TouchObject GetTouch(int nIndex)
        {
            if (nIndex < 0 || nIndex >= UnityEngine.Input.touchCount)
            {
                return null;
            }
            Touch rTouch = UnityEngine.Input.GetTouch(nIndex);
            return new TouchObject { phase = rTouch.phase, position = rTouch.position };
        }
    }
}
