// Stand-in for the Unity engine: Animator, state machine behaviours and Animation. Nothing moves:
// the animator holds its parameters and current states, tells the states' behaviours when a
// state is entered or left, and raises the events of the states' clips as they play.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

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
        // States named after a bool parameter: the base layer plays the first whose parameter is
        // true, looping, and goes back to the default state when none is, as transitions on those
        // parameters do.
        public string[] boolStates = new string[0];
        // The events of each state's clip, spread evenly over clipLength, each raised once a loop:
        // AnimationEvent(string) is called with it on the animator's object.
        public Dictionary<string, string[]> stateEvents = new Dictionary<string, string[]>();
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
        [NonSerialized] private Dictionary<int, float> entered = new Dictionary<int, float>();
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
                this.entered = new Dictionary<int, float>();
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

        // Each frame the base layer follows the bool parameters (a played one-shot state first
        // ends), then the behaviours of the current states get OnStateUpdate and the clips' events
        // that fall in this frame are raised.
        private void Update()
        {
            string start = this.controller?.defaultState;
            if (start != null)
            {
                string wanted = this.controller.boolStates.FirstOrDefault(this.GetBool) ?? start;
                bool looping = float.IsPositiveInfinity(this.baseStateEnd);
                if (!this.states.TryGetValue(0, out string now) || Time.time >= this.baseStateEnd || (looping && now != wanted)) this.SwitchState(wanted, 0);
            }
            foreach (KeyValuePair<int, string> state in this.states.ToArray())
            {
                if (this.Behaviours.TryGetValue(state.Value, out StateMachineBehaviour[] list))
                {
                    foreach (StateMachineBehaviour b in list)
                    {
                        b.OnStateUpdate(this, new AnimatorStateInfo(state.Value), state.Key);
                    }
                }
                if (this.controller != null && this.controller.stateEvents.TryGetValue(state.Value, out string[] events))
                {
                    float from = Time.time - this.entered[state.Key], length = this.controller.clipLength;
                    for (int i = 0; i < events.Length; i++)
                    {
                        float at = (i + 0.5f) * length / events.Length;
                        int loops = Math.Max(0, Mathf.CeilToInt((from + Time.deltaTime - at) / length)) - Math.Max(0, Mathf.CeilToInt((from - at) / length));
                        for (int n = 0; n < loops; n++) this.Raise(events[i]);
                    }
                }
            }
        }

        // An animation event goes to every AnimationEvent(string) method on the object.
        private void Raise(string name)
        {
            foreach (MonoBehaviour receiver in this.GetComponents<MonoBehaviour>())
            {
                Engine.Call(receiver, receiver.GetType().GetMethod("AnimationEvent", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new[] { typeof(string) }, null), new object[] { name });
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
            this.entered[layer] = Time.time;
            if (layer == 0) this.baseStateEnd = this.controller == null || stateName == this.controller.defaultState || this.controller.boolStates.Contains(stateName) ? float.PositiveInfinity : Time.time + this.controller.clipLength;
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
