// Scene wiring for the building jobs: the parts of the build tools' ghosts that the code tests,
// and the build info panel's cost lines.
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

static partial class GameScene
{
    // The ghost of a wall or floor being dragged is a unit model that the build tool stretches from
    // the drag start to the mouse; its box is what the placing checks look for obstacles in: a
    // wall's runs thin along its line (1 long, 2.3 high), a floor's covers its cell. Mouse rays pass
    // through ghosts.
    static partial void WireBuilding()
    {
        GhostBox("ClickHandler/ghostWall/model", new Vector3(0.5f, 1.15f, 0f), new Vector3(1f, 2.3f, 0.04f));
        GhostBox("ClickHandler/ghostFloor/model", new Vector3(0.5f, 0.05f, 0.5f), new Vector3(1f, 0.1f, 1f));
        // One line per cost of an item (three at most), in the cost panel.
        BuildInfoPanel info = GameObject.Find("Canvas/BuildSelectPanel/buildInfoPanel").GetComponent<BuildInfoPanel>();
        info.costTexts = Enumerable.Range(0, 3).Select(i => Wiring.Add<Text>(info.costPanel.transform, "costText" + i)).ToArray();
    }

    private static void GhostBox(string path, Vector3 center, Vector3 size)
    {
        GameObject model = GameObject.Find(path);
        model.layer = 2;
        BoxCollider box = model.AddComponent<BoxCollider>();
        box.center = center;
        box.size = size;
        box.isTrigger = true;
    }
}
