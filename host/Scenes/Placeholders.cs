// Placeholder prefabs with the parts the code looks up (Resources.Load of models); all other art
// is the stand-in's blank placeholder.
using UnityEngine;

static class Placeholders
{
    public static void Register()
    {
        Engine.RegisterPlaceholder("Characters/Wilhelm/Wilhelm", Wilhelm);
        // Each variation prefab holds the part that WilhelmAppearance.Apply moves onto the model.
        for (int i = 0; i < 8; i++) Engine.RegisterPlaceholder("Characters/Wilhelm/Variations/WilhelmFace" + i, () => Variation("face"));
        for (int i = 0; i < 6; i++) Engine.RegisterPlaceholder("Characters/Wilhelm/Variations/WilhelmHair" + i, () => Variation("hair"));
        for (int i = 0; i < 4; i++) Engine.RegisterPlaceholder("Characters/Wilhelm/Variations/WilhelmHat" + i, () => Variation("hat", "hat", "hatDark"));
        // A roof ridge piece one unit long: roofs are covered with copies stretched to fit, so a
        // blank piece of no length would never cover a ridge.
        Engine.RegisterPlaceholder("Construction/roofRidges/roof0Ridge", () =>
        {
            var ridge = new GameObject("roof0Ridge");
            var filter = Wiring.Add<MeshFilter>(ridge.transform, "ridge");
            filter.gameObject.AddComponent<MeshRenderer>();
            filter.sharedMesh = new Mesh { vertices = new[] { new Vector3(-0.5f, 0f, -0.1f), new Vector3(0.5f, 0.1f, 0.1f) } };
            return ridge;
        });
    }

    // The colonist model: an Animator, the skinned parts hat, hair, torso and face, and the
    // armature whose bones the ragdoll and the equipment use.
    public static GameObject Wilhelm()
    {
        var root = new GameObject("Wilhelm");
        root.AddComponent<Animator>();
        foreach (string part in new[] { "hat", "hair", "torso", "face" }) Wiring.Add<SkinnedMeshRenderer>(root.transform, part);
        Transform position = Bones(root.transform, "Armature/Position");
        Transform hips = Bones(position, "hipsMain/hips");
        Transform chest = Bones(hips, "spine/chest");
        Bones(chest, "neck/head");
        foreach (string side in new[] { "L", "R" })
        {
            Bones(chest, $"shoulder.{side}/upperArm.{side}/lowerArm.{side}/wrist.{side}/hand.{side}/item.{side}");
            Bones(hips, "thigh." + side);
        }
        Bones(chest, "shoulder.R/upperArm.R/lowerArm.R/wrist.R/hand.R/palm.R");
        return root;
    }

    // The chain of child bones along path (existing ones reused); returns the last.
    private static Transform Bones(Transform parent, string path)
    {
        foreach (string name in path.Split('/')) parent = parent.Find(name) ?? Wiring.Add<Transform>(parent, name);
        return parent;
    }

    private static GameObject Variation(string part, params string[] materials)
    {
        var root = new GameObject(part);
        var renderer = Wiring.Add<SkinnedMeshRenderer>(root.transform, part);
        if (materials.Length > 0) renderer.materials = System.Array.ConvertAll(materials, m => new Material(Shader.Find("Standard")) { name = m });
        return root;
    }
}
