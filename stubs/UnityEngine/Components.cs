// Stand-in for Unity's rendering, animation and audio components. Nothing is drawn or heard:
// each component records what it was asked (the clip played, the sprite set, the sound played).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Sprite : Object
    {
    }

    public sealed class AudioClip : Object
    {
    }

    public sealed class AnimationClip : Object
    {
        /// <summary>
        /// Fixed at one second for every clip in this stub; in Unity a clip's length is its actual
        /// duration.
        /// </summary>
        public float length { get; internal set; } = 1f;
    }

    public sealed class Animation : Behaviour
    {
        private string current;
        private double endTime;
        private readonly List<string> queued = new List<string>();

        /// <summary>Every clip asked for, in order.</summary>
        public readonly List<string> played = new List<string>();

        public string clip => current;

        public bool isPlaying => current != null && Engine.time < endTime;

        public bool Play(string animation)
        {
            current = animation;
            endTime = Engine.time + GetClip(animation).length;
            played.Add(animation);
            return true;
        }

        public AnimationState PlayQueued(string animation)
        {
            if (isPlaying)
                endTime += GetClip(animation).length;
            else
                endTime = Engine.time + GetClip(animation).length;

            current = animation;
            queued.Add(animation);
            played.Add(animation);
            return new AnimationState { name = animation };
        }

        public void Stop()
        {
            endTime = Engine.time;
        }

        public AnimationClip GetClip(string name)
        {
            // Any name yields a new one-second clip in this stub, whereas Unity's GetClip returns
            // null for a name the component has no clip for.
            return new AnimationClip { name = name };
        }
    }

    public sealed class Animator : Behaviour
    {
        public string state { get; private set; }
        public string trigger { get; private set; }
        public float speed { get; set; } = 1f;

        public void Play(string stateName)
        {
            state = stateName;
        }

        public void SetTrigger(string name)
        {
            trigger = name;
        }
    }

    public sealed class SpriteRenderer : Component
    {
        public Sprite sprite { get; set; }
        public Vector2 size { get; set; }
    }

    public sealed class MeshRenderer : Component
    {
        public int sortingOrder { get; set; }
    }

    public sealed class AudioSource : Behaviour
    {
        public bool mute { get; set; }

        /// <summary>Names of the clips played, most recent last.</summary>
        public readonly List<string> played = new List<string>();

        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (!mute && clip != null)
                played.Add(clip.name);
        }
    }
}
