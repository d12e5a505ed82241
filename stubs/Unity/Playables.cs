// Stand-in for Unity's Playables: a graph plays clips on an Animator's output, and each clip
// playable keeps its clip, its time and its speed. Time runs on while the graph plays.
using System.Collections.Generic;

namespace UnityEngine.Playables
{
    public enum DirectorUpdateMode { DSPClock, GameTime, UnscaledGameTime, Manual }

    public struct PlayableGraph
    {
        internal Graph graph;
        internal class Graph { public string name; public bool playing; public bool destroyed; public readonly List<object> outputs = new List<object>(); }
        public static PlayableGraph Create(string name) => new PlayableGraph { graph = new Graph { name = name } };
        public bool IsValid() => graph != null && !graph.destroyed;
        public bool IsPlaying() => IsValid() && graph.playing;
        public void Play() => graph.playing = true;
        public void Stop() => graph.playing = false;
        public void Destroy() { if (graph != null) graph.destroyed = true; }
        public void SetTimeUpdateMode(DirectorUpdateMode mode) { }
        public string GetEditorName() => graph?.name;
    }
}

namespace UnityEngine.Animations
{
    using UnityEngine.Playables;

    public struct AnimationClipPlayable
    {
        internal class State { public PlayableGraph graph; public AnimationClip clip; public double time; public float setAt; public double speed = 1; public bool destroyed; }
        internal State state;

        public static AnimationClipPlayable Create(PlayableGraph graph, AnimationClip clip) =>
            new AnimationClipPlayable { state = new State { graph = graph, clip = clip, setAt = Time.time } };
        public bool IsValid() => state != null && !state.destroyed && state.graph.IsValid();
        public AnimationClip GetAnimationClip() => state.clip;
        // The time set last, plus the game time since then at its speed while the graph plays.
        public double GetTime() => state.time + (state.graph.IsPlaying() ? (Time.time - state.setAt) * state.speed : 0);
        public void SetTime(double t) { state.time = t; state.setAt = Time.time; }
        public double GetSpeed() => state.speed;
        public void SetSpeed(double s) { state.time = GetTime(); state.setAt = Time.time; state.speed = s; }
        public void Destroy() => state.destroyed = true;
    }

    public struct AnimationPlayableOutput
    {
        public Animator target;
        public AnimationClipPlayable source;
        PlayableGraph graph;
        public static AnimationPlayableOutput Create(PlayableGraph graph, string name, Animator target)
        {
            var o = new AnimationPlayableOutput { graph = graph, target = target };
            graph.graph.outputs.Add(o);
            return o;
        }
        public void SetSourcePlayable(AnimationClipPlayable p)
        {
            source = p;
            graph.graph.outputs[0] = this;
        }
    }
}
