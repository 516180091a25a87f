// Placeholder prefabs of the gameplay scene with the parts the code looks up in them; all other art
// is the stand-in's blank placeholder.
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
            return smiley.gameObject;
        });
        // A wall's shadow-casting slab.
        Engine.RegisterPlaceholder("Construction/wallShadow", () => new GameObject("wallShadow").AddComponent<MeshRenderer>().gameObject);
    }
}
