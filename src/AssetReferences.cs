/*
 * Holds references to particle and marker prefabs, so they can be assigned once in an
 * editor-created asset.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "AssetReferences", menuName = "Asset References", order = 51)]
public class AssetReferences : ScriptableObject
{
  public GameObject starParticles;
  public GameObject stinkParticles;
  public GameObject sleepParticles;
  public GameObject characterMarker;
  public GameObject ownedMarker;
}
