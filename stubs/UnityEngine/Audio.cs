// Stand-in for the game engine: audio sources and clips. Nothing is heard; what was played is remembered.
using System.Collections.Generic;

namespace UnityEngine
{
    public class AudioClip : Object { }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool isPlaying;
        public List<AudioClip> played;   // every clip started by Play or PlayOneShot, in order

        void Remember(AudioClip c) => (played ??= new List<AudioClip>()).Add(c);
        public void Play() { isPlaying = true; Remember(clip); }
        public void PlayOneShot(AudioClip c) => Remember(c);
        public void Stop() => isPlaying = false;
        public void Pause() => isPlaying = false;
    }
}
