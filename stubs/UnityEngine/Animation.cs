// Stand-in for the Unity engine: Animator, state machine behaviours and Animation. Nothing moves:
// the animator holds its parameters and current states and tells the states' behaviours when a
// state is entered or left.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Motion : Object { }

    public class AnimationClip : Motion { }

    public class RuntimeAnimatorController : Object
    {
        // Filled by whoever builds the controller (the start program's placeholders): its layer
        // count and the behaviours placed on each state, by state name.
        public int layerCount = 1;
        public Dictionary<string, StateMachineBehaviour[]> stateBehaviours = new Dictionary<string, StateMachineBehaviour[]>();
        // The base layer's default state, entered at start; a state played on the base layer goes
        // back to it after clipLength seconds, as a one-shot clip's exit transition does.
        public string defaultState;
        public float clipLength = 1f;
    }

    public struct AnimatorStateInfo
    {
        private readonly string stateName;

        internal AnimatorStateInfo(string stateName) { this.stateName = stateName; }

        public bool IsName(string name) { return name == this.stateName; }
    }

    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }

    public class Animator : Behaviour
    {
        private RuntimeAnimatorController controller;
        // This animator's own copies of the controller's behaviours, as Unity makes per animator
        // (a copied animator makes its own), and its current state on each layer.
        [NonSerialized] private Dictionary<string, StateMachineBehaviour[]> behaviours;
        [NonSerialized] private Dictionary<int, string> states = new Dictionary<int, string>();
        [NonSerialized] private float baseStateEnd = float.PositiveInfinity;
        private Dictionary<string, bool> bools = new Dictionary<string, bool>();
        private Dictionary<string, float> floats = new Dictionary<string, float>();
        private Dictionary<int, float> layerWeights = new Dictionary<int, float>();

        public RuntimeAnimatorController runtimeAnimatorController
        {
            get { return this.controller; }
            set
            {
                this.controller = value;
                this.states = new Dictionary<int, string>();
                this.behaviours = null;
            }
        }

        private Dictionary<string, StateMachineBehaviour[]> Behaviours => this.behaviours ??= this.controller == null
            ? new Dictionary<string, StateMachineBehaviour[]>()
            : this.controller.stateBehaviours.ToDictionary(s => s.Key, s => s.Value.Select(Instantiate).ToArray());

        public int layerCount => this.controller == null ? 0 : this.controller.layerCount;

        public T[] GetBehaviours<T>() where T : StateMachineBehaviour
        {
            return this.Behaviours.Values.SelectMany(b => b).OfType<T>().ToArray();
        }

        public bool GetBool(string name) { return this.bools.TryGetValue(name, out bool v) && v; }
        public void SetBool(string name, bool value) { this.bools[name] = value; }
        public void SetFloat(string name, float value) { this.floats[name] = value; }
        public void SetLayerWeight(int layerIndex, float weight) { this.layerWeights[layerIndex] = weight; }

        // Layer -1 (the default) means the base layer. The switch is at once; there is no blending.
        public void Play(string stateName, int layer = -1) { this.SwitchState(stateName, layer < 0 ? 0 : layer); }
        public void CrossFade(string stateName, float transitionDuration, int layer = -1) { this.Play(stateName, layer); }

        // Each frame the behaviours of the current states get OnStateUpdate.
        private void Update()
        {
            string start = this.controller?.defaultState;
            if (start != null && (!this.states.ContainsKey(0) || Time.time >= this.baseStateEnd)) this.SwitchState(start, 0);
            foreach (KeyValuePair<int, string> state in this.states.ToArray())
            {
                if (this.Behaviours.TryGetValue(state.Value, out StateMachineBehaviour[] list))
                {
                    foreach (StateMachineBehaviour b in list)
                    {
                        b.OnStateUpdate(this, new AnimatorStateInfo(state.Value), state.Key);
                    }
                }
            }
        }

        private void SwitchState(string stateName, int layer)
        {
            if (this.states.TryGetValue(layer, out string old) && this.Behaviours.TryGetValue(old, out StateMachineBehaviour[] leaving))
            {
                foreach (StateMachineBehaviour b in leaving)
                {
                    b.OnStateExit(this, new AnimatorStateInfo(old), layer);
                }
            }
            this.states[layer] = stateName;
            if (layer == 0) this.baseStateEnd = this.controller == null || stateName == this.controller.defaultState ? float.PositiveInfinity : Time.time + this.controller.clipLength;
            if (this.Behaviours.TryGetValue(stateName, out StateMachineBehaviour[] entering))
            {
                foreach (StateMachineBehaviour b in entering)
                {
                    b.OnStateEnter(this, new AnimatorStateInfo(stateName), layer);
                }
            }
        }
    }

    public class Animation : Behaviour
    {
        public AnimationClip clip { get; set; }

        // Plays the default clip; false when there is none. Nothing moves.
        public bool Play() { return this.clip != null; }
    }
}
