// Builders of the tool scenes that the editor opens by hand; the start opens one with --scene NAME.
using UnityEngine;

static class ToolScenes
{
    // The Wilhelm model with the pose exporter ticked, as the scene is saved: its first Update
    // writes the model's rest pose to Application.dataPath/Resources/Characters.
    public static void SkeletonExporter()
    {
        GameObject wilhelm = Object.Instantiate(Resources.Load<GameObject>("Characters/Wilhelm/Wilhelm"));
        var exporter = new GameObject("exporter").AddComponent<SkeletonTransformExporter>();
        exporter.root = wilhelm.transform.Find("Armature").gameObject;
        exporter.targetFile = "Resources/Characters/skeletonTransform_Wilhelm1.bytes";
        exporter.shouldExport = true;
    }
}
