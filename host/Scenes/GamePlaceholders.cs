// Placeholder prefabs of the gameplay scene with the parts the code looks up in them, and the
// characters' animator controller; all other art is the stand-in's blank placeholder.
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

static class GamePlaceholders
{
    public static void Register()
    {
        // A colonist's progress bar and smiley, kept above the head on the HUD.
        Engine.RegisterPlaceholder("misc/ingameProgressbar", () =>
        {
            var bar = new GameObject("ingameProgressbar");
            bar.AddComponent<IngameProgressbar>();
            bar.AddComponent<MyGizmo>();
            Wiring.Add<Image>(Wiring.Add<RectTransform>(bar.transform, "progressmask"), "progress");
            return bar;
        });
        Engine.RegisterPlaceholder("misc/smiley", () =>
        {
            var smiley = new GameObject("smiley").AddComponent<Smiley>();
            smiley.image = Wiring.Add<Image>(smiley.transform, "image");
            smiley.image.gameObject.AddComponent<Animator>();
            smiley.smileyGood = new Sprite { name = "smileyGood" };
            smiley.smileyBad = new Sprite { name = "smileyBad" };
            return smiley.gameObject;
        });
        // A wall's shadow-casting slab.
        Engine.RegisterPlaceholder("Construction/wallShadow", () => new GameObject("wallShadow").AddComponent<MeshRenderer>().gameObject);
    }

    // The colonists' and goblins' animator controller. Its default state is the idle one: the code
    // waits for it when a task's closing animation is over. Each work and fight parameter has a
    // looping state whose clip raises the event its motion makes once a second and that tells
    // whether the motion may hurt an arm or a leg.
    public static RuntimeAnimatorController HumanAnimator()
    {
        var controller = new RuntimeAnimatorController { name = "humanAnimatorController", layerCount = 2, defaultState = "Default" };
        controller.stateBehaviours["Default"] = new StateMachineBehaviour[] { new AnimationStateInfo { defaultState = true } };
        var states = new (string parameter, string clipEvent, bool arm, bool leg)[]
        {
            ("isAttacking", "Attack_Hit", true, true), ("isAttackingWeapon", "Attack_Hit", true, true), ("isAttackingBow", "BowShot", true, false),
            ("isKicking", "Kick_Hit", false, true), ("isMining", "Mining_Hit", true, false), ("isCuttingWood", "ChoppingWood_Hit", true, false),
            ("isWorking", "WorkOnKnees_Hit", true, false), ("isCrafting", "WorkOnKnees_Hit", true, false), ("isSmithing", "WorkOnKnees_Hit", true, false),
            ("isPlanting", "WorkOnKnees_Hit", false, false), ("isDrumming", "sound_drum", false, false),
        };
        controller.boolStates = states.Select(s => s.parameter).ToArray();
        foreach (var s in states)
        {
            controller.stateEvents[s.parameter] = new[] { s.clipEvent };
            controller.stateBehaviours[s.parameter] = new StateMachineBehaviour[] { new AnimationStateInfo { canBreakArm = s.arm, canBreakLeg = s.leg } };
        }
        return controller;
    }
}
