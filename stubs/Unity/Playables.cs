// Stand-in for Unity's Playables: a graph with an Animator's output and the clip playable set on
// it. Nothing is animated.
using System.Collections.Generic;

namespace UnityEngine.Playables
{
    public enum DirectorUpdateMode { DSPClock, GameTime, UnscaledGameTime, Manual }

    public struct PlayableGraph
    {
        internal Graph graph;
        internal class Graph { public bool destroyed; public readonly List<object> outputs = new List<object>(); }
        public static PlayableGraph Create(string name) => new PlayableGraph { graph = new Graph() };
        public bool IsValid() => graph != null && !graph.destroyed;
        public void Play() { }
        public void Destroy() { if (graph != null) graph.destroyed = true; }
        /// <summary>
        /// The mode is ignored here, while Unity uses it to choose the clock that advances the
        /// graph.
        /// </summary>
        public void SetTimeUpdateMode(DirectorUpdateMode mode) { }
    }
}

namespace UnityEngine.Animations
{
    using UnityEngine.Playables;

    public struct AnimationClipPlayable
    {
        internal class State { public PlayableGraph graph; public bool destroyed; }
        internal State state;

        public static AnimationClipPlayable Create(PlayableGraph graph, AnimationClip clip) =>
            new AnimationClipPlayable { state = new State { graph = graph } };
        public bool IsValid() => state != null && !state.destroyed && state.graph.IsValid();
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
