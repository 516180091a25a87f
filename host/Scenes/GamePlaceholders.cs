// Placeholder prefabs of the gameplay scene with the parts the code looks up in them; all other art
// is the stand-in's blank placeholder.
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;

static class GamePlaceholders
{
    public static void Register()
    {
        // A colonist's progress bar and smiley, shown above the head.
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
        Engine.RegisterPlaceholder("Construction/wallShadow", () => new GameObject("wallShadow").AddComponent<MeshRenderer>().gameObject);

        // A furniture model whose collider is a mesh holds it in a child "collider".
        var data = Resources.Load<TextAsset>("furniture");
        if (data == null) return;
        foreach (FurnitureDescription d in JsonConvert.DeserializeObject<FurnitureDescriptions>(data.text).furniture)
        {
            if (d.collider == null || !d.collider.useMesh) continue;
            for (int i = 0; i < (d.multipleModels ? d.multipleModelCount : 1); i++)
            {
                string name = d.multipleModels ? d.name + "_" + i : d.name;
                Engine.RegisterPlaceholder("Furniture/" + name, () =>
                {
                    var model = new GameObject(name);
                    Wiring.Add<MeshFilter>(model.transform, "collider").gameObject.AddComponent<MeshRenderer>();
                    return model;
                });
            }
        }
    }
}
